/*
 * Drives the voice readiness test screen: it asks the API service to run the test, marks each site
 * row that has an error on itself or on any of its zone rows, and exposes the rows and state flags
 * for binding. Users can assign a predefined zone to a zone row through a picker page. The row's
 * ZoneId is held in _selectedZoneId while the picker is open and applied when navigation returns
 * carrying the pickerType parameter. The zone list comes from Akavache local storage, or from the
 * server when storage is empty, and is then cached for 24 hours. The next command moves on when
 * every site passes; otherwise it checks that site names are unique and that the device is online,
 * sends the edits to the API and reloads the results.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Akavache;
using TorreVia.Common.Constants;
using TorreVia.Interfaces;
using TorreVia.Model;
using TorreVia.Resx;
using MobileControls.Common;
using MobileControls.Common.Utils;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace TorreVia.ViewModels
{
#pragma warning disable CA1710, CA1819

    /// <summary>
    /// The inherited CanNavigate flag works as a busy guard: each command handler does nothing
    /// while it is false, and it is reset in a finally block so a failure cannot leave the screen
    /// locked.
    /// </summary>
    public class TestVoiceReadinessViewModel : BaseViewModel
    {
        private readonly IApiService _apiService;
        /// <summary>
        /// Supplies the message texts shown by ShowSimpleDialogMessage when no predefined zones are
        /// left, when site names clash or when saving fails.
        /// </summary>
        private readonly DialogMessages _dialogMessages;

        /// <summary>
        /// True only when the latest test returned a result list with no IsError rows; it chooses
        /// both the next button text and what the next command does.
        /// </summary>
        private bool _allSitesReady;
        private bool _errorRunningTest;
        private bool _hasNoSites;
        private bool _hasResults;
        private string _nextButtonText;
        private ObservableCollection<VoiceTestResult> _voiceTestResults;

        private ICommand _backCommand;
        private ICommand _openPickerCommand;
        private ICommand _nextCommand;
        private ICommand _runTestAgainCommand;

        /// <summary>
        /// ZoneId of the row whose picker is open; Guid.Empty means no picker selection is pending.
        /// It is set in ExecuteOpenPickerCommand and cleared in OnNavigatedTo once the returned
        /// zone has been applied.
        /// </summary>
        private Guid _selectedZoneId = Guid.Empty;


        public TestVoiceReadinessViewModel(INavigationService navigationService, IApiService apiService, DialogMessages dialogMessages)
            : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;
            // Handlers are wired once here; the async void handlers catch their own exceptions,
            // because an exception escaping an async void method cannot be awaited by the caller.
            BackCommand = new Command(ExecuteBackCommand);
            OpenPickerCommand = new Command(ExecuteOpenPickerCommand);
            NextCommand = new Command(ExecuteNextCommand);
            RunTestAgainCommand = new Command(ExecuteRunTestAgainCommand);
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

        public ICommand OpenPickerCommand
        {
            get => _openPickerCommand;
            set
            {
                if (Equals(_openPickerCommand, value)) return;
                _openPickerCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand NextCommand
        {
            get => _nextCommand;
            set
            {
                if (Equals(_nextCommand, value)) return;
                _nextCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand RunTestAgainCommand
        {
            get => _runTestAgainCommand;
            set
            {
                if (Equals(_runTestAgainCommand, value)) return;
                _runTestAgainCommand = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<VoiceTestResult> VoiceTestResults
        {
            get => _voiceTestResults;
            set
            {
                // The whole collection is replaced rather than edited in place, so this setter is
                // what raises the change notification that refreshes the bound list.
                if (Equals(VoiceTestResults, value)) return;
                SetProperty(ref _voiceTestResults, value);
            }
        }


        public bool HasNoSites
        {
            get => _hasNoSites;
            set
            {
                if (_hasNoSites == value) return;
                SetProperty(ref _hasNoSites, value);
            }
        }

        public bool HasResults
        {
            get => _hasResults;
            set
            {
                if (_hasResults == value) return;
                SetProperty(ref _hasResults, value);
            }
        }

        public bool ErrorRunningTest
        {
            get => _errorRunningTest;
            set
            {
                if (_errorRunningTest == value) return;
                SetProperty(ref _errorRunningTest, value);
            }
        }

        public bool AllSitesReady
        {
            get => _allSitesReady;
            set
            {
                if (_allSitesReady == value) return;
                SetProperty(ref _allSitesReady, value);
            }
        }

        public string NextButtonText
        {
            get => _nextButtonText;
            set
            {
                if (string.Equals(_nextButtonText, value, StringComparison.Ordinal)) return;
                SetProperty(ref _nextButtonText, value);
            }
        }

        /// <summary>
        /// Handles two kinds of arrival: a first entry asking for the test to run ("runTest"), and
        /// a return from the picker page carrying "pickerType" and "selectedPickerItem". When both
        /// keys are present, the test runs first and the picker result is applied afterwards.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                if (parameters.ContainsKey("runTest"))
                {
                    await RunVoiceReadinessTest();
                }
                

                if (parameters.ContainsKey("pickerType"))
                {
                    var pickerType = parameters.GetValue<PickerType>("pickerType");
                    var itemSelected = parameters.GetValue<ListItem>("selectedPickerItem");
                    switch (pickerType)
                    {
                        case PickerType.ZoneName:
                            // Finds the row remembered when the picker was opened; its new zone is
                            // kept only on that row until the next command sends it to the API.
                            var item = VoiceTestResults.FirstOrDefault(x => x.ZoneId == _selectedZoneId);
                            // ListItem ids are strings built from the integer zone ids in
                            // GetPredefinedZones, so converting back here restores the original
                            // value, e.g. "7" becomes 7.
                            item.NewPredefinedZone = new PredefinedZone {Id = Convert.ToInt32(itemSelected.Id), Name = itemSelected.DisplayName};
                            // Clearing the id means a later return that carries no pickerType
                            // cannot reuse an old selection.
                            _selectedZoneId = Guid.Empty;
                            break;
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.LogException(exception, nameof(OnNavigatedTo), nameof(TestVoiceReadinessViewModel));
            }

        }


        // Intentionally no Async in the method name to prevent a recursive find in project/solution from finding this call recursively.
        public async Task<List<PredefinedZone>> GetPredefinedZonesFromServer()
        {
            Logger.LogEvent($"Calling API to get PredefinedZones from server. Selected Zone Id: {_selectedZoneId}.", nameof(GetPredefinedZonesFromServer), "DialogSFPickerViewModel");
            // Fails fast when the device has no internet access; the exception propagates to
            // GetPredefinedZones, which logs it and returns an empty list.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                throw new NoInternetException("No internet");
            }
            var predefinedZones = await _apiService.GetPredefinedZones();
            Logger.LogEvent($"Successfully returned from API. Number of predefined zones: {predefinedZones?.Count}", nameof(GetPredefinedZonesFromServer), "DialogSFPickerViewModel");
            // Zones are sorted by their Order field so the picker lists them in the server-defined
            // sequence rather than arrival order.
            return predefinedZones.OrderBy(x => x.Order).ToList();
        }

        /// <summary>
        /// Resets the three state flags before calling the API, so that only one of HasResults,
        /// HasNoSites or ErrorRunningTest ends up true for this run. Any exception, including one
        /// from the API call, sets ErrorRunningTest instead of propagating.
        /// </summary>
        private async Task RunVoiceReadinessTest()
        {
            Logger.LogEvent("Executing RunVoiceReadinessTest.", nameof(RunVoiceReadinessTest), nameof(TestVoiceReadinessViewModel));
            try
            {
                HasResults = false;
                HasNoSites = false;
                ErrorRunningTest = false;
                // The disposable returned by Loading is disposed when the block exits, whether
                // normally or through an exception caught below.
                using (_dialogs.Loading(LanguageResources.RunningTest))
                {
                    Logger.LogEvent("Calling API to run voice readiness test.", nameof(RunVoiceReadinessTest), nameof(TestVoiceReadinessViewModel));
                    var response = await _apiService.RunVoiceReadinessTest();
                    
                    // Zero sites is a successful but empty answer and sets HasNoSites; a positive
                    // count fills the result list.
                    if (response.NumberOfSites > 0)
                    {
                        Logger.LogEvent($"Successfully returned from API. Number of Sites: {response?.NumberOfSites}.", nameof(RunVoiceReadinessTest), nameof(TestVoiceReadinessViewModel));
                        // If the result list is null, Count yields a null int?, and null == 0 is
                        // false, so AllSitesReady becomes false rather than true.
                        AllSitesReady = response.VoiceTestResults?.Count(x => x.IsError) == 0;
                        NextButtonText = AllSitesReady ? LanguageResources.LinkYourAccounts : LanguageResources.UpdateAndRetest;
                        HasResults = true;
                        UpdateListItems(response.VoiceTestResults);
                        // The delay sits inside the using block, so the loading scope stays open
                        // for one more second after the list is filled.
                        await Task.Delay(1000); // extra time to display the page so the user does not think the application is empty or crashed.
                    }
                    else
                    {
                        Logger.LogEvent("Successfully returned from API but user has no sites.", nameof(RunVoiceReadinessTest), nameof(TestVoiceReadinessViewModel));
                        HasNoSites = true;
                    }
                }
            }
            catch (Exception e)
            {
                ErrorRunningTest = true;
                Logger.LogException(e, nameof(RunVoiceReadinessTest), nameof(TestVoiceReadinessViewModel));
            }
        }

        /// <summary>
        /// Builds picker items from the cached zone list, using the server only when the cache
        /// yields nothing. Any failure, including no internet, is logged and gives an empty
        /// collection, so callers never receive an exception from here.
        /// </summary>
        private async Task<ObservableCollection<ListItem>> GetPredefinedZones()
        {
            Logger.LogEvent("Executing GetPredefinedZones.", nameof(GetPredefinedZones), nameof(TestVoiceReadinessViewModel));

            //Support offline mode and gracefully handle if the API is down or unavailable.
            //Get list of PZs from local storage.  If insufficient data, call API to service.
            //If service is empty, display error.  Otherwise, refresh local storage.
            try
            {
                // Akavache throws when the key is missing or has expired; Catch turns that into an
                // empty list so control falls through to the server call.
                var predefinedZones = await BlobCache.LocalMachine.GetObject<List<PredefinedZone>>("PredefinedZones")
                    .Catch(Observable.Return(new List<PredefinedZone>()));

                if (predefinedZones == null || predefinedZones.Count < 1)
                {
                    predefinedZones = await GetPredefinedZonesFromServer();

                    // Stores the server list for 24 hours; after that the cache lookup fails again
                    // and the next call refreshes it from the server.
                    await BlobCache.LocalMachine.InsertObject("PredefinedZones", predefinedZones, TimeSpan.FromHours(24));
                    Logger.LogEvent($"Local storage updated successfully with {predefinedZones?.Count} predefined zones", nameof(GetPredefinedZones), nameof(TestVoiceReadinessViewModel));
                }
                
                // Zone ids are turned into strings for ListItem; OnNavigatedTo converts the chosen
                // id back to an integer.
                var predefinedZonesForPicker = predefinedZones.Select(item => new ListItem {Id = item.Id.ToString(), DisplayName = item.Name}).ToList();
                return new ObservableCollection<ListItem>(predefinedZonesForPicker);
            }
            catch (Exception e)
            {
                Logger.LogException(e, nameof(GetPredefinedZones), "DialogSFPickerViewModel");
                return new ObservableCollection<ListItem>();
            }
        }

        /// <summary>
        /// Marks site rows for display and replaces VoiceTestResults with a new collection. A null
        /// or empty input gives an empty collection, so the bound list is always set after a run
        /// that reaches this point.
        /// </summary>
        private void UpdateListItems(List<VoiceTestResult> voiceTestResults)
        {
            Logger.LogEvent("Executing UpdateListItems.", nameof(UpdateListItems), nameof(TestVoiceReadinessViewModel));

            try
            {
                // Update collection to determine if there is at least one error on site row
                if (voiceTestResults != null && voiceTestResults.Count > 0)
                {
                    // This query is lazy and is evaluated again by FirstOrDefault below; it still
                    // yields the same rows because only SiteHasAtLeast1Error changes in the loop,
                    // not TestRowType.
                    var siteRows = voiceTestResults.Where(x => x.TestRowType == EVoiceTestRowType.Site);

                    foreach (var site in siteRows)
                    {
                        // Example: a site row for site S1 with IsError false, plus a zone row with
                        // SiteId S1 and IsError true, gives SiteHasAtLeast1Error true for the
                        // site. If neither the site nor any of its zone rows has an error, the
                        // flag is false.
                        site.SiteHasAtLeast1Error = site.IsError || voiceTestResults.Any(x => x.SiteId == site.SiteId
                                                                                              && x.TestRowType == EVoiceTestRowType.Zone
                                                                                              && x.IsError);
                    }

                    var firstSiteRow = siteRows.FirstOrDefault();
                    if (firstSiteRow != null)
                    {
                        // Only the first site row in list order is flagged, leaving later site
                        // rows with their existing IsFirst value.
                        firstSiteRow.IsFirst = true;
                    }

                    VoiceTestResults = new ObservableCollection<VoiceTestResult>(voiceTestResults);
                }
                else
                {
                    VoiceTestResults = new ObservableCollection<VoiceTestResult>();
                }

                Logger.LogEvent($"Display updated.  Voice test result returned with {voiceTestResults?.Count(x => x.IsError)} error(s)", nameof(UpdateListItems), nameof(TestVoiceReadinessViewModel));

                Console.WriteLine(voiceTestResults);
            }
            catch (Exception e)
            {
                Logger.LogException(e, nameof(UpdateListItems), nameof(TestVoiceReadinessViewModel));
            }
        }

        /// <summary>
        /// Uses the same CanNavigate guard as the other commands, so repeated taps while a
        /// navigation is in progress are ignored.
        /// </summary>
        private async void ExecuteBackCommand(object obj)
        {
            Logger.LogEvent("User has pressed the back button.", nameof(ExecuteBackCommand), nameof(TestVoiceReadinessViewModel));

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Logger.LogEvent("Navigating back from TestVoiceReadinessViewModel.", nameof(ExecuteBackCommand), nameof(TestVoiceReadinessViewModel));

                    await NavigationService.GoBackAsync();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteBackCommand), nameof(TestVoiceReadinessViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteOpenPickerCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The command parameter must be the tapped row; any other object makes the
                    // command do nothing except release the guard.
                    if (obj is VoiceTestResult commandParam)
                    {
                        _selectedZoneId = commandParam.ZoneId;
                        Logger.LogEvent($"User has pressed the open zone name picker button. Selected Zone Id: {_selectedZoneId}.", nameof(ExecuteOpenPickerCommand), nameof(TestVoiceReadinessViewModel));

                        // Prevents zone names (predefined zone names) from being used more than once
                        var listOfZones = VoiceTestResults.Where(x => x.SiteId == commandParam.SiteId).ToList() ?? new List<VoiceTestResult>();
                        // PZ names already saved
                        var predefinedZoneIdsToExclude = listOfZones.Where(x => x.NewPredefinedZone != null).Select(x => x.NewPredefinedZone.Id).ToList();
                        // PZ names from end-user reconfig (listOfZones)
                        predefinedZoneIdsToExclude.AddRange(listOfZones.Where(x => x.IsSite == false && x.PredefinedZone != null).Select(x => x.PredefinedZone.Id).ToList());


                        var predefinedZones = await GetPredefinedZones();

                        // The picker is refused once the excluded ids reach the number of
                        // available zones. Example: 4 zones with 4 ids already taken gives 4 >= 4,
                        // so the dialog is shown; with 3 taken the picker opens. An empty
                        // exclusion list always opens the picker, even when no zones were loaded.
                        if (predefinedZoneIdsToExclude.Count > 0 && predefinedZoneIdsToExclude.Count >= predefinedZones.Count)
                        {
                            await ShowSimpleDialogMessage(_dialogMessages.AddZone_NoMorePredefindedZones);
                            return;
                        }
                        // "predefinedZoneIdsToExlude" is a key the picker page reads, so its
                        // spelling must stay as written here. The current selection is passed so
                        // the picker can show it.
                        var param = new NavigationParameters
                        {
                            { "pickerType", PickerType.ZoneName},
                            {"selectedPredefinedZoneId", commandParam.NewPredefinedZone?.Id},
                            {"predefinedZoneIdsToExlude", predefinedZoneIdsToExclude}

                        };
                        await NavigationService.NavigateAsync("DialogSFPicker", param);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteOpenPickerCommand), nameof(TestVoiceReadinessViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Delegates directly; the CanNavigate guard is applied inside ValidateAndSaveChanges.
        /// </summary>
        private async void ExecuteNextCommand(object obj)
        {
            Logger.LogEvent("Executing ExecuteNextCommand.", nameof(ExecuteNextCommand), nameof(TestVoiceReadinessViewModel));

            await ValidateAndSaveChanges();
        }

        /// <summary>
        /// Has two outcomes: when all sites are ready it opens the account-link page; otherwise it
        /// validates site names and saves edits. Failures show the saving-error dialog, and
        /// CanNavigate is always restored.
        /// </summary>
        private async Task ValidateAndSaveChanges()
        {
            Logger.LogEvent($"Executing {nameof(ValidateAndSaveChanges)}. All Sites Ready: {AllSitesReady}.", nameof(ValidateAndSaveChanges), nameof(TestVoiceReadinessViewModel));

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // If all sites are ready navigate to the link account page
                    if (AllSitesReady)
                    {
                        Logger.LogEvent("All Sites Ready - opening link account page", nameof(ValidateAndSaveChanges), nameof(TestVoiceReadinessViewModel));

                        await NavigationService.NavigateAsync("VoiceLinkAccount");
                    }
                    else
                    {
                        // validate that each site name of existing sites were not modified
                        //       - this includes checks against the site rows that exists in the database and item rows with new site names
                        //       - CLIF-3049 - site names need to be unique per user
                        var allSiteNamesAfterSaving = VoiceTestResults.Where(x => x.IsSite && !string.IsNullOrEmpty(x.NewSiteName)).Select(x => x.NewSiteName).ToList();
                        // add existing site names that were not changed
                        allSiteNamesAfterSaving.AddRange(VoiceTestResults.Where(x => x.IsSite && string.IsNullOrEmpty(x.NewSiteName)).Select(x => x.SiteName).ToList());

                        //unique check
                        //      returns false if site names already saved exist
                        if (allSiteNamesAfterSaving.Distinct().Count() == allSiteNamesAfterSaving.Count)
                        {
                            //postive check
                            //      prior to saving and running test again check for internet access
                            //      otherwise, save and run voice test again
                            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                            {
                                // When offline nothing is saved and only a short toast is shown;
                                // the user's edits stay on the rows so they can retry.
                                DependencyService.Get<MobileControls.Common.DependancyService.IToast>().ShowToast(LanguageResources.NoInternetTitle, ToastDuration.Short, "#D7324F", ToastLocation.Bottom);
                            }
                            else
                            {
                                await SaveAndRerunTest();
                            }
                        }
                        else
                        {
                            // There were site names that were not unique - display a message
                            Logger.LogEvent("Voice test error - site names are not unique", nameof(ValidateAndSaveChanges), nameof(TestVoiceReadinessViewModel));
                            await ShowSimpleDialogMessage(_dialogMessages.TestVoice_SiteNamesNotUnique);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from saving is logged and followed by the saving-error dialog,
                    // so the user does not see a silent failure.
                    Logger.LogException(ex, nameof(ExecuteNextCommand), nameof(TestVoiceReadinessViewModel));
                    await ShowSimpleDialogMessage(_dialogMessages.TestVoice_ErrorSavingChanges);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Collects the rows the user changed (new site name or new zone), sends them in one call
        /// that also reruns the test, and refreshes the screen with the returned results. The flag
        /// and list updates match the ones in RunVoiceReadinessTest.
        /// </summary>
        private async Task SaveAndRerunTest()
        {
            Logger.LogEvent("Executing SaveAndRerunTest.", nameof(SaveAndRerunTest), nameof(TestVoiceReadinessViewModel));

            using (_dialogs.Loading(LanguageResources.SavingAndRunningTest))
            {
                // A row is sent only if it has a non-empty NewSiteName or a NewPredefinedZone;
                // each change carries its row type so the server can tell whether it updates a
                // site or a zone.
                var updates = VoiceTestResults.Where(x => !string.IsNullOrEmpty(x.NewSiteName) || x.NewPredefinedZone != null)
                    .Select(x => new VoiceTestChange
                    {
                        SiteId = x.SiteId,
                        NewSiteName = x.NewSiteName,
                        ZoneId = x.ZoneId,
                        NewPredefinedZone = x.NewPredefinedZone,
                        TestRowType = x.TestRowType
                    }).ToList();

                //  VoiceTestChange contains relevant information.  
                //  - Site/Zone Ids always have something to update and helps identify if the new field is a site or zone
                //  - NewSiteName contains a value if the end-user has corrected the site name
                //            - Check (row == SiteRow && !string.IsNullOrEmpty(NewSiteName)), if true then update Site_Name
                //  - NewPredefinedZone contains the PredefinedZone.fields that represent the updated zone
                //            - Check (row == ZoneRow && NewPredefinedZone != null), if true then update Device_Zone.Predefined_Id

                if (updates != null)
                {
                    Logger.LogEvent("Calling API to apply changes and rerun voice test.", nameof(SaveAndRerunTest), nameof(TestVoiceReadinessViewModel));

                    var voiceTestResults = await _apiService.ApplyChangesAndRerunVoiceTest(updates);

                    Logger.LogEvent($"Returned from API successfully.  Voice test result returned with {voiceTestResults?.Count(x => x.IsError)} error(s).", nameof(SaveAndRerunTest), nameof(TestVoiceReadinessViewModel));
                    // As in RunVoiceReadinessTest, a null result list makes this comparison false,
                    // so the screen stays in the update-and-retest state.
                    AllSitesReady = voiceTestResults?.Count(x => x.IsError) == 0;
                    NextButtonText = AllSitesReady ? LanguageResources.LinkYourAccounts : LanguageResources.UpdateAndRetest;
                    HasResults = true;
                    UpdateListItems(voiceTestResults);
                    await Task.Delay(1000); // extra time to display the page so the user does not think the application is empty or crashed.
                }
                else
                {
                    Logger.LogEvent("User has not made any changes.", nameof(SaveAndRerunTest), nameof(TestVoiceReadinessViewModel));
                }
            }
        }

        /// <summary>
        /// RunVoiceReadinessTest catches its own exceptions and sets ErrorRunningTest, so this
        /// catch only sees failures that escape that method.
        /// </summary>
        private async void ExecuteRunTestAgainCommand(object obj)
        {
            Logger.LogEvent("User has pressed the run test again button.", nameof(ExecuteRunTestAgainCommand), nameof(TestVoiceReadinessViewModel));

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await RunVoiceReadinessTest();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(RunTestAgainCommand), nameof(TestVoiceReadinessViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
