/*
 * Backs a page that lists the user's schedules grouped by site, and keeps the local Akavache entry
 * "Schedules" in step with the server. Each load first reads the cached list so something shows at
 * once. It then fetches from the API service, writes the result back to the cache and rebuilds the
 * grouped collection through UpdateListItems. Taps and context-menu choices set SelectedSchedule,
 * and the detail, copy, zone-assignment and delete flows all read that shared selection. Most
 * command handlers use the inherited CanNavigate flag as a guard, so a second tap is ignored until
 * the first navigation finishes.
 */
using TorreVia.Configuration;
using TorreVia.Interfaces;
using MobileControls.Common;
using MobileControls.Common.DependancyService;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using TorreVia.Common.Constants;
using Xamarin.Forms;

using TorreVia.Model;
using TorreVia.Resx;
using Acr.UserDialogs;
using Application = Xamarin.Forms.Application;
using Color = Xamarin.Forms.Color;
using Akavache;
using System.Reactive;
using System.Reactive.Linq;
using MobileControls.Extensions;

namespace TorreVia.ViewModels
{
    /// <summary>
    /// Relies on IsRefreshing, CanNavigate, _dialogs and HandleError inherited from BaseViewModel;
    /// this class only sets and reads them.
    /// </summary>
    public class SchedulesListViewModel : BaseViewModel
    {

        #region Private Fields

        private readonly IApiService _apiService;
        /// <summary>
        /// Supplies the error message passed to HandleError when a delete fails; DeleteSchedule is
        /// its only reader.
        /// </summary>
        private readonly DialogMessages _dialogMessages;
        /// <summary>
        /// Set from the raw cache count in OnNavigatedTo and from the filtered groups in
        /// UpdateListItems. It is also true when every schedule is read-only, because those are
        /// filtered out.
        /// </summary>
        private bool _hasNoSchedules;

        /// <summary>
        /// Shared target of the details, copy, zone-assignment and delete flows. The context
        /// dialog's item actions read it when the user picks an item, not when the dialog was
        /// built.
        /// </summary>
        private DirectSchedule _selectedSchedule;

        /// <summary>
        /// One group per site, keyed by site name for the list header. UpdateListItems replaces the
        /// whole collection rather than editing it.
        /// </summary>
        private ObservableCollection<Grouping<string, DirectSchedule>> _siteSchedules;

        private ICommand _helpCommand;
        private ICommand _refreshSchedulesCommand;
        private ICommand _addScheduleCommand;
        private ICommand _scheduleSelectedCommand;
        private ICommand _showContextCommand;
        private ICommand _addSiteCommand;
        /// <summary>
        /// Hooks supplied by the view. Either may be null, so they are invoked with the
        /// null-conditional operator.
        /// </summary>
        private Action _startRefreshingAction;
        private Action _stopRefreshingAction;
        #endregion Private Fields

        #region Constructor

        /// <summary>
        /// Every command is built once here. The property setters only raise change notification if
        /// a command is later swapped for a different instance.
        /// </summary>
        public SchedulesListViewModel(INavigationService navigationService, IApiService apiService, DialogMessages dialogMessages, IConfiguration configuration) : base(navigationService)
        {

            _dialogMessages = dialogMessages;

            _apiService = apiService;
            RefreshSchedulesCommand = new Command(ExecuteRefreshSchedulesCommand);
            AddScheduleCommand = new Command(ExecuteAddScheduleCommand);
            ScheduleSelectedCommand = new Command(ExecuteScheduleSelectedCommand);
            ShowContextCommand = new Command(ExecuteShowContextCommand);
            AddSiteCommand = new Command(ExecuteOpenAddSite);
            HelpCommand = new Command(ExecuteHelpCommand);

            Environment = configuration.EnvironmentOverlay;
            // Preferences.Get returns the default true when the key has never been written, so the
            // overlay shows until something stores false.
            EnvironmentVisible = Preferences.Get("ShowEnvironmentOverlay", true);
        }

        #endregion Constructor

        #region Public Properties

