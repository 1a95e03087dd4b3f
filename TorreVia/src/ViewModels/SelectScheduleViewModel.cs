/*
 * Runs a page that lists one site's schedules and reacts to taps in one of four modes: import a
 * plan, change a zone's schedule, copy one schedule onto others, or pick a plan to copy when
 * adding a schedule. Initialize reads the ids, the request and the mode, and sets the headings.
 * OnNavigatedTo loads schedules through the Akavache cache with a server fetch and builds a flat
 * Schedules list and a site-grouped GroupedSchedules list from the same objects. Taps change
 * IsSelected flags and UpdateDisplay regroups them. Save, overwrite, delete and create call
 * IApiService, rewrite the "Schedules" or "Zones{siteId}" cache entries, and navigate.
 */
using Acr.UserDialogs;
using Akavache;
using TorreVia.Common;
using TorreVia.Common.Constants;
using TorreVia.Common.DependancyService;
using TorreVia.Common.Utils;
using TorreVia.Interfaces;
using TorreVia.Model;
using TorreVia.Resx;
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
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.ViewModels
{
    public class SelectScheduleViewModel : BaseViewModel
    {
        readonly IApiService _apiService;
        /// <summary>
        /// Supplies the dialog texts. OverwriteSchedule_Confirmation is shown by
        /// ExecuteSaveCommand, and OnNavigatedTo matches its Title to recognise a returning answer
        /// to that dialog.
        /// </summary>
        private readonly DialogMessages _dialogMessages;
        /// <summary>
        /// Id of the schedule the page was opened for, taken from the "currentScheduleId"
        /// parameter. It stays Guid.Empty when that key is absent, and then GetSchedules leaves
        /// _currentSchedule unresolved. The import, add and copy modes exclude this id from the
        /// lists, and ChangeZoneSchedule uses it to preselect an entry.
        /// </summary>
        private Guid _currentScheduleId;
        private bool _hasNoOtherSchedules;
        private bool _isBackButtonClose;
        private bool _showSettingsButton;
        /// <summary>
        /// Site-grouped view bound to the list. Each load or selection change replaces it with a
        /// new collection instead of editing it in place, so bindings see one property change per
        /// rebuild.
        /// </summary>
        private ObservableCollection<MobileControls.Common.Utils.Grouping<string, DirectSchedule>> _groupedSchedules;
        /// <summary>
        /// Flat list that the selection logic reads and writes. The grouped view is built from the
        /// same DirectSchedule instances, so an IsSelected change on one is visible through the
        /// other.
        /// </summary>
        private List<DirectSchedule> _schedules;
        private DirectSchedule _selectedSchedule;
        /// <summary>
        /// Set only in Initialize from "selectScheduleMode". Every later switch reads it. When the
        /// parameter is missing it keeps the enum's default value and no heading is set.
        /// </summary>
        private SelectScheduleMode _selectScheduleMode;
        private bool _showTitle;
        private bool _showButtons;
        private bool _showTitleStart;
        /// <summary>
        /// Stays Guid.Empty unless a "siteId" parameter is passed. Every list filter compares
        /// schedule SiteIds against it, and the "Zones{siteId}" cache key is built from it.
        /// </summary>
        private Guid _siteId = Guid.Empty;
        private string _subtitle;
        private string _title;
        private string _siteName;
        /// <summary>
        /// Used only to build the single-zone change request and to find that zone in the
        /// "Zones{siteId}" cache entry.
        /// </summary>
        private Guid _zoneId = Guid.Empty;
        /// <summary>
        /// Resolved from the fetched list in the GetSchedules subscriber. The overwrite
        /// confirmation shows its name and OverwriteSchedules copies its periods, so both steps
        /// depend on a load having finished first.
        /// </summary>
        private DirectSchedule _currentSchedule;
        private ICommand _scheduleSelectedCommand;
        private ICommand _closeCommand;
        private ICommand _saveCommand;
        private ICommand _addScheduleCommand;
        private ICommand _openScheduleSettingsCommand;

        /// <summary>
        /// Only wires the commands. No data is read until Prism calls Initialize and then
        /// OnNavigatedTo.
        /// </summary>
        public SelectScheduleViewModel(INavigationService navigationService, IApiService apiService, DialogMessages dialogMessages) : base(navigationService)
        {
            _apiService = apiService;
            _dialogMessages = dialogMessages;
            ScheduleSelectedCommand = new Command(ExecuteScheduleSelectedCommand);
            CloseCommand = new Command(ExecuteCloseCommand);
            SaveCommand = new Command(ExecuteSaveCommand);
            AddScheduleCommand = new Command(ExecuteAddScheduleCommand);
            // Command<T> takes an Action, so the Task-returning settings method is wrapped in an
            // async lambda. An exception that escaped that method would surface from the lambda
            // rather than from an awaited caller, which is why the method catches everything
            // itself.
            OpenScheduleSettingsCommand = new Command<DirectSchedule>(async (schedule) =>
            {
                await ExecuteOpenScheduleSettingsCommand(schedule);
            });
        }

        #region --- Interface Properties ---

        public ICommand ScheduleSelectedCommand
        {
            get { return _scheduleSelectedCommand; }
            set
            {
                if (Equals(_scheduleSelectedCommand, value)) return;
                _scheduleSelectedCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand CloseCommand
        {
            get { return _closeCommand; }
            set
            {
                if (Equals(_closeCommand, value)) return;
                _closeCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand SaveCommand
        {
            get { return _saveCommand; }
            set
            {
                if (Equals(_saveCommand, value)) return;
                _saveCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand AddScheduleCommand
        {
            get { return _addScheduleCommand; }
            set
            {
                if (Equals(_addScheduleCommand, value)) return;
                _addScheduleCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand OpenScheduleSettingsCommand
        {
            get { return _openScheduleSettingsCommand; }
            set
            {
                if (Equals(_openScheduleSettingsCommand, value)) return;
                _openScheduleSettingsCommand = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<MobileControls.Common.Utils.Grouping<string, DirectSchedule>> GroupedSchedules
        {
            get
            {
                return _groupedSchedules;
            }

            set
            {
                if (Equals(GroupedSchedules, value)) return;
                SetProperty(ref _groupedSchedules, value);
            }
        }

        public List<DirectSchedule> Schedules
        {
            get
            {
                return _schedules;
            }

            set
            {
                if (Equals(Schedules, value)) return;
                SetProperty(ref _schedules, value);
            }
        }

        /// <summary>
        /// Starts as an empty request so the add paths have an object to fill. A "scheduleRequest"
        /// navigation parameter replaces it in Initialize, and the add paths increment its
        /// RetryCount after each failed attempt.
        /// </summary>
        private AddScheduleRequest _addScheduleRequest = new AddScheduleRequest();

        public AddScheduleRequest AddScheduleRequest
        {
            get { return _addScheduleRequest; }
            set
            {
                if (Equals(_addScheduleRequest, value)) return;
                SetProperty(ref _addScheduleRequest, value);
            }
        }

        /// <summary>
        /// Initialize writes the backing field directly, so no change notification fires at
        /// startup. The filters in GetSchedules and UpdateDisplay use both this property and the
        /// field, and both read the same value.
        /// </summary>
        public Guid CurrentScheduleId
        {
            get
            {
                return _currentScheduleId;
            }

            set
            {
                if (_currentScheduleId == value) return;
                SetProperty(ref _currentScheduleId, value);
            }
        }

        /// <summary>
        /// Set by a tap or by the settings menu before any action runs. DeleteSchedule,
        /// OpenScheduleDetails and the copy and zone pickers read it later, after the menu has
        /// closed.
        /// </summary>
        public DirectSchedule SelectedSchedule
        {
            get
            {
                return _selectedSchedule;
            }

            set
            {
                if (Equals(_selectedSchedule, value)) return;
                SetProperty(ref _selectedSchedule, value);
            }
        }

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
        public string SiteName
        {
            get
            {
                return _siteName;
            }

            set
            {
                if (string.Equals(_siteName, value, StringComparison.Ordinal)) return;
                SetProperty(ref _siteName, value);
            }
        }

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
        /// Recomputed after each load. In the change-zone, import and add modes it reflects the
        /// whole fetched list; in copy mode it reflects the filtered Schedules list.
        /// </summary>
        public bool ShowTitle
        {
            get
            {
                return _showTitle;
            }

            set
            {
                if (_showTitle == value) return;
                SetProperty(ref _showTitle, value);
            }
        }

        public bool ShowSettingsButton
        {
            get
            {
                return _showSettingsButton;
            }

            set
            {
                if (_showSettingsButton == value) return;
                SetProperty(ref _showSettingsButton, value);
            }
        }

        /// <summary>
        /// True only in add mode with a non-empty list, or in copy mode once UpdateDisplay finds at
        /// least one selected schedule.
        /// </summary>
        public bool ShowButtons
        {
            get
            {
                return _showButtons;
            }

            set
            {
                if (_showButtons == value) return;
                SetProperty(ref _showButtons, value);
            }
        }

        public bool ShowTitleStart
        {
            get
            {
                return _showTitleStart;
            }

            set
            {
                if (_showTitleStart == value) return;
                SetProperty(ref _showTitleStart, value);
            }
        }

        /// <summary>
        /// Recomputed after each successful load as Schedules.Count &lt; 1. It is therefore true
        /// both for an empty filtered result and for a null result from the cache.
        /// </summary>
        public bool HasNoOtherSchedules
        {
            get
            {
                return _hasNoOtherSchedules;
            }

            set
            {
                if (_hasNoOtherSchedules == value) return;
                SetProperty(ref _hasNoOtherSchedules, value);
            }
        }

        /// <summary>
        /// Set to true only by the import and add modes in Initialize; the other modes leave the
        /// default false.
        /// </summary>
        public bool IsBackButtonClose
        {
            get
            {
                return _isBackButtonClose;
            }

            set
            {
                if (_isBackButtonClose == value) return;
                SetProperty(ref _isBackButtonClose, value);
            }
        }
        #endregion

        #region --- Overrides ---
        /// <summary>
        /// Reads optional parameters; any key that is absent leaves its field at the default. The
        /// ids go straight into backing fields, while AddScheduleRequest goes through its property
        /// and raises a change notification.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            if (parameters.ContainsKey("siteId"))
            {
                _siteId = parameters.GetValue<Guid>("siteId");
            }
            if (parameters.ContainsKey("zoneId"))
            {
                _zoneId = parameters.GetValue<Guid>("zoneId");
            }
            if (parameters.ContainsKey("currentScheduleId"))
            {
                _currentScheduleId = parameters.GetValue<Guid>("currentScheduleId");
            }
            if (parameters.ContainsKey("scheduleRequest"))
            {
                AddScheduleRequest = parameters.GetValue<AddScheduleRequest>("scheduleRequest");
            }

            // Sets the headings and initial flags for the chosen mode. The list itself is built
            // later in OnNavigatedTo, and GetSchedules may overwrite ShowTitle and ShowButtons
            // once data arrives.
            if (parameters.ContainsKey("selectScheduleMode"))
            {
                _selectScheduleMode = parameters.GetValue<SelectScheduleMode>("selectScheduleMode");
                //Change UI
                switch (_selectScheduleMode)
                {
                    case SelectScheduleMode.ImportSchedule:
                        Title = LanguageResources.ImportSchedulePlan;
                        Subtitle = LanguageResources.ChooseAScheduleToCopyFrom;
                        ShowSettingsButton = false;
                        IsBackButtonClose = true;
                        ShowButtons = false;
                        break;
                    case SelectScheduleMode.ChangeZoneSchedule:
                        Title = LanguageResources.ChangeZoneSchedule;
                        Subtitle = LanguageResources.SelectTheSheduleYouWantToApply;
                        ShowTitleStart = true;
                        ShowSettingsButton = false;
                        ShowButtons = false;
                        break;
                    // Copy mode sets only the texts. Its flags stay false until GetSchedules sets
                    // ShowTitle, and ShowButtons turns on only when UpdateDisplay sees a
                    // selection.
                    case SelectScheduleMode.CopyScheduleToOtherSchedules:
                        Title = LanguageResources.CopySchedule;
                        Subtitle = LanguageResources.ChooseAScheduleToCopyTo;
                        break;
                    case SelectScheduleMode.AddSchedule:
                        Title = LanguageResources.CopyPlanFrom;
                        IsBackButtonClose = true;
                        Subtitle = LanguageResources.YouCanCopyTheDailyPlan;
                        ShowSettingsButton = false;
                        ShowTitleStart = false;
                        ShowButtons = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Prism calls this async void override without awaiting it. The try/catch logs any failure
        /// here, because an unobserved exception from an async void method would otherwise go to
        /// the synchronization context.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                // Check if schedule needs to be updated
                if (parameters.ContainsKey("selectScheduleMode"))
                {
                    // Passes force so the server is queried whatever the cache age. The call
                    // subscribes and returns at once, so the site-name lookup below runs without
                    // waiting for the list.
                    GetSchedules(true);
                    // Reads the cached "Sites" entry. Catch turns a missing key or a failed read
                    // into an empty list.
                    var sites = await Akavache.BlobCache.LocalMachine.GetObject<List<DirectSite>>("Sites").Catch(Observable.Return(new List<DirectSite>()));
                    SiteName = sites.FirstOrDefault(x => x.Id == _siteId).Name;
                }

                // Check if scheudle overwrite triggered and need to do overwrite
                if (parameters.ContainsKey("message"))
                {
                    var message = parameters.GetValue<DialogMessage>("message");
                    // A dialog answer can come back as a "message" parameter. Only a message whose
                    // title matches the overwrite confirmation and whose Result is "Button2"
                    // starts the overwrite; any other result does nothing.
                    if (message.Title == _dialogMessages.OverwriteSchedule_Confirmation.Title)
                    {
                        var resultId = message.Result;
                        if (resultId == "Button2")
                        {
                            await OverwriteSchedules();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedTo), nameof(SelectScheduleViewModel));
            }
        }

        /// <summary>
        /// Fetch function handed to GetAndFetchLatest. When offline it throws NoInternetException;
        /// because the method is async, the throw faults the returned task instead of escaping
        /// synchronously. The API call takes no site id, so narrowing to _siteId is left to
        /// GetSchedules.
        /// </summary>
        public async Task<List<DirectSchedule>> GetSchedulesFromServer()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                throw new NoInternetException("No internet");
            }

            Logger.LogEvent($"Calling API to get schedules for sites. Site Id: {_siteId}.", nameof(GetSchedulesFromServer), nameof(SelectScheduleViewModel));
            var schedules = await _apiService.GetAllSchedulesForSites();
            Logger.LogEvent($"Successfully returned from API. Site Id: {_siteId}.", nameof(GetSchedulesFromServer), nameof(SelectScheduleViewModel));
            return schedules;
        }

        /// <summary>
        /// Runs from the delete button of the confirmation dialog opened by the settings menu,
        /// using SelectedSchedule. Nothing happens for a null, default or site-less schedule. Any
        /// exception, including one from the API call, is reported through HandleError with
        /// CouldNotDeleteSchedule.
        /// </summary>
        private async Task DeleteSchedule()
        {
            try
            {
                if (SelectedSchedule != null && !SelectedSchedule.IsDefault && SelectedSchedule.SiteId != null)
                {
                    // The offline check comes before the loading dialog, so the early return
                    // leaves nothing to dispose.
                    if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    {
                        DependencyService.Get<IToast>()
                                         .ShowToast(LanguageResources.NoInternetTitle,
                                                    ToastDuration.Short);
                        return;
                    }

                    var loading = _dialogs.Loading(LanguageResources.Deleting);

                    try
                    {
                        Logger.LogEvent($"Calling API to delete schedule. Selected Schedule Id: {SelectedSchedule?.Id}.", nameof(DeleteSchedule), "SchedulesListViewModel");
                        await _apiService.DeleteSchedule(SelectedSchedule);
                        Logger.LogEvent($"Schedule deleted in cloud - updating cache. Schedule deleted: {SelectedSchedule?.Id}.", nameof(DeleteSchedule), "SchedulesListViewModel");
                        // After the server delete, the cached list is filtered by Id so the cache
                        // matches without a refetch. If the key is missing, Catch yields an empty
                        // list, and that empty list is written back.
                        var schedules = await Akavache.BlobCache.LocalMachine.GetObject<List<DirectSchedule>>("Schedules").Catch(Observable.Return(new List<DirectSchedule>()));
                        schedules = schedules.Where(x => x.Id != SelectedSchedule.Id).ToList();
                        await Akavache.BlobCache.LocalMachine.InsertObject("Schedules", schedules);
                        DependencyService.Get<IToast>()
                                         .ShowToast(LanguageResources.ScheduleWasDeleted,
                                                    ToastDuration.Short);
                        // Reloads without force. GetAndFetchLatest emits the cache entry just
                        // written and refetches only if that entry is more than 24 hours old.
                        GetSchedules();
                    }
                    finally
                    {
                        // Disposing in finally closes the loading indicator even when the API or a
                        // cache step throws; the outer catch then reports the error.
                        loading.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(DeleteSchedule), "SchedulesListViewModel", _dialogMessages.CouldNotDeleteSchedule);
            }
        }

        /// <summary>
        /// Loads schedules through Akavache and rebuilds both list properties for the current mode.
        /// It returns before any data arrives, and the subscriber does the work.
        /// </summary>
        private void GetSchedules(bool force = false)
        {
            Logger.LogEvent($"Executing {nameof(GetSchedules)}. Site Id: {_siteId}. Page Mode: {_selectScheduleMode}.", nameof(GetSchedules), nameof(SelectScheduleViewModel));
            var cache = Akavache.BlobCache.LocalMachine;
            try
            {
                // Get from Cache First
                cache.GetAndFetchLatest("Schedules", () => GetSchedulesFromServer(),
                    offset =>
                    {
                        TimeSpan elapsed = DateTimeOffset.Now - offset;
                        // Worked example: with force false, an entry written 30 hours ago gives
                        // elapsed 30h > 24h, so a fetch follows; an entry written 2 hours ago
                        // gives false and only the cached list is shown. With force true a fetch
                        // always follows.
                        return force || elapsed > new TimeSpan(hours: 24, minutes: 0, seconds: 0);
                    }
                    )
                    .Subscribe(schedules =>
                    {
                        if (schedules != null)
                        {
                            // Save selected schedules for later
                            if (schedules != null && Schedules != null && Schedules.Any(x => x.IsSelected))
                            {
                                foreach (var schedule in Schedules.Where(x => x.IsSelected))
                                {
                                    var equivalentSchedule = schedules.FirstOrDefault(x => x.Id == schedule.Id);
                                    if (equivalentSchedule != null)
                                    {
                                        equivalentSchedule.IsSelected = true;
                                    }
                                }
                            }

                            // Resolved on each emission, so a later server copy replaces the
                            // cached one. With Guid.Empty the previous value is kept.
                            if (_currentScheduleId != Guid.Empty)
                            {
                                _currentSchedule = schedules.FirstOrDefault(x => x.Id == _currentScheduleId);
                            }
                            //Make Templates Float to the Top
                            switch (_selectScheduleMode)
                            {
                                case SelectScheduleMode.ChangeZoneSchedule:
                                    // && binds tighter than ||, so the filter keeps this site's
                                    // writable schedules plus every default schedule from any
                                    // site, read-only or not. Defaults sort first because true
                                    // orders above false in a descending sort, then by site and
                                    // schedule name. GroupBy keeps first-appearance order, so the
                                    // defaults' group heads the list, and each header is the
                                    // SiteName.
                                    var gSchedulesCZ = from schedule in schedules.Where(x => x.SiteId == _siteId && !x.IsReadOnly || x.IsDefault).OrderByDescending(x => x.IsDefault).ThenBy(x => x.SiteName).ThenBy(x => x.ScheduleName)
                                                       group schedule by new { schedule.SiteId, schedule.SiteName } into scheduleGroup
                                                       select new MobileControls.Common.Utils.Grouping<string, DirectSchedule>(scheduleGroup.Key.SiteName, scheduleGroup);

                                    ShowTitle = schedules.Count > 0;
                                    ShowButtons = false;
                                    GroupedSchedules = new ObservableCollection<MobileControls.Common.Utils.Grouping<string, DirectSchedule>>(gSchedulesCZ);

                                    // The flat list repeats the grouping's choice in list form:
                                    // defaults first, then this site's writable schedules, each
                                    // part in the order the source list gives.
                                    var defSchedulesCZ = schedules.Where(x => x.IsDefault).ToList();
                                    schedules = schedules.Where(x => x.SiteId == _siteId && !x.IsReadOnly).ToList();
                                    schedules.InsertRange(0, defSchedulesCZ);
                                    // Preselects the zone's current schedule so the list opens
                                    // with it marked.
                                    var defaultSelectedCZ = schedules.FirstOrDefault(x => x.Id == _currentScheduleId);
                                    if (defaultSelectedCZ != null)
                                    {
                                        defaultSelectedCZ.IsSelected = true;
                                    }
                                    Schedules = new List<DirectSchedule>(schedules);
                                    break;
                                case SelectScheduleMode.ImportSchedule:
                                case SelectScheduleMode.AddSchedule:
                                    // Same as the change-zone filter but with the current schedule
                                    // removed from both parts, so a schedule cannot be chosen as a
                                    // source for itself. Example: with current id C, a default
                                    // schedule C is dropped while other defaults stay.
                                    var gSchedulesIS = from schedule in schedules.Where(x => x.SiteId == _siteId && x.Id != _currentScheduleId && !x.IsReadOnly || x.IsDefault && x.Id != CurrentScheduleId).OrderByDescending(x => x.IsDefault).ThenBy(x => x.SiteName).ThenBy(x => x.ScheduleName)
                                                       group schedule by new { schedule.SiteId, schedule.SiteName } into scheduleGroup
                                                       select new MobileControls.Common.Utils.Grouping<string, DirectSchedule>(scheduleGroup.Key.SiteName, scheduleGroup);

                                    ShowTitle = schedules.Count > 0;
                                    // Add mode shows its buttons only when something was fetched;
                                    // import mode never shows them.
                                    ShowButtons = ShowTitle && _selectScheduleMode == SelectScheduleMode.AddSchedule;
                                    GroupedSchedules = new ObservableCollection<MobileControls.Common.Utils.Grouping<string, DirectSchedule>>(gSchedulesIS);

                                    var defSchedulesIS = schedules.Where(x => x.IsDefault && x.Id != CurrentScheduleId).ToList();
                                    schedules = schedules.Where(x => x.SiteId == _siteId && x.Id != _currentScheduleId && !x.IsReadOnly).ToList();
                                    schedules.InsertRange(0, defSchedulesIS);
                                    Schedules = new List<DirectSchedule>(schedules);
                                    break;
                                case SelectScheduleMode.CopyScheduleToOtherSchedules:
                                    // Copy targets are limited to this site's writable schedules
                                    // other than the current one. Default schedules from other
                                    // sites are not added here.
                                    var gSchedulesCS = from schedule in schedules.Where(x => x.SiteId == _siteId && x.Id != _currentScheduleId && !x.IsReadOnly).OrderByDescending(x => x.IsDefault).ThenBy(x => x.SiteName).ThenBy(x => x.ScheduleName)
                                                       group schedule by new { schedule.SiteId, schedule.SiteName } into scheduleGroup
                                                       select new MobileControls.Common.Utils.Grouping<string, DirectSchedule>(scheduleGroup.Key.SiteName, scheduleGroup);

                                    GroupedSchedules = new ObservableCollection<MobileControls.Common.Utils.Grouping<string, DirectSchedule>>(gSchedulesCS);

                                    Schedules = new List<DirectSchedule>(schedules.Where(x => x.SiteId == _siteId && x.Id != _currentScheduleId && !x.IsReadOnly));
                                    ShowTitle = Schedules.Count > 0;
                                    ShowButtons = false;
                                    break;
                            }
                        }
                        else
                        {
                            // A null emission clears both lists instead of leaving stale data on
                            // screen.
                            ShowTitle = false;
                            ShowButtons = false;
                            GroupedSchedules = new ObservableCollection<MobileControls.Common.Utils.Grouping<string, DirectSchedule>>();
                            Schedules = new List<DirectSchedule>();
                        }
                        HasNoOtherSchedules = Schedules.Count < 1;
                        // Clears the pull-to-refresh indicator after each emission, including the
                        // first cached one.
                        IsRefreshing = false;
                        Logger.LogEvent($"Successfully displayed list of schedules. Number of Schedules: {Schedules?.Count}. Site Id: {_siteId}. Page Mode: {_selectScheduleMode}.", nameof(GetSchedules), nameof(SelectScheduleViewModel));
                    },
                    (Exception err) =>
                    {
                        IsRefreshing = false;
                        HandleError(err, nameof(GetSchedules), nameof(SelectScheduleViewModel));
                    }
                );
            }
            catch (Exception ex)
            {
                // This catch only sees exceptions thrown while setting up the subscription; later
                // failures go to the onError handler above.
                IsRefreshing = false;
                Logger.LogException(ex, nameof(GetSchedules), nameof(SelectScheduleViewModel));
            }
        }

        /// <summary>
        /// Regroups the in-memory Schedules list after a tap, without reading the cache or calling
        /// the server, so the IsSelected flags just set are kept. Its filters and ordering match
        /// those in GetSchedules for each mode.
        /// </summary>
        private void UpdateDisplay()
        {
            switch (_selectScheduleMode)
            {
                case SelectScheduleMode.ChangeZoneSchedule:
                    var gSchedulesCZ = from schedule in Schedules.Where(x => x.SiteId == _siteId && !x.IsReadOnly || x.IsDefault).OrderByDescending(x => x.IsDefault).ThenBy(x => x.SiteName).ThenBy(x => x.ScheduleName)
                                       group schedule by new { schedule.SiteId, schedule.SiteName } into scheduleGroup
                                       select new MobileControls.Common.Utils.Grouping<string, DirectSchedule>(scheduleGroup.Key.SiteName, scheduleGroup);

                    ShowTitle = Schedules.Count > 0;
                    ShowButtons = false;
                    // The query is deferred and is enumerated again when the collection is built,
                    // but it yields the same DirectSchedule instances. Setting IsSelected here is
                    // therefore still visible in GroupedSchedules.
                    var defaultCZ = gSchedulesCZ.FirstOrDefault(x => x.Any(y => y.Id == _currentScheduleId)).FirstOrDefault(x => x.Id == _currentScheduleId);
                    if (defaultCZ != null)
                    {
                        defaultCZ.IsSelected = true;
                    }
                    GroupedSchedules = new ObservableCollection<MobileControls.Common.Utils.Grouping<string, DirectSchedule>>(gSchedulesCZ);
                    break;
                case SelectScheduleMode.ImportSchedule:
                case SelectScheduleMode.AddSchedule:
                    var gSchedulesIS = from schedule in Schedules.Where(x => x.SiteId == _siteId && x.Id != _currentScheduleId && !x.IsReadOnly || x.IsDefault && x.Id != CurrentScheduleId).OrderByDescending(x => x.IsDefault).ThenBy(x => x.SiteName).ThenBy(x => x.ScheduleName)
                                       group schedule by new { schedule.SiteId, schedule.SiteName } into scheduleGroup
                                       select new MobileControls.Common.Utils.Grouping<string, DirectSchedule>(scheduleGroup.Key.SiteName, scheduleGroup);

                    ShowTitle = Schedules.Count > 0;
                    ShowButtons = ShowTitle && _selectScheduleMode == SelectScheduleMode.AddSchedule;
                    GroupedSchedules = new ObservableCollection<MobileControls.Common.Utils.Grouping<string, DirectSchedule>>(gSchedulesIS);
                    break;
                case SelectScheduleMode.CopyScheduleToOtherSchedules:
                    var gSchedulesCS = from schedule in Schedules.Where(x => x.SiteId == _siteId && x.Id != _currentScheduleId && !x.IsReadOnly).OrderByDescending(x => x.IsDefault).ThenBy(x => x.SiteName).ThenBy(x => x.ScheduleName)
                                       group schedule by new { schedule.SiteId, schedule.SiteName } into scheduleGroup
                                       select new MobileControls.Common.Utils.Grouping<string, DirectSchedule>(scheduleGroup.Key.SiteName, scheduleGroup);

                    ShowTitle = Schedules.Count > 0;
                    // In copy mode the buttons follow the selection: the first selected target
                    // shows them, and clearing the last hides them.
                    ShowButtons = Schedules.Any(x => x.IsSelected);
                    GroupedSchedules = new ObservableCollection<MobileControls.Common.Utils.Grouping<string, DirectSchedule>>(gSchedulesCS);
                    break;
            }
        }
        #endregion

        #region --- Command Execution ---
        /// <summary>
        /// Handles a tap on a list entry according to the mode. CanNavigate is cleared first so a
        /// second tap is ignored while this one runs. Early returns inside the try still pass
        /// through the finally that sets it back.
        /// </summary>
        private async void ExecuteScheduleSelectedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // The command parameter must be a DirectSchedule. Any other type throws
                    // InvalidCastException, which the catch below reports.
                    var selectedSchedule = (DirectSchedule)obj;
                    Logger.LogEvent($"User has selected a schedule. Selected Schedule Id: {selectedSchedule?.Id}. Site Id: {_siteId}. Page Mode: {_selectScheduleMode}.", nameof(ExecuteScheduleSelectedCommand), nameof(SelectScheduleViewModel));
                    SelectedSchedule = selectedSchedule;
                    switch (_selectScheduleMode)
                    {
                        case SelectScheduleMode.ImportSchedule:
                            var param = new NavigationParameters();
                            param.Add("importFromSchedule", selectedSchedule);
                            Logger.LogEvent($"Navigating back from SelectScheduleViewModel.", nameof(ExecuteScheduleSelectedCommand), nameof(SelectScheduleViewModel));
                            // Import mode hands the chosen schedule back to the previous page as
                            // "importFromSchedule" and changes nothing locally.
                            await NavigationService.GoBackAsync(param);
                            break;
                        case SelectScheduleMode.ChangeZoneSchedule:
                            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                            {
                                DependencyService.Get<IToast>()
                                                 .ShowToast(LanguageResources.NoInternetTitle,
                                                            ToastDuration.Short);
                                return;
                            }

                            // The change is sent as a one-zone request that moves _zoneId to the
                            // tapped schedule.
                            var request = new UpdateScheduleForZonesRequest
                            {
                                NewScheduleId = _selectedSchedule.Id,
                                SiteId = _siteId,
                                ZoneIds = new List<Guid> { _zoneId }
                            };
                            // Marks only the tapped schedule as selected so the list shows the new
                            // choice while the save runs.
                            foreach (DirectSchedule x in Schedules)
                            {
                                x.IsSelected = x == selectedSchedule;
                            }

                            var loading = _dialogs.Loading(LanguageResources.Saving);
                            try
                            {
                                Logger.LogEvent($"Calling API to update schedule for zone {_zoneId}. New Schedule Id: {selectedSchedule?.Id}. Site Id: {_siteId}.", nameof(ExecuteScheduleSelectedCommand), nameof(SelectScheduleViewModel));
                                await _apiService.UpdateScheduleForZones(request);
                                Logger.LogEvent($"Zone schedule updated in cloud. Updating cache.", nameof(ExecuteScheduleSelectedCommand), nameof(SelectScheduleViewModel));
                                // After the server update, the cached zone entry for this site is
                                // patched so the zone carries the new schedule id and object. The
                                // zone itself is then returned to the previous page as
                                // "selectedZone".
                                var zones = await Akavache.BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{_siteId}").Catch(Observable.Return(new List<DirectZone>()));
                                var zone = zones.FirstOrDefault(x => x.Id == _zoneId);
                                zone.DirectZoneSetting.ScheduleId = _selectedSchedule.Id;
                                zone.DirectZoneSetting.DirectSchedule = _selectedSchedule;
                                await Akavache.BlobCache.LocalMachine.InsertObject($"Zones{_siteId}", zones);
                                Logger.LogEvent($"Local storage updated successfully.", nameof(ExecuteScheduleSelectedCommand), nameof(SelectScheduleViewModel));
                                var param4 = new NavigationParameters();
                                param4.Add("selectedZone", zone);
                                await NavigationService.GoBackAsync(param4);
                            }
                            finally
                            {
                                loading.Dispose();
                            }
                            break;
                        case SelectScheduleMode.CopyScheduleToOtherSchedules:
                            // Copy mode toggles the tapped schedule, so several targets can be
                            // selected. Screen-reader users hear the name followed by the selected
                            // or unselected text.
                            if (!SelectedSchedule.IsSelected)
                            {
                                SelectedSchedule.IsSelected = true;
                                if (IsAccessbilityEnabled)
                                {
                                    Xamarin.Forms.DependencyService.Get<IAccessibilityExtensions>()
                                                     .SendAccessibilityText(String.Format("{0} {1}", SelectedSchedule.ScheduleName, ScreenReaderLanguageResources.Selected));
                                }
                            }
                            else
                            {
                                SelectedSchedule.IsSelected = false;
                                if (IsAccessbilityEnabled)
                                {
                                    Xamarin.Forms.DependencyService.Get<IAccessibilityExtensions>()
                                                     .SendAccessibilityText(String.Format("{0} {1}", SelectedSchedule.ScheduleName, ScreenReaderLanguageResources.Unselected));
                                }
                            }
                            UpdateDisplay();
                            break;
                        case SelectScheduleMode.AddSchedule:
                            // Add mode behaves like a single choice. Tapping an unselected
                            // schedule clears the others and selects it; tapping the selected one
                            // clears everything.
                            if (!SelectedSchedule.IsSelected)
                            {
                                Schedules.ForEach(x => x.IsSelected = false);
                                SelectedSchedule.IsSelected = true;
                                if (IsAccessbilityEnabled)
                                {
                                    Xamarin.Forms.DependencyService.Get<IAccessibilityExtensions>()
                                                     .SendAccessibilityText(String.Format("{0} {1}", SelectedSchedule.ScheduleName, ScreenReaderLanguageResources.Selected));
                                }
                            }
                            else
                            {
                                Schedules.ForEach(x => x.IsSelected = false);
                                if (IsAccessbilityEnabled)
                                {
                                    Xamarin.Forms.DependencyService.Get<IAccessibilityExtensions>()
                                        .SendAccessibilityText(String.Format("{0} {1}", SelectedSchedule.ScheduleName, ScreenReaderLanguageResources.Unselected));
                                }
                            }
                            UpdateDisplay();
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Only a change-zone failure gets the ChangeZoneScheduleError dialog; the
                    // other modes pass null to HandleError.
                    HandleError(ex, nameof(ExecuteScheduleSelectedCommand), GetType().Name, _selectScheduleMode == SelectScheduleMode.ChangeZoneSchedule ? _dialogMessages.ChangeZoneScheduleError : null);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// The close event is logged before the CanNavigate check, so it is recorded even when the
        /// tap is ignored.
        /// </summary>
        private async void ExecuteCloseCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the close button. Navigating back from {nameof(SelectScheduleViewModel)}. Site Id: {_siteId}. Page Mode: {_selectScheduleMode}.", nameof(ExecuteCloseCommand), nameof(SelectScheduleViewModel));
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Add mode asks for confirmation through the CommonDialog page instead of
                    // leaving directly. The Yes action removes two pages, so the add flow's
                    // previous page is left as well.
                    if (_selectScheduleMode == SelectScheduleMode.AddSchedule)
                    {
                        var config = new CommonDialogConfig(LanguageResources.AreYouSureTitle,
                                                            LanguageResources.AreYouSureYouWantToCancel,
                                                            "",
                                                            nameof(ExecuteCloseCommand))
                        {
                            Buttons = new List<DialogButton>
                            {
                                new DialogButton
                                {
                                    ButtonText = LanguageResources.No
                                },
                                new DialogButton
                                {
                                    ButtonText = LanguageResources.Yes,
                                    IsBold = true,
                                    TextColor = Color.FromHex("#72246C"),
                                    ButtonAction = async () =>
                                    {
                                        if (_selectScheduleMode == SelectScheduleMode.AddSchedule)
                                        {
                                            await NavigationService.NavigateAsync("../../");
                                        }
                                        else
                                        {
                                            await NavigationService.GoBackAsync();
                                        }
                                    }
                                }
                            }
                        };
                        var param = new NavigationParameters { { "commonDialogConfig", config } };
                        // CanNavigate is restored in finally once the dialog page has been pushed,
                        // not when it closes. The dialog buttons run their actions later.
                        await NavigationService.NavigateAsync("CommonDialog", param);
                    }
                    else
                    {
                        await NavigationService.GoBackAsync();
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteCloseCommand), nameof(SelectScheduleViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Opens a ContextDialog of actions for one schedule. The dialog items only hold actions,
        /// which run after this method has returned and CanNavigate has been restored.
        /// </summary>
        private async Task ExecuteOpenScheduleSettingsCommand(DirectSchedule schedule)
        {
            // On Android with accessibility enabled the page is marked inactive before the
            // CanNavigate check, so this happens even when the tap is otherwise ignored.
            if (IsAccessbilityEnabled
                    && Device.RuntimePlatform == Device.Android)
            {
                PageIsActive = false;
            }

            Logger.LogEvent($"User has pressed the open schedule settings button.  Site Id: {_siteId}. Page Mode: {_selectScheduleMode}.", nameof(ExecuteOpenScheduleSettingsCommand), nameof(SelectScheduleViewModel));
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Stored so the item actions, which read SelectedSchedule, act on this
                    // schedule when they run later.
                    SelectedSchedule = schedule;

                    var config = new ContextDialogConfig
                    {
                        Title = schedule.ScheduleName,
                        CanCancel = true
                    };
                    ObservableCollection<ContextDialogItem> items = new ObservableCollection<ContextDialogItem>();

                    // A locked schedule gets a lock image and only a view entry; an unlocked one
                    // gets edit and delete entries. Both entries open the same details page.
                    if (schedule.IsLocked)
                    {
                        config.Image = "lock_24px";
                        config.HasImage = true;
                        items.Add(new ContextDialogItem
                        {
                            Text = LanguageResources.ViewSchedule,
                            ItemAction = async () =>
                            {
                                await OpenScheduleDetails();
                            }
                        });
                    }
                    else
                    {
                        items.Add(new ContextDialogItem
                        {
                            Text = LanguageResources.EditSchedule,
                            ItemAction = async () =>
                            {
                                await OpenScheduleDetails();
                            }
                        });
                        items.Add(new ContextDialogItem
                        {
                            Text = LanguageResources.DeleteSchedule,
                            ItemAction = async () =>
                            {
                                // Delete goes through a second confirmation page, and only its
                                // Delete button calls DeleteSchedule.
                                var compConfig = new CommonDialogConfig(LanguageResources.DeleteSchedule,
                                                                            LanguageResources.AreYouSureYouWantToDeleteTheSchedule,
                                                                            "",
                                                                            nameof(ExecuteOpenScheduleSettingsCommand))
                                {
                                    Buttons = new List<DialogButton>
                                {
                                    new DialogButton
                                    {
                                        ButtonText = LanguageResources.Cancel
                                    },
                                    new DialogButton
                                    {
                                        ButtonText = LanguageResources.Delete,
                                        IsBold = true,
                                        TextColor = Color.FromHex("#72246C"),
                                        ButtonAction = async () =>
                                        {
                                            await DeleteSchedule();
                                        }
                                    }
                                }
                                };
                                var param1 = new NavigationParameters { { "commonDialogConfig", compConfig } };
                                await NavigationService.NavigateAsync("CommonDialog", param1);
                            }
                        });
                    }

                    // The copy and set-for-zones entries are added for every schedule, locked or
                    // not.
                    items.Add(new ContextDialogItem
                    {
                        Text = LanguageResources.CopyScheduleTo,
                        ItemAction = async () =>
                        {
                            await SelectSchedulesToCopyScheduleTo();
                        }
                    });
                    items.Add(new ContextDialogItem
                    {
                        Text = LanguageResources.SetScheduleForZones,
                        IsActionButton = true,
                        ItemAction = async () =>
                        {
                            await SelectZonesToAssignScheduleTo();
                        }
                    });

                    config.DialogItems = items;
                    var param = new NavigationParameters { { "config", config } };
                    await NavigationService.NavigateAsync("ContextDialog", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteCloseCommand), nameof(SelectScheduleViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Chooses the next picker by whether the selected schedule belongs to a site. A site
        /// schedule goes straight to the multi-zone picker for its site; a site-less one goes to
        /// the site picker first, with a null siteId. Nothing happens when no schedule is selected.
        /// </summary>
        private async Task SelectZonesToAssignScheduleTo()
        {
            Logger.LogEvent($"Executing {nameof(SelectZonesToAssignScheduleTo)}. Selected Schedule Id: {SelectedSchedule?.Id}.", nameof(SelectZonesToAssignScheduleTo), nameof(SelectScheduleViewModel));
            if (SelectedSchedule != null)
            {
                if (SelectedSchedule.SiteId != null)
                {
                    var param = new NavigationParameters { { "selectZoneMode", SelectZoneMode.CopyScheduleTo }, { "selectedSchedule", _selectedSchedule }, { "siteId", _selectedSchedule.SiteId } };
                    await NavigationService.NavigateAsync("SelectZoneMulti", param);
                }
                else
                {
                    var param = new NavigationParameters { { "selectSiteMode", SelectSiteMode.ApplyScheduleTo }, { "selectedSchedule", _selectedSchedule }, { "siteId", _selectedSchedule.SiteId } };
                    await NavigationService.NavigateAsync("SelectSite", param);
                }
            }
        }

        /// <summary>
        /// Acts only when at least one schedule is selected. Add mode creates the schedule; the
        /// other modes open the overwrite confirmation.
        /// </summary>
        private async void ExecuteSaveCommand(object obj)
        {

            if (CanNavigate)
            {
                CanNavigate = false;
                var addScheduleStarted = false;

                try
                {
                    if (Schedules != null && Schedules.Any(x => x.IsSelected))
                    {
                        // Need to display a warning to the user before navigating away.
                        Logger.LogEvent($"User has pressed the save button. Confirming schedule override. Site Id: {_siteId}. Mode: {_selectScheduleMode}.", nameof(ExecuteSaveCommand), nameof(SelectScheduleViewModel));

                        if (_selectScheduleMode == SelectScheduleMode.AddSchedule)
                        {
                            // AddSchedule checks CanNavigate itself, so the flag is set back to
                            // true just before the call. AddSchedule is async void: it clears the
                            // flag, returns at its first await, and restores the flag in its own
                            // finally.
                            CanNavigate = true;
                            AddSchedule();
                            // Marking the start keeps the finally below from setting CanNavigate
                            // to true while AddSchedule is still running.
                            addScheduleStarted = true;
                        }
                        else
                        {
                            var message = _dialogMessages.OverwriteSchedule_Confirmation;
                            // The current schedule's name is formatted into the confirmation text.
                            // _currentSchedule must already be resolved by a load, or this line
                            // throws and the catch logs it.
                            message.Detail = string.Format(message.Detail, _currentSchedule.ScheduleName);
                            var config = new CommonDialogConfig(message.Title,
                                                                message.Detail,
                                                               "",
                                                               nameof(ExecuteSaveCommand))
                            {
                                Buttons = new List<DialogButton>
                            {
                                new DialogButton
                                {
                                    ButtonText = LanguageResources.Cancel
                                },
                                new DialogButton
                                {
                                    ButtonText = LanguageResources.Overwrite,
                                    IsBold = true,
                                    TextColor = Color.FromHex("#72246C"),
                                    ButtonAction = async () =>
                                    {
                                        // Choosing Overwrite runs OverwriteSchedules. A dialog
                                        // result carrying this message's title can also reach
                                        // OverwriteSchedules through OnNavigatedTo.
                                        await OverwriteSchedules();
                                    }
                                }
                            }
                            };
                            var param1 = new NavigationParameters { { "commonDialogConfig", config } };
                            await NavigationService.NavigateAsync("CommonDialog", param1);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteSaveCommand), nameof(SelectScheduleViewModel));
                }
                finally
                {
                    if (!addScheduleStarted)
                    {
                        CanNavigate = true;
                    }
                }
            }
        }

        /// <summary>
        /// A schedule with a site opens another instance of this page in copy mode for that site,
        /// with the selected schedule as the current one. A site-less schedule goes to the site
        /// picker instead.
        /// </summary>
        private async Task SelectSchedulesToCopyScheduleTo()
        {
            Logger.LogEvent($"Executing {nameof(SelectSchedulesToCopyScheduleTo)}. Selected Schedule Id: {SelectedSchedule?.Id}.", nameof(SelectSchedulesToCopyScheduleTo), nameof(SelectScheduleViewModel));
            if (SelectedSchedule != null)
            {
                // Siteless calendar get Sites instead of schedules
                if (SelectedSchedule.SiteId != null)
                {
                    var param = new NavigationParameters { { "selectScheduleMode", SelectScheduleMode.CopyScheduleToOtherSchedules }, { "currentScheduleId", _selectedSchedule.Id }, { "siteId", _selectedSchedule.SiteId } };
                    await NavigationService.NavigateAsync("SelectScheduleMulti", param);
                }
                else
                {
                    var param = new NavigationParameters { { "selectSiteMode", SelectSiteMode.CopyScheduleTo }, { "selectedSchedule", _selectedSchedule }, { "siteId", _selectedSchedule.SiteId } };
                    await NavigationService.NavigateAsync("SelectSite", param);
                }
            }
        }

        private async Task OpenScheduleDetails()
        {
            Logger.LogEvent($"Executing {nameof(OpenScheduleDetails)}. Selected Schedule Id: {SelectedSchedule?.Id}.", nameof(OpenScheduleDetails), "SchedulesListViewModel");
            if (SelectedSchedule != null)
            {
                using (_dialogs.Loading(Resx.LanguageResources.Loading))
                {
                    // The loading indicator stays up for at least 200 ms before navigation starts.
                    // The using block disposes it when the navigation call completes or throws.
                    await Task.Delay(200);
                    var param = new NavigationParameters { { "selectedSchedule", SelectedSchedule } };
                    await NavigationService.NavigateAsync("ScheduleDetailsPage", param);
                }
            }
        }

        /// <summary>
        /// Creates a schedule from AddScheduleRequest. A parameter whose string form is "1" means
        /// the plan is copied from the selected schedule, so one must be selected or a toast is
        /// shown. On success it opens the new schedule's details; on failure RetryCount is
        /// incremented and an error dialog is shown.
        /// </summary>
        private async void ExecuteAddScheduleCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the next button. Site Id: {_siteId}.", nameof(ExecuteAddScheduleCommand), "SelectSchedule");
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    if (obj.ToString() == "1" && Schedules.FirstOrDefault(x => x.IsSelected) == null)
                    {
                        Xamarin.Forms.DependencyService.Get<IToast>()
                                         .ShowToast(LanguageResources.SelectAScheduleToCopyFrom,
                                                    ToastDuration.Short);
                        return;
                    }


                    var existingSchedules = await Akavache.BlobCache.LocalMachine.GetObject<List<DirectSchedule>>("Schedules").Catch(Observable.Return(new List<DirectSchedule>()));
                    // The Catch above already turns a missing entry into an empty list; this also
                    // covers a cached entry that holds null.
                    if (existingSchedules == null)
                    {
                        existingSchedules = new List<DirectSchedule>();
                    }
                    // Names are compared per site, trimmed and case-insensitively. Example: a
                    // cached "Weekday " in this site matches a requested "weekday", so no API call
                    // is made and nothing is shown; the method returns through the finally.
                    if (!existingSchedules.Where(x => x.SiteId == _siteId).Any(x => x.ScheduleName != null && x.ScheduleName.Trim().Equals(AddScheduleRequest.ScheduleName.Trim(), StringComparison.OrdinalIgnoreCase)))
                    {
                        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                        {
                            Xamarin.Forms.DependencyService.Get<IToast>()
                                             .ShowToast(LanguageResources.NoInternetTitle,
                                                        ToastDuration.Short);
                            return;
                        }

                        var loading = _dialogs.Loading(LanguageResources.Saving);
                        try
                        {
                            Logger.LogEvent($"Calling API to create schedule. Site Id: {_siteId}.", nameof(ExecuteAddScheduleCommand), "SelectSchedule");
                            if (obj.ToString() == "1")
                            {
                                // Copies from the first selected schedule. Add mode's tap handler
                                // keeps at most one selected.
                                AddScheduleRequest.CopyScheduleFromId = Schedules.FirstOrDefault(x => x.IsSelected).Id;
                            }

                            var schedule = await _apiService.CreateSchedule(AddScheduleRequest);
                            if (schedule != null)
                            {
                                Logger.LogEvent($"Successfully returned from API, schedule created in cloud. Updating cache. Site Id: {_siteId}. New Schedule Id: {schedule.Id}.", nameof(ExecuteAddScheduleCommand), "SelectSchedule");
                                // The new schedule is appended to the list read before the call
                                // and written back, so the cache has it without a refetch.
                                existingSchedules.Add(schedule);
                                await Akavache.BlobCache.LocalMachine.InsertObject("Schedules", existingSchedules);
                                Logger.LogEvent($"Local storage updated successfully. Site Id: {_siteId}. Schedule Id: {schedule.Id}.", nameof(ExecuteAddScheduleCommand), "SelectSchedule");
                                //Opening schedule Details page
                                var param = new NavigationParameters { { "selectedSchedule", schedule } };

                                Xamarin.Forms.DependencyService.Get<IToast>()
                                                 .ShowToast(LanguageResources.ScheduleCreated,
                                                            ToastDuration.Short);

                                // The relative path removes two pages from the stack and then
                                // opens the new schedule's details page.
                                await NavigationService.NavigateAsync("../../ScheduleDetailsPage", param);
                            }
                            else
                            {
                                Logger.LogEvent($"Schedule could not be created in cloud - API returned NULL", nameof(ExecuteAddScheduleCommand), "SelectSchedule");
                                // A null result is treated as a failure; the throw lands in the
                                // catch below, which counts a retry and shows the add-schedule
                                // error.
                                throw new ResultOutOfRangeException("Schedule not returned from API");
                            }
                        }
                        finally
                        {
                            loading.Dispose();
                        }
                    }
                }
                catch (Exception ex)
                {
                    AddScheduleRequest.RetryCount++;
                    HandleError(ex, nameof(ExecuteAddScheduleCommand), "SelectSchedule", _dialogMessages.AddSchedule_ErrorOccurredAddingSchedule);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Create path used by Save in add mode. Unlike ExecuteAddScheduleCommand, it runs no
        /// duplicate-name check and does not set CopyScheduleFromId; it sends AddScheduleRequest as
        /// it stands. Its CanNavigate handling pairs with the addScheduleStarted flag in
        /// ExecuteSaveCommand.
        /// </summary>
        private async void AddSchedule()
        {
            Logger.LogEvent($"User has pressed the next button. Site Id: {_siteId}.", nameof(ExecuteCloseCommand), "AddScheduleViewModel");
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {

                    if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    {
                        Xamarin.Forms.DependencyService.Get<IToast>()
                                         .ShowToast(LanguageResources.NoInternetTitle,
                                                    ToastDuration.Short);
                        return;
                    }

                    var loading = _dialogs.Loading(LanguageResources.Saving);
                    try
                    {
                        Logger.LogEvent($"Calling API to create schedule. Site Id: {_siteId}.", nameof(AddSchedule), "AddScheduleViewModel");
                        var schedule = await _apiService.CreateSchedule(AddScheduleRequest);
                        if (schedule != null)
                        {
                            Logger.LogEvent($"Successfully returned from API, schedule created in cloud. Updating cache. Site Id: {_siteId}. New Schedule Id: {schedule.Id}.", nameof(AddSchedule), "AddScheduleViewModel");
                            // The cache is read only after a successful create. Catch supplies an
                            // empty list when the entry is missing, and the new schedule is
                            // appended to it.
                            var existingSchedules = await Akavache.BlobCache.LocalMachine.GetObject<List<DirectSchedule>>("Schedules").Catch(Observable.Return(new List<DirectSchedule>()));
                            existingSchedules.Add(schedule);
                            await Akavache.BlobCache.LocalMachine.InsertObject("Schedules", existingSchedules);
                            Logger.LogEvent($"Local storage updated successfully. Site Id: {_siteId}. Schedule Id: {schedule.Id}.", nameof(AddSchedule), "AddScheduleViewModel");
                            //Opening schedule Details page
                            var param4 = new NavigationParameters { { "selectedSchedule", schedule } };
                            await NavigationService.NavigateAsync("../../ScheduleDetailsPage", param4);
                        }
                        else
                        {
                            Logger.LogEvent($"Schedule could not be created in cloud - API returned NULL", nameof(AddSchedule), "AddScheduleViewModel");
                            throw new ResultOutOfRangeException("Schedule not returned from API");
                        }
                    }
                    finally
                    {
                        loading.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    // RetryCount grows on every failure, including the offline return, because
                    // that return comes before this catch is reached only in the sense of skipping
                    // it; failures counted are those thrown inside the try.
                    AddScheduleRequest.RetryCount++;
                    HandleError(ex, nameof(AddSchedule), "AddScheduleViewModel", _dialogMessages.AddSchedule_ErrorOccurredAddingSchedule);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Copies the current schedule onto the selected target schedules on the server, then
        /// patches both cache entries to match. It acts only in copy mode and only with at least
        /// one target; otherwise it returns silently. It has no CanNavigate gate of its own.
        /// </summary>
        private async Task OverwriteSchedules()
        {
            Logger.LogEvent($"Executing {nameof(OverwriteSchedules)}. Site Id: {_siteId}. Schedule Id: {_currentSchedule?.Id}. Mode: {_selectScheduleMode}.", nameof(OverwriteSchedules), nameof(SelectScheduleViewModel));
            try
            {
                if (_selectScheduleMode == SelectScheduleMode.CopyScheduleToOtherSchedules)
                {
                    var selectedSchedules = Schedules.Where(x => x.IsSelected).Select(x => x.Id).ToList();

                    if (selectedSchedules.Count < 1)
                    {
                        return;
                    }

                    if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    {
                        Xamarin.Forms.DependencyService.Get<IToast>()
                                         .ShowToast(LanguageResources.NoInternetTitle,
                                                    ToastDuration.Short);
                        return;
                    }

                    // One request carries the source schedule, the site and every target id.
                    OverwriteSchedulesRequest request = new OverwriteSchedulesRequest
                    {
                        ScheduleId = _currentScheduleId,
                        SiteId = _siteId,
                        ScheduleIdsToOverwrite = selectedSchedules
                    };

                    var loading = _dialogs.Loading(LanguageResources.Saving);
                    try
                    {
                        Logger.LogEvent($"Calling API to overwrite schedules. Site Id: {_siteId}. Schedule Id: {_currentSchedule?.Id}. Schedules to overwrite: {string.Join(",", selectedSchedules)}", nameof(OverwriteSchedules), nameof(SelectScheduleViewModel));
                        await _apiService.OverwriteSchedules(request);
                        Logger.LogEvent($"Schedules overwritten in cloud. Site Id: {_siteId}. Updating cache.", nameof(OverwriteSchedules), nameof(SelectScheduleViewModel));

                        var remotezoneToSchedulesList = await Akavache.BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{_siteId}").Catch(Observable.Return(new List<DirectZone>()));
                        if (remotezoneToSchedulesList == null)
                        {
                            remotezoneToSchedulesList = new List<DirectZone>();
                        }

                        // Zones using an overwritten schedule are pointed at the current schedule.
                        // Example: targets {B, C}, zones Z1→B and Z2→A: Z1 now holds the current
                        // schedule's id and object, and Z2 is unchanged.
                        var matchingzones = remotezoneToSchedulesList.Where(x => selectedSchedules.Contains(x.DirectZoneSetting.ScheduleId)).ToList();
                        foreach (var zone in matchingzones)
                        {
                            zone.DirectZoneSetting.ScheduleId = _currentScheduleId;
                            zone.DirectZoneSetting.DirectSchedule = _currentSchedule;
                        }

                        //Update Cache
                        await Akavache.BlobCache.LocalMachine.InsertObject($"Zones{_siteId}", remotezoneToSchedulesList);

                        // Update current site schedules
                        var siteSchedules = await Akavache.BlobCache.LocalMachine.GetObject<List<DirectSchedule>>("Schedules").Catch(Observable.Return(new List<DirectSchedule>()));

                        var matchingSiteSchedules = siteSchedules.Where(x => selectedSchedules.Contains(x.Id)).ToList();
                        foreach (var schedule in matchingSiteSchedules)
                        {
                            // Each target gets fresh copies of the current schedule's periods,
                            // with ScheduleId rewritten to the target's own id, so no period
                            // object is shared between schedules.
                            schedule.DirectSchedulePeriods = _currentSchedule?.DirectSchedulePeriods.Select(p => new DirectSchedulePeriod
                            {
                                ScheduleId = schedule.Id,
                                DayOfWeek = p.DayOfWeek,
                                Mode = p.Mode,
                                StartTime = p.StartTime
                            }).ToList();
                        }

                        await Akavache.BlobCache.LocalMachine.InsertObject("Schedules", siteSchedules);
                        Logger.LogEvent($"Local storage updated successfully. Site Id: {_siteId}.", nameof(OverwriteSchedules), nameof(SelectScheduleViewModel));
                        DependencyService.Get<IToast>()
                                         .ShowToast(LanguageResources.ScheduleCopied,
                                                    ToastDuration.Short);
                        // Returns to the page that opened copy mode after both cache entries are
                        // written.
                        await NavigationService.GoBackAsync();
                    }
                    finally
                    {
                        loading.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures from the API or the cache are reported with CouldNotCopySchedule. The
                // loading dialog has already been closed by the inner finally.
                HandleError(ex, nameof(OverwriteSchedules), "SchedulesListViewModel", _dialogMessages.CouldNotCopySchedule);
            }
        }
        #endregion
    }
}
