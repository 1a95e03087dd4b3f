/*
 * Runs a site-picker page whose behaviour and follow-up navigation depend on a mode passed in when
 * the page is opened. Initialize reads that mode and sets the titles, layout flags and any context
 * that must be passed on later, such as the current site id or the schedule being applied or
 * copied. OnNavigatedTo then starts GetSites, which reads sites from the device cache or from the
 * API and filters and sorts them into the bound Sites collection. When the user picks a site, the
 * stored mode decides which page opens next and what it receives. The selection, settings and back
 * commands check and reset the shared CanNavigate flag so that rapid taps do not start overlapping
 * navigations.
 */
using Acr.UserDialogs;
using Akavache;
using TorreVia.Common.Constants;
using TorreVia.Common.Utils;
using TorreVia.Interfaces;
using TorreVia.Model;
using TorreVia.Resx;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using MobileControls.Common.Utils;
using FFImageLoading.Work;
using FFImageLoading.Transformations;

namespace TorreVia.ViewModels
{
    public class SelectSiteViewModel : BaseViewModel
    {
        private readonly IApiService _apiService;
        private readonly DialogMessages _dialogMessages;
        /// <summary>
        /// Set only in SiteOverview mode, and only when the CurrentSiteId parameter is present.
        /// GetSites treats Guid.Empty as "exclude nothing".
        /// </summary>
        private Guid _currentSiteId;
        private bool _hasNoSites;
        /// <summary>
        /// Set in ApplyScheduleTo and CopyScheduleTo modes and passed on when a site is picked.
        /// ApplyScheduleTo sends the whole object onward, while CopyScheduleTo sends only its Id.
        /// </summary>
        private DirectSchedule _selectedSchedule;
        private DirectSite _selectedSite;
        /// <summary>
        /// Assigned only in Initialize. OnNavigatedTo, the GetSites filter and the selection
        /// handler all branch on it.
        /// </summary>
        private SelectSiteMode _selectSiteMode;
        private bool _showTitle;
        private ObservableCollection<DirectSite> _sites;
        private string _subtitle;
        private string _title;
        private ICommand _siteSelectedCommand;
        private ICommand _backCommand;
        private ICommand _openSiteSettingsCommand;
        private bool _showSettingsButton;
        private bool _isTitleCenter;

        /// <summary>
        /// Command does not observe the Task returned by the async lambdas, so each Execute method
        /// catches and logs its own exceptions.
        /// </summary>
        public SelectSiteViewModel(INavigationService navigationService, IApiService apiService, DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;

            SiteSelectedCommand = new Command<DirectSite>(async selectedSite => await ExecuteSiteSelectedCommand(selectedSite));
            BackCommand = new Command(ExecuteBackCommand);
            OpenSiteSettingsCommand = new Command<DirectSite>(async selectedSite => await ExecuteOpenSiteSettings(selectedSite));
        }

        /// <summary>
        /// Builds a new list holding one grey tint on every read, so each binding that uses it gets
        /// its own transformation instance for its image.
        /// </summary>
        public List<ITransformation> GrayTint
        {
            get
            {
                List<ITransformation> customTransformations = new List<ITransformation>
                {
                    new TintTransformation { HexColor = "#868686" }
                };

                return customTransformations;
            }
        }