        public ICommand HelpCommand
        {
            get => _helpCommand;
            set
            {
                if (Equals(_helpCommand, value))
                {
                    return;
                }

                _helpCommand = value;
                OnPropertyChanged();
            }
        }
        public ICommand RefreshSchedulesCommand
        {
            get => _refreshSchedulesCommand;
            set
            {
                if (Equals(_refreshSchedulesCommand, value))
                {
                    return;
                }

                _refreshSchedulesCommand = value;
                OnPropertyChanged();
            }
        }
        public ICommand AddScheduleCommand
        {
            get => _addScheduleCommand;
            set
            {
                if (Equals(_addScheduleCommand, value))
                {
                    return;
                }

                _addScheduleCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand ScheduleSelectedCommand
        {
            get => _scheduleSelectedCommand;
            set
            {
                if (Equals(_scheduleSelectedCommand, value))
                {
                    return;
                }

                _scheduleSelectedCommand = value;
                OnPropertyChanged();
            }
        }
        

        public ICommand ShowContextCommand
        {
            get => _showContextCommand;
            set
            {
                if (Equals(_showContextCommand, value))
                {
                    return;
                }

                _showContextCommand = value;
                OnPropertyChanged();
            }
        }

       

      
        public ICommand AddSiteCommand
        {
            get => _addSiteCommand;
            set
            {
                if (Equals(_addSiteCommand, value))
                {
                    return;
                }

                _addSiteCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// GetSchedulesForSites invokes this hook only when no groups are displayed at the start of
        /// a load.
        /// </summary>
        public Action StartRefreshingAction
        {
            get => _startRefreshingAction;
            set
            {
                if (Equals(_startRefreshingAction, value))
                {
                    return;
                }

                _startRefreshingAction = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// GetSchedulesForSites invokes this hook in its finally block, so it runs after success or
        /// failure. ExecuteRefreshSchedulesCommand invokes neither hook.
        /// </summary>
        public Action StopRefreshingAction
        {
            get => _stopRefreshingAction;
            set
            {
                if (Equals(_stopRefreshingAction, value))
                {
                    return;
                }

                _stopRefreshingAction = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<Grouping<string, DirectSchedule>> SiteSchedules
        {
            get
            {
                return _siteSchedules;
            }
            set
            {
                // Equals on a collection compares references, so assigning a new
                // ObservableCollection with the same contents still raises a change.
                if (Equals(SiteSchedules, value))
                {
                    return;
                }

                SetProperty(ref _siteSchedules, value);
            }
        }

        public bool HasNoSchedules
        {
            get
            {
                return _hasNoSchedules;
            }
            set
            {
                if (_hasNoSchedules == value)
                {
                    return;
                }

                SetProperty(ref _hasNoSchedules, value);
            }
        }


        public DirectSchedule SelectedSchedule
        {
            get
            {
                return _selectedSchedule;
            }

            set
            {
                if (Equals(_selectedSchedule, value))
                {
                    return;
                }

                SetProperty(ref _selectedSchedule, value);
            }
        }

        #endregion Public Properties

        #region Overrides

        /// <summary>
        /// Because this is async void, any exception would escape to the caller unobserved; the
        /// catch logs it instead. The three checks below are independent and run in order.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {

                if (parameters.ContainsKey(NavigationParameterConstants.NavigationMode) && parameters.GetValue<NavigationMode>(NavigationParameterConstants.NavigationMode) == NavigationMode.New)
                {
                    // The key is per user and defaults to true, so each user sees the FAQ dialog
                    // on their first new visit. The flag is cleared only after NavigateAsync
                    // returns, so a navigation that throws leaves it set and the FAQ shows again
                    // next time.
                    if (Preferences.Get($"ShowFaqs{(Application.Current as App).CurrentUserId}", true))
                    {
                        await NavigationService.NavigateAsync($"{MobileControls.Pages.DialogPages.DialogScheduleFaq}");
                        Preferences.Set($"ShowFaqs{(Application.Current as App).CurrentUserId}", false);
                    }

                    SelectedSchedule = null;
                    // If the key is missing or the read fails, Akavache's GetObject errors, and
                    // Catch substitutes an empty list so the await yields a list instead of
                    // throwing.
                    var schedulesInCache = await BlobCache.LocalMachine.GetObject<List<DirectSchedule>>("Schedules").Catch(Observable.Return(new List<DirectSchedule>()));

                    // Covers a null list that was stored under the key.
                    if (schedulesInCache == null)
                    {
                        schedulesInCache = new List<DirectSchedule>();
                    }

                    // Counts every cached schedule, read-only ones included, before the server
                    // call. UpdateListItems later recomputes the flag from the filtered groups.
                    HasNoSchedules = schedulesInCache.Count < 1;
                    await GetSchedulesForSites();
                    schedulesInCache = null;
                }

                // Only the presence of this key matters; its value is never read.
                if (parameters.ContainsKey(NavigationParameterConstants.UpdateSchedules))
                {
                    await GetSchedulesForSites();
                }
                else if (parameters.ContainsKey(NavigationParameterConstants.NavigationMode) && parameters.GetValue<NavigationMode>(NavigationParameterConstants.NavigationMode) == NavigationMode.New)
                {

                    // When this branch is reached after the first block, the fetch there has
                    // already rewritten the cache, so this reads the server's list rather than the
                    // older cached one.
                    SelectedSchedule = null;
                    var schedulesInCache = await BlobCache.LocalMachine.GetObject<List<DirectSchedule>>("Schedules").Catch(Observable.Return(new List<DirectSchedule>()));

                    if (schedulesInCache == null)
                    {
                        schedulesInCache = new List<DirectSchedule>();
                    }

                    HasNoSchedules = schedulesInCache.Count < 1;
                    schedulesInCache = null;
                }

                // Runs whenever "fromContext" is absent, regardless of the branches above. A new
                // navigation without that key therefore loads in the first block and again here.
                if (!parameters.ContainsKey("fromContext"))
                {
                    await GetSchedulesForSites();
                }

            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedTo), nameof(SchedulesListViewModel));
            }
        }

        /// <summary>
        /// Any NetworkAccess other than Internet, including ConstrainedInternet and Unknown, throws
        /// before the API is called; every caller catches the exception. A null result from the API
        /// is returned as is, which is why the log line uses ?.Count.
        /// </summary>
        public async Task<List<DirectSchedule>> GetSiteSchedulesFromServer()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                throw new NoInternetException("No internet");
            }

            Logger.LogEvent($"Calling API to get schedules for sites", nameof(GetSiteSchedulesFromServer), nameof(SchedulesListViewModel));
            var schedules = await _apiService.GetAllSchedulesForSites();
            Logger.LogEvent($"Successfully returned from API with list of schedules. Number of schedules: {schedules?.Count}.", nameof(GetSiteSchedulesFromServer), nameof(SchedulesListViewModel));
            return schedules;
        }

        /// <summary>
        /// Goes straight to the server without reading the cache first. Any failure, including
        /// NoInternetException, is only logged, and the list stays as it was.
        /// </summary>
        public async void ExecuteRefreshSchedulesCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the refresh schedules button.", nameof(ExecuteRefreshSchedulesCommand), nameof(SchedulesListViewModel));
            try
            {

                IsRefreshing = true;
                var schedules = await GetSiteSchedulesFromServer();
                // The cache is overwritten before the list is rebuilt, so the next cache-first
                // load shows this server result.
                await BlobCache.LocalMachine.InsertObject<List<DirectSchedule>>("Schedules", schedules);
                UpdateListItems(schedules);
            }
            catch (Exception ex)
            {
                
                Logger.LogException(ex, nameof(ExecuteRefreshSchedulesCommand), nameof(SchedulesListViewModel));
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Reloads through the same cache-then-server path as navigation. GetSchedulesForSites
        /// catches its own exceptions, so this catch only sees errors thrown outside it.
        /// </summary>
        public override async void OnResume()
        {
            Logger.LogEvent("Executing OnResume.", nameof(OnResume), nameof(SchedulesListViewModel));

            base.OnResume();
            try
            {
                await GetSchedulesForSites();
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(OnResume), nameof(SchedulesListViewModel));
            }
        }

        #endregion Overrides

        #region Command Methods


        /// <summary>
        /// Opens the same FAQ dialog as the first-visit path. It neither changes the per-user
        /// preference nor checks CanNavigate.
        /// </summary>
        private async void ExecuteHelpCommand()
        {
            try
            {
                await NavigationService.NavigateAsync($"{MobileControls.Pages.DialogPages.DialogScheduleFaq}");
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteHelpCommand), nameof(SchedulesListViewModel));
            }

        }

        #endregion Command Methods

        #region Private Methods
        /// <summary>
        /// Loads in two stages: the cached list is shown at once, then the server list replaces
        /// both the cache and the display. If the server call fails, the cached list stays on
        /// screen.
        /// </summary>
        private async Task GetSchedulesForSites()
        {
            try
            {
                Logger.LogEvent($"Executing GetSchedulesForSites.", nameof(GetSchedulesForSites), nameof(SchedulesListViewModel));

                //retreive items stored in cache:
                var schedulesInCache = await BlobCache.LocalMachine.GetObject<List<DirectSchedule>>("Schedules").Catch(Observable.Return(new List<DirectSchedule>()));

                // An empty or missing cache is skipped here, so it does not clear groups already
                // on screen.
                if (schedulesInCache != null && schedulesInCache.Count > 0)
                {
                    Logger.LogEvent($"Cache has {schedulesInCache.Count} schedules records", nameof(GetSchedulesForSites), typeof(SchedulesListViewModel).ToString());
                    UpdateListItems(schedulesInCache);
                }
                // The spinner is raised only when nothing is displayed. For example, if the cache
                // held 3 editable schedules and UpdateListItems produced groups, this is false and
                // the server call runs silently. A cache holding only read-only schedules yields
                // no groups, so it is true.
                IsRefreshing = SiteSchedules == null || SiteSchedules.Count < 1;

                if (IsRefreshing)
                {
                    StartRefreshingAction?.Invoke();
                }
                //now get items from server and update
                Logger.LogEvent("Getting schedules from server", nameof(GetSchedulesForSites), typeof(NotificationsPageViewModel).ToString());

                // This is an early exit. Make sure we stop refresh warning icon before we call this
                var schedulesInServer = await GetSiteSchedulesFromServer();

                Logger.LogEvent($"Server has {schedulesInServer.Count} schedule records", nameof(GetSchedulesForSites), typeof(SchedulesListViewModel).ToString());

                // The server list replaces the cached one outright, so schedules removed on the
                // server disappear from the cache too.
                await BlobCache.LocalMachine.InsertObject<List<DirectSchedule>>("Schedules", schedulesInServer);
                UpdateListItems(schedulesInServer);
                schedulesInCache = null;
                schedulesInServer = null;
            }
            catch (Exception ex)
            {
                // Unlike the log-only catches elsewhere, errors here, NoInternetException
                // included, are handed to HandleError.
                HandleError(ex, nameof(GetSchedulesForSites), typeof(SchedulesListViewModel).ToString());
            }
            finally
            {
                // Runs after success and after every caught failure, so the spinner and the view's
                // hook are always cleared.
                IsRefreshing = false;
                StopRefreshingAction?.Invoke();
            }



        }
        
        