        public ICommand SiteSelectedCommand
        {
            get => _siteSelectedCommand;
            set
            {
                // Raises a change notification only when a different command instance is assigned.
                if (Equals(_siteSelectedCommand, value)) return;
                _siteSelectedCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand BackCommand
        {
            get => _backCommand;
            set
            {
                if (Equals(_backCommand, value)) return;
                _backCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand OpenSiteSettingsCommand
        {
            get => _openSiteSettingsCommand;
            set
            {
                if (Equals(_openSiteSettingsCommand, value)) return;
                _openSiteSettingsCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The sites to be populated in the list view.
        /// </summary>
        public ObservableCollection<DirectSite> Sites
        {
            get
            {
                return _sites;
            }
            set
            {
                // GetSites always assigns a new collection instead of changing the existing one,
                // so each load goes through this setter and notifies the list view.
                if (Equals(Sites, value)) return;
                SetProperty(ref _sites, value);
            }
        }
        public DirectSite SelectedSite
        {
            get
            {
                return _selectedSite;
            }
            set
            {
                if (Equals(_selectedSite, value)) return;
                SetProperty(ref _selectedSite, value);
            }
        }

        /// <summary>
        /// The title of the page.
        /// </summary>
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal)) return;
                SetProperty(ref _title, value);
            }
        }

        /// <summary>
        /// The subtitle of the page.
        /// </summary>
        public string Subtitle
        {
            get
            {
                return _subtitle;
            }
            set
            {
                if (string.Equals(_subtitle, value, StringComparison.Ordinal)) return;
                SetProperty(ref _subtitle, value);
            }
        }

        /// <summary>
        /// State of whether sites have been returned from the API or not.
        /// </summary>
        public bool HasNoSites
        {
            get
            {
                return _hasNoSites;
            }
            set
            {
                // Set in GetSites as the opposite of ShowTitle and computed after filtering. A
                // list holding only the excluded current site therefore shows the empty state.
                if (_hasNoSites == value)
                {
                    return;
                }

                SetProperty(ref _hasNoSites, value);
            }
        }

        /// <summary>
        /// Display the settings buttons
        /// </summary>
        public bool ShowSettingsButtons
        {
            get
            {
                return _showSettingsButton;
            }
            set
            {
                if (_showSettingsButton == value)
                {
                    return;
                }

                SetProperty(ref _showSettingsButton, value);
            }
        }
        public bool ShowTitle
        {
            get
            {
                return _showTitle;
            }
            set
            {
                if (_showTitle == value)
                {
                    return;
                }

                SetProperty(ref _showTitle, value);
            }
        }

        public bool IsTitleCenter
        {
            get
            {
                return _isTitleCenter;
            }
            set
            {
                if (_isTitleCenter == value)
                {
                    return;
                }

                SetProperty(ref _isTitleCenter, value);
            }
        }

        /// <summary>
        /// Does something only when a SelectSiteMode parameter is present. Otherwise the mode,
        /// titles and flags keep their previous values.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            if (parameters.ContainsKey(NavigationParameterConstants.SelectSiteMode))
            {
                _selectSiteMode = parameters.GetValue<SelectSiteMode>(NavigationParameterConstants.SelectSiteMode);

                switch (_selectSiteMode)
                {
                    case SelectSiteMode.User:
                        Title = LanguageResources.InviteUser;
                        Subtitle = LanguageResources.PleaseSelectTheSiteToAddTheUserTo;
                        break;
                    case SelectSiteMode.SiteOverview:
                        Title = LanguageResources.ChangeSite;
                        Subtitle = LanguageResources.SelectTheSiteYouWantToView;
                        // This id is removed from the list later, so the site already being viewed
                        // is not offered as a choice.
                        if (parameters.ContainsKey(NavigationParameterConstants.CurrentSiteId))
                        {
                            _currentSiteId = parameters.GetValue<Guid>(NavigationParameterConstants.CurrentSiteId);
                        }
                        // The per-site settings buttons are turned on only in SiteOverview mode.
                        // Schedule mode explicitly turns them off, and the other modes leave them
                        // unchanged.
                        ShowSettingsButtons = true;
                        break;
                    case SelectSiteMode.Schedule:
                        Title = LanguageResources.SelectSite;
                        Subtitle = LanguageResources.SelectTheSiteYouWantToAddAScheduleTo;
                        IsTitleCenter = true;
                        ShowSettingsButtons = false;
                        break;
                    case SelectSiteMode.ApplyScheduleTo:
                        Title = LanguageResources.SetScheduleForZones;
                        Subtitle = LanguageResources.FirstSelectTheSite;
                        // Stored here so the selection handler can forward the schedule to the
                        // zone picker.
                        _selectedSchedule = parameters.GetValue<DirectSchedule>(NavigationParameterConstants.SelectedSchedule);
                        IsTitleCenter = true;
                        break;
                    case SelectSiteMode.CopyScheduleTo:
                        Title = LanguageResources.CopySchedule;
                        Subtitle = LanguageResources.FirstSelectTheSiteCopySchedule;
                        // Only this schedule's Id is used later, as the CurrentScheduleId for the
                        // schedule picker.
                        _selectedSchedule = parameters.GetValue<DirectSchedule>(NavigationParameterConstants.SelectedSchedule);
                        IsTitleCenter = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Executes when the asynchronous navigation to a <see cref="T:Prism.Mvvm.INavigationAware" /> has completed.
        /// </summary>
        /// <param name="parameters">The navigation parameters</param>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // Because this is async void, an exception that is not caught here could not be
            // observed by any caller. The whole body is therefore wrapped and every failure is
            // logged.
            try
            {
                base.OnNavigatedTo(parameters);

                // Sites are reloaded only when the mode parameter is present. A returning
                // navigation that carries just an invitation result does not trigger a reload.
                if (parameters.ContainsKey(NavigationParameterConstants.SelectSiteMode))
                {
                    // Set before loading starts. Both the success and error callbacks in GetSites
                    // clear it again.
                    IsRefreshing = true;
                    // Not awaited. GetSites subscribes and returns at once, and results arrive
                    // later through the subscription.
                    GetSites(true);
                }

                // The invitation result arrives as an int and is compared against the
                // SiteInvitationResult values cast to int.
                if (_selectSiteMode == SelectSiteMode.User && parameters.ContainsKey(NavigationParameterConstants.SiteInvitationResult))
                {
                    int siteInvitationResult = parameters.GetValue<int>(NavigationParameterConstants.SiteInvitationResult);

                    switch (siteInvitationResult)
                    {
                        case (int)SiteInvitationResult.Invited:
                            {
                                // The successful invite closes this picker and passes a loadUsers
                                // flag back to the previous page.
                                NavigationParameters usersParam = new NavigationParameters();
                                usersParam.Add("loadUsers", true);

                                Logger.LogEvent("Navigating back from SelectSiteViewModel.");

                                await NavigationService.GoBackAsync(usersParam);
                            }

                            break;
                        case (int)SiteInvitationResult.SiteNotFound:
                            await ShowSimpleDialogMessage(_dialogMessages.AddUser_ErrorOccurred);
                            break;
                        case (int)SiteInvitationResult.AlreadyHasAccess:
                            await ShowSimpleDialogMessage(_dialogMessages.AddUser_YouAlreadyHaveAccess);
                            break;
                        case (int)SiteInvitationResult.InviteAlreadyExists:
                            await ShowSimpleDialogMessage(_dialogMessages.AddUser_InviteAlreadyPending);
                            break;
                        case (int)SiteInvitationResult.UserAlreadyHasAccess:
                            await ShowSimpleDialogMessage(_dialogMessages.AddUser_UserAlreadyHasAccess);
                            break;

                        // Result values not listed above are ignored without a message.
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Gets sites from the API.
        /// </summary>
        public async Task<List<DirectSite>> GetSitesFromServer()
        {
            // Throws when there is no internet connection. Because this method is async, the throw
            // becomes a faulted Task, so in GetSites it reaches the subscription's error callback
            // and not the surrounding try block.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                throw new NoInternetException("No internet");
            }

            Logger.LogEvent("Calling API to get sites");
            List<DirectSite> sites = await _apiService.GetSites();
            // Uses a null-conditional so that a null response is still logged instead of throwing.
            Logger.LogEvent($"Successfully returned from API. Number of Sites: {sites?.Count}.");
            return sites;
        }

        /// <summary>
        /// Gets sites from the API or from the cache on the device depending on cache age and network connectivity status.
        /// </summary>
        private void GetSites(bool force = false)
        {
            Logger.LogEvent("Executing GetSites.");
            // Cached sites older than this are refetched. For example, a list cached 30 hours ago
            // is refetched (30 > 24), while one cached 2 hours ago is kept unless force is true.
            const int cacheDuration = 24; // Hours.

            IBlobCache localMachineCache = BlobCache.LocalMachine;

            try
            {
                // GetAndFetchLatest can emit twice: first the cached sites, then the freshly
                // fetched ones. The subscription callback can therefore run twice, and each run
                // rebuilds the list from scratch.
                localMachineCache
                    .GetAndFetchLatest("Sites", GetSitesFromServer,
                        offset =>
                        {
                            // The offset is the time the cached entry was created. Returning true
                            // from this lambda makes the cache fetch from the server.
                            TimeSpan elapsed = DateTimeOffset.Now - offset;
                            // OnNavigatedTo passes force as true, so a server fetch is always
                            // requested. The cache only supplies the first, quick result.
                            bool expired = force || elapsed > new TimeSpan(cacheDuration, 0, 0);
                            return expired;
                        })
                    .Subscribe(sites =>
                    {
                        if (sites != null)
                        {
                            switch (_selectSiteMode)
                            {
                                case SelectSiteMode.User:
                                    // In User mode, only sites whose RoleName exactly equals
                                    // "Primary" are kept. This is an ordinal, case-sensitive
                                    // comparison.
                                    sites = sites.Where(h => h.RoleName == "Primary").ToList();
                                    break;
                            }

                            if (_currentSiteId != Guid.Empty)
                            {
                                // For example, when the page opens from the site currently shown,
                                // that site's Guid is removed here and only the other sites are
                                // listed.
                                sites = sites.Where(x => x.Id != _currentSiteId).ToList();
                                Logger.LogEvent($"Will be excluding current site {_currentSiteId} from list.");
                            }

                            HasNoSites = !sites.Any();
                            ShowTitle = sites.Any();
                            // Sorted by Name using the default string comparer, then wrapped in a
                            // new collection so the binding is notified.
                            Sites = new ObservableCollection<DirectSite>(sites.OrderBy(x => x.Name));
                        }
                        else
                        {
                            // A null result clears the list but leaves HasNoSites and ShowTitle at
                            // their previous values.
                            Sites = new ObservableCollection<DirectSite>();
                        }

                        // Cleared after every emission, including the cached one, so the refresh
                        // indicator can stop before the server fetch has finished.
                        IsRefreshing = false;
                        Logger.LogEvent($"Successfully displayed sites. Number of sites displayed: {Sites?.Count}.");
                    }, err =>
                    {
                        // Fetch failures, including the no-internet exception, end here. The
                        // spinner is stopped and the error is passed to the shared HandleError
                        // method.
                        IsRefreshing = false;
                        HandleError(err, nameof(GetSites),$"{nameof(SelectSiteViewModel)}");
                    });
            }
            catch (Exception ex)
            {
                // Catches only failures that happen synchronously while the subscription is being
                // set up. Errors that occur later go to the error callback above.
                IsRefreshing = false;
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Command to execute when a user selects a site.
        /// </summary>
        /// <param name="obj"></param>
        private async Task ExecuteSiteSelectedCommand(object obj)
        {
            // Calls that arrive while CanNavigate is false are dropped. The flag is restored in
            // finally even when navigation throws, so the page cannot get stuck unable to
            // navigate.
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // A null argument or one that is not a DirectSite does nothing apart from
                    // resetting the flag.
                    if (obj is DirectSite site)
                    {
                        Logger.LogEvent($"User has selected a site. Site Id: {site?.Id}. Page Mode: {_selectSiteMode}.");

                        switch (_selectSiteMode)
                        {
                            case SelectSiteMode.User:
                                // Opens the email input dialog with an invitation for the chosen
                                // site. The dialog's outcome comes back through OnNavigatedTo as a
                                // SiteInvitationResult.
                                NavigationParameters param = new NavigationParameters { { "siteInvitation", new DirectSiteInvitation { SiteId = site.Id } } };
                                await NavigationService.NavigateAsync($"DialogEmailAddressInput", param);
                                break;
                            case SelectSiteMode.Schedule:
                                NavigationParameters scheduleParam = new NavigationParameters { { NavigationParameterConstants.SiteId, site.Id } };
                                // With Prism's "../" prefix, this picker is removed from the
                                // stack, so going back from AddSchedule skips it.
                                await NavigationService.NavigateAsync("../AddSchedule", scheduleParam);
                                break;
                            case SelectSiteMode.SiteOverview:
                                NavigationParameters overViewParam = new NavigationParameters {
                                    {
                                    "selectedSite", site }
                                };
                                // The previous page receives the chosen site together with a flag
                                // telling it the site came from this picker.
                                overViewParam.Add(NavigationParameterConstants.FromSelectSite, true);

                                await NavigationService.GoBackAsync(overViewParam);
                                break;
                            case SelectSiteMode.ApplyScheduleTo:
                                // ApplyScheduleTo mode opens the multi-zone picker in its
                                // CopyScheduleTo zone mode and passes the whole schedule object.
                                NavigationParameters copyScheduleToParam = new NavigationParameters {
                                    { NavigationParameterConstants.SiteId, site.Id },
                                    { NavigationParameterConstants.SelectZoneMode, SelectZoneMode.CopyScheduleTo },
                                    { NavigationParameterConstants.SelectedSchedule, _selectedSchedule } };

                                await NavigationService.NavigateAsync("../SelectZoneMulti", copyScheduleToParam);
                                break;
                            case SelectSiteMode.CopyScheduleTo:
                                // Opens the multi-schedule picker for the chosen site, with the id
                                // of the schedule being copied.
                                NavigationParameters overwriteScheduleParam = new NavigationParameters {
                                    { NavigationParameterConstants.SiteId, site.Id  },
                                    { NavigationParameterConstants.SelectScheduleMode, SelectScheduleMode.CopyScheduleToOtherSchedules },
                                    { NavigationParameterConstants.CurrentScheduleId, _selectedSchedule.Id   } };

                                await NavigationService.NavigateAsync("../SelectScheduleMulti", overwriteScheduleParam);
                                break;

                            default:
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// The button press is logged before the CanNavigate check, so it is logged even when the
        /// press is ignored.
        /// </summary>
        private async Task ExecuteOpenSiteSettings(DirectSite selectedSite)
        {
            Logger.LogEvent($"User has pressed the open site settings button.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    NavigationParameters param = new NavigationParameters {
                        {
                            "SelectedSite",  selectedSite
                        }
                    };
                    // Adds the same FromSelectSite flag that SiteOverview selection passes back.
                    param.Add(NavigationParameterConstants.FromSelectSite, true);

                    // This is a plain push without "../", so this picker stays on the stack
                    // beneath the settings page.
                    await NavigationService.NavigateAsync("SiteSettingsPage", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Command to execute when a user selects the back button.
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteBackCommand(object obj)
        {
            Logger.LogEvent("User has pressed the back button. Navigating back from SelectSiteViewModel.");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Goes back without parameters, so the previous page receives no site
                    // selection.
                    await NavigationService.GoBackAsync();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