        /// <summary>
        /// Rebuilds SiteSchedules and HasNoSchedules from a flat list. Its own failures are logged
        /// and never reach the caller.
        /// </summary>
        void UpdateListItems(List<DirectSchedule> schedules)
        {
            Logger.LogEvent("Executing UpdateListItems.", nameof(UpdateListItems), nameof(SchedulesListViewModel));

            try
            {
                if (schedules != null && schedules.Count > 0)
                {

                    // Read-only schedules are dropped, and sorting on !IsDefault puts defaults
                    // first because false sorts before true. GroupBy keeps the order in which each
                    // key first appears. For example, North(default), East(not default) and
                    // North(not default, "Alpha") sort as North-default, East, North-Alpha, giving
                    // groups North [default, Alpha] and then East.
                    var sitesSchedulesForList = from items in schedules
                                                where !items.IsReadOnly
                                                orderby !items.IsDefault, items.SiteName, items.ScheduleName
                                                group items by new { items.SiteId, items.SiteName } into scheduleGroup
                                                select new Grouping<string, DirectSchedule>(scheduleGroup.Key.SiteName, scheduleGroup);

                    // The key includes SiteId, so two sites with the same name stay separate
                    // groups that share a header.
                    SiteSchedules = new ObservableCollection<Grouping<string, DirectSchedule>>(sitesSchedulesForList);
                    HasNoSchedules = SiteSchedules == null || SiteSchedules.Count < 1;
                }
                else
                {
                    // A null or empty input yields an empty collection, so HasNoSchedules becomes
                    // true.
                    SiteSchedules = new ObservableCollection<Grouping<string, DirectSchedule>>();
                    HasNoSchedules = SiteSchedules == null || SiteSchedules.Count < 1;

                }

                Logger.LogEvent($"Successfully updated list items. Number of schedules: {schedules?.Count}.", nameof(GetSiteSchedulesFromServer), nameof(SchedulesListViewModel));
                Console.WriteLine(schedules);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(UpdateListItems), nameof(SchedulesListViewModel));
            }
        }
        /// <summary>
        /// Adding a schedule starts on the site picker in Schedule mode; the site is chosen before
        /// the schedule exists.
        /// </summary>
        private async void ExecuteAddScheduleCommand(object obj)
        {

            Logger.LogEvent("User has pressed the add schedule button.", nameof(ExecuteAddScheduleCommand), nameof(SchedulesListViewModel));
            if (!CanNavigate)
            {
                return;
            }

            // The flag is cleared before the await and restored in finally, so taps during the
            // navigation return early at the check above.
            CanNavigate = false;
            try
            {
                var param = new NavigationParameters
                {
                    { NavigationParameterConstants.SelectSiteMode, SelectSiteMode.Schedule },
                };
                await NavigationService.NavigateAsync($"{MobileControls.Pages.SelectPages.SelectSite}", param);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteAddScheduleCommand), nameof(SchedulesListViewModel));
            }
            finally
            {
                CanNavigate = true;
            }
        }
        private async void ExecuteScheduleSelectedCommand(object obj)
        {
            if (!CanNavigate)
            {
                return;
            }
            CanNavigate = false;
            try
            {

                // An argument that is not a DirectSchedule throws InvalidCastException, which is
                // logged. A null argument casts to null, and OpenScheduleDetails then does
                // nothing.
                var schedule = (DirectSchedule)obj;
                Logger.LogEvent($"User has selected a schedule. Selected Schedule Id: {schedule?.Id}.", nameof(ExecuteScheduleSelectedCommand), nameof(SchedulesListViewModel));
                SelectedSchedule = schedule;
                await OpenScheduleDetails();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteScheduleSelectedCommand), nameof(SchedulesListViewModel));
            }
            finally
            {
                CanNavigate = true;
            }
        }
        /// <summary>
        /// Does nothing when no schedule is selected. Otherwise it shows a loading overlay, waits
        /// 200 ms and navigates with the selected schedule; the overlay is disposed when the using
        /// block exits, after NavigateAsync completes or throws.
        /// </summary>
        async Task OpenScheduleDetails()
        {
            Logger.LogEvent($"Executing {nameof(OpenScheduleDetails)}. Selected Schedule Id: {SelectedSchedule?.Id}.", nameof(OpenScheduleDetails), nameof(SchedulesListViewModel));


            if (SelectedSchedule != null)
            {
                using (_dialogs.Loading(LanguageResources.Loading, null, null, true, MaskType.Black))
                {
                    await Task.Delay(200);
                    var param = new NavigationParameters
                    {
                        { NavigationParameterConstants.SelectedSchedule, SelectedSchedule }
                    };
                    await NavigationService.NavigateAsync("ScheduleDetailsPage", param);
                }
            }
        }

        async Task SelectZonesToAssignScheduleTo()
        {
            Logger.LogEvent($"Executing {nameof(SelectZonesToAssignScheduleTo)}. Selected Schedule Id: {SelectedSchedule?.Id}.", nameof(SelectZonesToAssignScheduleTo), nameof(SchedulesListViewModel));

            // With a site known, zones are picked directly in CopyScheduleTo mode. Without one, a
            // site is picked first in ApplyScheduleTo mode, and the null SiteId is still passed
            // along.
            if (SelectedSchedule != null)
            {
                if (SelectedSchedule.SiteId != null)
                {
                    var param = new NavigationParameters
                    {
                        { NavigationParameterConstants.SelectZoneMode, SelectZoneMode.CopyScheduleTo },
                        { NavigationParameterConstants.SelectedSchedule, _selectedSchedule },
                        { NavigationParameterConstants.SiteId, _selectedSchedule.SiteId }
                    };
                    await NavigationService.NavigateAsync($"{MobileControls.Pages.SelectPages.SelectZoneMulti}", param);

                }
                else
                {
                    var param = new NavigationParameters
                    {
                        { NavigationParameterConstants.SelectSiteMode, SelectSiteMode.ApplyScheduleTo },
                        { NavigationParameterConstants.SelectedSchedule, _selectedSchedule },
                        { NavigationParameterConstants.SiteId, _selectedSchedule.SiteId }
                    };
                    await NavigationService.NavigateAsync($"{MobileControls.Pages.SelectPages.SelectSite}", param);
                }
            }
        }

        async Task SelectSchedulesToCopyScheduleTo()
        {
            Logger.LogEvent($"Executing {nameof(SelectSchedulesToCopyScheduleTo)}. Selected Schedule Id: {SelectedSchedule?.Id}.", nameof(SelectSchedulesToCopyScheduleTo), nameof(SchedulesListViewModel));
            if (SelectedSchedule != null)
            {
                // With a site known, target schedules are picked in CopyScheduleToOtherSchedules
                // mode, excluding the current Id. Without one, the site picker opens in
                // CopyScheduleTo mode with the whole schedule.
                if (SelectedSchedule.SiteId != null)
                {
                    var param = new NavigationParameters
                    {
                        { NavigationParameterConstants.SelectScheduleMode , SelectScheduleMode.CopyScheduleToOtherSchedules },
                        { NavigationParameterConstants.CurrentScheduleId , _selectedSchedule.Id },
                        { NavigationParameterConstants.SiteId, _selectedSchedule.SiteId}
                    };
                    await NavigationService.NavigateAsync($"{MobileControls.Pages.SelectPages.SelectScheduleMulti}", param);

                }
                else
                {
                    var param = new NavigationParameters
                    {
                        { NavigationParameterConstants.SelectSiteMode, SelectSiteMode.CopyScheduleTo },
                        { NavigationParameterConstants.SelectedSchedule, _selectedSchedule },
                        { NavigationParameterConstants.SiteId, _selectedSchedule.SiteId}
                    };
                    await NavigationService.NavigateAsync($"{MobileControls.Pages.SelectPages.SelectSite}", param);
                }
            }
        }

        /// <summary>
        /// Builds and opens a context dialog for the tapped schedule. CanNavigate is restored once
        /// the dialog navigation returns, so the item actions that run later are not guarded by it.
        /// </summary>
        private async void ExecuteShowContextCommand(object obj)
        {
            if (!CanNavigate)
            {
                return;
            }

            CanNavigate = false;
            try
            {
                // A null argument makes the ScheduleName read below throw; the exception is logged
                // and no dialog opens.
                var schedule = (DirectSchedule)obj;
                // Set before the items are built because every item action reads SelectedSchedule
                // rather than the local variable.
                SelectedSchedule = schedule;
                var contextDialogConfig = new ContextDialogConfig()
                {
                    Title = schedule.ScheduleName,
                    CanCancel = true
                };

                var items = new ObservableCollection<ContextDialogItem>();
                // A locked schedule gets a lock image and a view-only item. Edit and Delete are
                // offered only when it is unlocked.
                if (schedule.IsLocked)
                {
                    //add info icon to say that its locked
                    contextDialogConfig.Image = "lock_24px";
                    contextDialogConfig.HasImage = true;
                    items.Add(new ContextDialogItem()
                    {
                        Text = LanguageResources.ViewSchedule,

                        ItemAction = async () =>
                        {
                            await OpenScheduleDetails();
                        },
                    });
                }
                else
                {
                    items.Add(new ContextDialogItem()
                    {
                        Text = LanguageResources.EditSchedule,

                        ItemAction = async () =>
                        {
                            await OpenScheduleDetails();
                        },
                    });

                    // Delete opens a confirmation dialog. Only the Delete button has an action,
                    // and Cancel just closes the dialog.
                    items.Add(new ContextDialogItem()
                    {
                        Text = LanguageResources.DeleteSchedule,
                        ItemAction = async () =>
                        {
                            var config = new CommonDialogConfig(LanguageResources.DeleteSchedule, LanguageResources.AreYouSureYouWantToDeleteTheSchedule, "", nameof(ExecuteShowContextCommand));

                            config.Buttons = new List<DialogButton>
                            {
                                 new DialogButton(){  ButtonText= LanguageResources.Cancel },
                                 new DialogButton()
                                 {
                                     ButtonText= LanguageResources.Delete,
                                     IsBold = true,
                                     TextColor = Color.FromHex("#72246C"),
                                     ButtonAction = async () =>
                                     {
                                         await DeleteSchedule();
                                     },
                                 }
                            };
                            var param1 = new NavigationParameters
                            {
                                { NavigationParameterConstants.CommonDialogConfig, config}
                            };
                            await NavigationService.NavigateAsync("CommonDialog", param1);
                        },
                    });
                }
                // Copy and zone assignment are added for every schedule, locked or not.
                items.Add(new ContextDialogItem()
                {
                    Text = LanguageResources.CopyScheduleTo,
                    ItemAction = async () =>
                    {
                        await SelectSchedulesToCopyScheduleTo();
                    },
                });

                // This is the only item marked as the action button.
                items.Add(new ContextDialogItem()
                {
                    Text = LanguageResources.SetScheduleForZones,
                    IsActionButton = true,
                    ItemAction = async () =>
                    {
                        await  SelectZonesToAssignScheduleTo();
                    },
                });

                contextDialogConfig.DialogItems = items;


                var param = new NavigationParameters
                     {
                        { NavigationParameterConstants.Config, contextDialogConfig}
                     };

                await NavigationService.NavigateAsync("ContextDialog", param);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteShowContextCommand), "LoginSignupViewModel");
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Opens the add-site page. On a user's first open, the info-card list and a flag to show
        /// it are passed as well.
        /// </summary>
        private async void ExecuteOpenAddSite(object obj)
        {
            Logger.LogEvent("User has pressed add Site button.", nameof(ExecuteOpenAddSite), "SitesPageNewViewModel");

            if (!CanNavigate)
            {
                return;
            }
            CanNavigate = false;
            try
            {
                var param = new NavigationParameters();
                if (Preferences.Get($"ShowSiteInfoCards{(Application.Current as App).CurrentUserId}", true))
                {
                    param.Add(NavigationParameterConstants.CardsList, InfoCardLists.AddSiteInfoCards);
                    param.Add(NavigationParameterConstants.ShowInfoCards, true);
                    // The preference is cleared before navigating, so even a navigation that
                    // throws suppresses the cards next time.
                    Preferences.Set($"ShowSiteInfoCards{(Application.Current as App).CurrentUserId}", false);
                }
                
                await NavigationService.NavigateAsync($"{MobileControls.Pages.AddEditPages.AddEditSite}", param);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteOpenAddSite), "SitesPageNewViewModel");
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Default schedules, schedules without a SiteId and an empty selection are skipped
        /// silently, with no message.
        /// </summary>
        async Task DeleteSchedule()
        {
            try
            {
                if (SelectedSchedule != null && !SelectedSchedule.IsDefault && SelectedSchedule.SiteId != null)
                {

                    // Without full internet access a toast is shown and the API is never called.
                    if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    {
                        DependencyService.Get<IToast>().ShowToast(LanguageResources.NoInternetTitle, ToastDuration.Long, "#D7324F", ToastLocation.Bottom);
                        return;
                    }

                    using (IProgressDialog progressDialog = _dialogs.Loading(LanguageResources.Deleting, null, null, true, MaskType.Black))
                    {
                        Logger.LogEvent($"Calling API to delete schedule. Selected Schedule Id: {SelectedSchedule?.Id}.", nameof(DeleteSchedule), nameof(SchedulesListViewModel));
                        await _apiService.DeleteSchedule(SelectedSchedule);
                        Logger.LogEvent($"Schedule deleted in cloud - updating cache. Schedule deleted: {SelectedSchedule?.Id}.", nameof(DeleteSchedule), nameof(SchedulesListViewModel));
                        // After the server delete succeeds, the cache is filtered by Id instead of
                        // being refetched. For example, cached Ids 7, 9 and 12 with 9 deleted
                        // leave 7 and 12. A missing cache becomes an empty list, which is then
                        // written back.
                        var schedulesInCache = await BlobCache.LocalMachine.GetObject<List<DirectSchedule>>("Schedules").Catch(Observable.Return(new List<DirectSchedule>()));
                        schedulesInCache = schedulesInCache.Where(x => x.Id != SelectedSchedule.Id).ToList();
                        await BlobCache.LocalMachine.InsertObject<List<DirectSchedule>>("Schedules", schedulesInCache);

                        DependencyService.Get<IToast>().ShowToast(LanguageResources.ScheduleWasDeleted, ToastDuration.Long, "#D7324F", ToastLocation.Bottom);
                        // The list is rebuilt from the filtered cache, so no second server call is
                        // needed.
                        UpdateListItems(schedulesInCache);
                        schedulesInCache = null;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, from the API, the cache or the rebuild, goes to HandleError with
                // the could-not-delete message. This can happen after the server delete has
                // already succeeded.
                HandleError(ex, nameof(DeleteSchedule), typeof(SchedulesListViewModel).ToString(), _dialogMessages.CouldNotDeleteSchedule);
            }

        }

        #endregion Private Methods
    }
}
