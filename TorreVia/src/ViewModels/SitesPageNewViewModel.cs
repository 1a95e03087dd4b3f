/*
 * Runs a screen that shows one selected site and its zones. It shows zones from the local Akavache
 * cache right away, then refreshes them from the API and writes the results back to the cache.
 * OnNavigatedTo reads navigation parameters to decide whether sites are also reloaded from the
 * server, and it handles results returned by the override and invitation dialogs. Override
 * commands change the cached zones and the display first, then send the API call in a background
 * task. Loads and overrides share one CancellationTokenSource, which is replaced each time, so
 * older background work stops at its next token check. Navigation commands share the CanNavigate
 * flag to block repeated taps.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Akavache;
using TorreVia.Common.Constants;
using TorreVia.Configuration;
using TorreVia.Interfaces;
using TorreVia.Model;
using TorreVia.Resx;
using Microsoft.AppCenter.Crashes;
using MobileControls.Common;
using MobileControls.Common.DependancyService;
using MobileControls.Common.Utils;
using Prism.Common;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    public class SitesPageNewViewModel : BaseViewModel
    {
        /// <summary>
        /// The only source of server data here: sites, zones, predefined zones, and site and zone
        /// overrides.
        /// </summary>
        readonly IApiService _apiService;
        /// <summary>
        /// Message set used only to report the result codes of a site invitation.
        /// </summary>
        readonly DialogMessages _dialogMessages;
        /// <summary>
        /// Backing fields for the bindable state below; each setter returns early on an unchanged
        /// value, so no change notification is raised for it.
        /// </summary>
        bool _allZonesInSameMode;
        bool _hasMoreThanOneSite;
        bool _hasNoSites;
        bool _loadingError;
        bool _hasNoZones;
        DirectSite _selectedSite;
        DirectZone _selectedZone;
        ObservableCollection<DirectZone> _zones;
        /// <summary>
        /// The token of the current tokenSource. CancelRunningTaskAndCreateNewToken replaces the
        /// two together. Background lambdas read this field when they run, not when they are
        /// queued.
        /// </summary>
        private CancellationToken token;

        /// <summary>
        /// Cancelled and recreated before every load and every override, and cancelled once more in
        /// Destroy.
        /// </summary>
        CancellationTokenSource tokenSource;

        ICommand _openSiteSettingsCommand;

        ICommand _tryLoadAgainCommand;
        /// <summary>
        /// Every command property follows the same pattern: compare with Equals, store, then raise
        /// OnPropertyChanged by name, so setting the same instance again notifies nobody.
        /// </summary>
        public ICommand OpenSiteSettingsCommand
        {
            get => _openSiteSettingsCommand;
            set
            {
                if (Equals(_openSiteSettingsCommand, value)) return;
                _openSiteSettingsCommand = value;
                OnPropertyChanged(nameof(OpenSiteSettingsCommand));
            }
        }

        public ICommand TryLoadAgainCommand
        {
            get => _tryLoadAgainCommand;
            set
            {
                if (Equals(_tryLoadAgainCommand, value)) return;
                _tryLoadAgainCommand = value;
                OnPropertyChanged(nameof(TryLoadAgainCommand));
            }
        }

        ICommand _openAddSiteCommand;
        public ICommand OpenAddSiteCommand
        {
            get => _openAddSiteCommand;
            set
            {
                if (Equals(_openAddSiteCommand, value)) return;
                _openAddSiteCommand = value;
                OnPropertyChanged(nameof(OpenAddSiteCommand));
            }
        }

        ICommand _refreshDataCommand;
        public ICommand RefreshDataCommand
        {
            get => _refreshDataCommand;
            set
            {
                if (Equals(_refreshDataCommand, value)) return;
                _refreshDataCommand = value;
                OnPropertyChanged(nameof(RefreshDataCommand));
            }
        }

        /// <summary>
        /// Callback supplied by the view. It is invoked on the main thread together with
        /// IsRefreshing = true when a load starts with nothing, or no cached zones, to show.
        /// </summary>
        Action _startRefreshingAction;
        public Action StartRefreshingAction
        {
            get => _startRefreshingAction;
            set
            {
                if (Equals(_startRefreshingAction, value)) return;
                _startRefreshingAction = value;
                OnPropertyChanged(nameof(StartRefreshingAction));
            }
        }

        /// <summary>
        /// Counterpart callback. It runs when cached zones are shown and again in the finally block
        /// of every load, so it can be called more than once per load.
        /// </summary>
        Action _stopRefreshingAction;
        public Action StopRefreshingAction
        {
            get => _stopRefreshingAction;
            set
            {
                if (Equals(_stopRefreshingAction, value)) return;
                _stopRefreshingAction = value;
                OnPropertyChanged(nameof(StopRefreshingAction));
            }
        }

        /// <summary>
        /// Reassigned during each load to the instance with the same Id from the cached site list,
        /// or to null when that Id is no longer in the list.
        /// </summary>
        public DirectSite SelectedSite
        {
            get { return _selectedSite; }
            set
            {
                if (Equals(_selectedSite, value)) return;
                SetProperty(ref _selectedSite, value);
            }
        }

        public bool HasNoSites
        {
            get { return _hasNoSites; }
            set
            {
                if (_hasNoSites == value)
                    return;

                SetProperty(ref _hasNoSites, value);
            }
        }

        public bool LoadingError
        {
            get { return _loadingError; }
            set
            {
                if (_loadingError == value)
                    return;

                SetProperty(ref _loadingError, value);
            }
        }

        /// <summary>
        /// Replaced wholesale with a new sorted collection by UpdateDisplay, or emptied by
        /// OnNavigatedTo. It is never changed in place.
        /// </summary>
        public ObservableCollection<DirectZone> Zones
        {
            get { return _zones; }
            set
            {
                if (Equals(Zones, value))
                    return;

                SetProperty(ref _zones, value);
            }
        }

        /// <summary>
        /// Screen-reader phrases exposed for the view's bindings.
        /// </summary>
        public string AtText => ScreenReaderLanguageResources.At;
        public string SetToText => ScreenReaderLanguageResources.SetTo;

        /// <summary>
        /// Holds -1 when the zones share no single current mode. UpdateDisplay sets it to the
        /// shared CurrentMode when every zone's setting matches.
        /// </summary>
        int _allZonesMode = -1;

        bool _atLeastOneZoneHasAppliances = false;

        /// <summary>
        /// Stays false until UpdateDisplay finishes once. While false, a load shows the refreshing
        /// indicator, and a failed load may raise LoadingError.
        /// </summary>
        bool _showSiteOverview = false;

        /// <summary>
        /// Set when a zone is tapped. ApplyZoneOverride uses it only in log text and targets the
        /// zone by its zoneId argument.
        /// </summary>
        public DirectZone SelectedZone
        {
            get { return _selectedZone; }
            set
            {
                if (Equals(_selectedZone, value))
                    return;

                SetProperty(ref _selectedZone, value);
            }
        }

        ICommand _zoneSelectedCommand;
        public ICommand ZoneSelectedCommand
        {
            get => _zoneSelectedCommand;
            set
            {
                if (Equals(_zoneSelectedCommand, value)) return;
                _zoneSelectedCommand = value;
                OnPropertyChanged(nameof(ZoneSelectedCommand));
            }
        }

        ICommand _switchSiteCommand;
        public ICommand SwitchSiteCommand
        {
            get => _switchSiteCommand;
            set
            {
                if (Equals(_switchSiteCommand, value)) return;
                _switchSiteCommand = value;
                OnPropertyChanged(nameof(SwitchSiteCommand));
            }
        }

        ICommand _addProductZoneCommand;
        public ICommand AddProductZoneCommand
        {
            get => _addProductZoneCommand;
            set
            {
                if (Equals(_addProductZoneCommand, value)) return;
                _addProductZoneCommand = value;
                OnPropertyChanged(nameof(AddProductZoneCommand));
            }
        }

        ICommand _openOverridePopupCommand;
        public ICommand OpenOverridePopupCommand
        {
            get => _openOverridePopupCommand;
            set
            {
                if (Equals(_openOverridePopupCommand, value)) return;
                _openOverridePopupCommand = value;
                OnPropertyChanged(nameof(OpenOverridePopupCommand));
            }
        }

        ICommand _openNowOverridePopupCommand;
        public ICommand OpenNowOverridePopupCommand
        {
            get => _openNowOverridePopupCommand;
            set
            {
                if (Equals(_openNowOverridePopupCommand, value)) return;
                _openNowOverridePopupCommand = value;
                OnPropertyChanged(nameof(OpenNowOverridePopupCommand));
            }
        }

        public bool HasNoZones
        {
            get { return _hasNoZones; }
            set
            {
                if (_hasNoZones == value)
                    return;

                SetProperty(ref _hasNoZones, value);
            }
        }

        /// <summary>
        /// True only when at least one zone has appliances and every zone's CurrentMode equals the
        /// first zone's.
        /// </summary>
        public bool AllZonesInSameMode
        {
            get { return _allZonesInSameMode; }
            set
            {
                if (_allZonesInSameMode == value)
                    return;

                SetProperty(ref _allZonesInSameMode, value);
            }
        }

        public bool HasMoreThanOneSite
        {
            get { return _hasMoreThanOneSite; }
            set
            {
                if (_hasMoreThanOneSite == value)
                    return;

                SetProperty(ref _hasMoreThanOneSite, value);
            }
        }

        /// <summary>
        /// Bound as an int so the -1 marker can sit beside real mode values cast from CurrentMode.
        /// </summary>
        public int AllZonesMode
        {
            get { return _allZonesMode; }
            set
            {
                if (_allZonesMode == value)
                    return;

                SetProperty(ref _allZonesMode, value);
            }
        }

        /// <summary>
        /// True if any zone in the last displayed list has at least one appliance. When it is
        /// false, the same-mode summary is cleared.
        /// </summary>
        public bool AtLeastOneZoneHasAppliances
        {
            get { return _atLeastOneZoneHasAppliances; }
            set
            {
                if (_atLeastOneZoneHasAppliances == value)
                    return;

                SetProperty(ref _atLeastOneZoneHasAppliances, value);
            }
        }

        public bool ShowSiteOverview
        {
            get { return _showSiteOverview; }
            set
            {
                if (_showSiteOverview == value)
                    return;

                SetProperty(ref _showSiteOverview, value);
            }
        }

        /// <summary>
        /// Wires every command to its handler. AddProductZoneCommand is a Command&lt;bool&gt;, so
        /// its parameter must be a bool saying whether to offer the site-level options. The first
        /// token source is created here, so the first cancel always has a source to act on.
        /// Environment overlay visibility defaults to true when no preference is stored.
        /// </summary>
        public SitesPageNewViewModel(INavigationService navigationService, IApiService apiService, IConfiguration configuration, DialogMessages dialogMessages) :
            base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;
            OpenSiteSettingsCommand = new Command((obj) => ExecuteOpenSiteSettingsCommand(obj));
            // This lambda awaits the Task-returning handler, unlike the other handlers, which are
            // async void.
            OpenAddSiteCommand = new Command(async () => await ExecuteOpenAddSite(null));
            ZoneSelectedCommand = new Command((obj) => ExecuteZoneSelectedCommand(obj));
            AddProductZoneCommand = new Command<bool>((obj) => ExecuteAddProductZoneCommand(obj));
            OpenOverridePopupCommand = new Command(obj => ExecuteOpenOverridePopupCommand(obj));
            OpenNowOverridePopupCommand = new Command((obj) => ExecuteOpenNowOverridePopupCommand(obj));
            SwitchSiteCommand = new Command((obj) => ExecuteSwitchSiteCommand(obj));
            RefreshDataCommand = new Command((obj) => ExecuteRefreshDataCommand(obj));
            TryLoadAgainCommand = new Command((obj) => ExecuteTryLoadAgainCommand(obj));

            tokenSource = new CancellationTokenSource();
            token = tokenSource.Token;
            Environment = configuration.EnvironmentOverlay;
            EnvironmentVisible = Preferences.Get("ShowEnvironmentOverlay", true);
        }

        #region -- Overrides --

        /// <summary>
        /// Takes a selectedSite passed at creation and adds navigationMode = New when none is
        /// present. If OnNavigatedTo receives the same parameters object, it will treat this
        /// navigation as one that loads sites from the server.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            try
            {
                if (parameters.ContainsKey("selectedSite"))
                {
                    SelectedSite = parameters.GetValue<DirectSite>("selectedSite");
                }

                if (!parameters.ContainsKey("navigationMode"))
                {
                    parameters.Add("navigationMode", NavigationMode.New);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Async void, so every step sits inside one try and failures are only logged. The branches
        /// choose which site to show, whether to clear the old zones, and whether to load at all.
        /// Dialog results are then applied after the load has started.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                // Sites are fetched from the server only on a new navigation or when refreshSites
                // is present. For example, returning with only selectedSite set and mode Back
                // reuses the cached site list, but zones are still fetched from the server.
                var loadSitesFromServer = (parameters.ContainsKey("navigationMode") && parameters.GetValue<NavigationMode>("navigationMode") == NavigationMode.New) || parameters.ContainsKey("refreshSites");

                if (parameters.ContainsKey("selectedSite"))
                {
                    SelectedSite = parameters.GetValue<DirectSite>("selectedSite");
                    // After choosing or deleting a site, the old zones are cleared, and the
                    // overview is hidden so the load shows the refreshing indicator instead of the
                    // previous site's data.
                    if (parameters.ContainsKey("fromSelectSite") || parameters.ContainsKey("fromDeleteSite"))
                    {
                        Zones = new ObservableCollection<DirectZone>();
                        HasNoSites = false;
                        ShowSiteOverview = false;
                    }

                    await LoadData(loadSitesFromServer);
                }
                else if (parameters.ContainsKey("siteId"))
                {
                    var siteId = parameters.GetValue<Guid>("siteId");

                    // A failed cache read becomes an empty list. An unknown siteId then leaves
                    // SelectedSite null, and the load falls back to the first cached site or to a
                    // server fetch.
                    var getDirectSites = Akavache.BlobCache.LocalMachine
                        .GetObject<List<DirectSite>>("Sites")
                        .Catch(Observable.Return(new List<DirectSite>()))
                        .GetAwaiter();
                    var directSites = await getDirectSites;
                    SelectedSite = directSites.FirstOrDefault(x => x.Id == siteId);

                    // When returning after adding a zone, the current zones stay visible until
                    // fresh data replaces them.
                    if (!parameters.ContainsKey("zoneAdded"))
                    {
                        Zones = new ObservableCollection<DirectZone>();
                        HasNoSites = false;
                        ShowSiteOverview = false;
                    }
                    await LoadData(loadSitesFromServer);
                }
                else if (!parameters.ContainsKey("fromContext"))
                {
                    await LoadData(loadSitesFromServer);
                }

                // The override dialog returns its choice here. A site override targets all zones;
                // any other popup mode targets result.ZoneId.
                if (parameters.ContainsKey("overridePopupResult"))
                {
                    var result = parameters.GetValue<OverridePopupResult>("overridePopupResult");
                    if (result.OverridePopupMode == OverridePopupMode.SiteOverride)
                    {
                        await ApplySiteOverride(result.Mode, result.OverrideDateTo);
                    }
                    else
                    {
                        await ApplyZoneOverride(result.ZoneId, result.Mode, result.OverrideDateTo);
                    }
                }

                if (parameters.ContainsKey("siteInvitationResult"))
                {
                    var result = parameters.GetValue<int>("siteInvitationResult");

                    // Codes follow the case comments. Any value not listed shows nothing.
                    switch (result)
                    {
                        //Success
                        case 1:
                            DependencyService.Get<IToast>().ShowToast(LanguageResources.InvitationSentSuccessfully);
                            break;
                        //Error
                        case 0:
                            await ShowSimpleDialogMessage(_dialogMessages.AddUser_ErrorOccurred);
                            break;
                        //User already has access
                        case 4:
                            await ShowSimpleDialogMessage(_dialogMessages.AddUser_YouAlreadyHaveAccess);
                            break;
                        //Invite already pending
                        case 2:
                            await ShowSimpleDialogMessage(_dialogMessages.AddUser_InviteAlreadyPending);
                            break;
                        //Invited user already has access
                        case 3:
                            await ShowSimpleDialogMessage(_dialogMessages.AddUser_UserAlreadyHasAccess);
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
        /// Stops queued or running background loads before teardown. A failure to cancel is logged,
        /// so base.Destroy still runs.
        /// </summary>
        public override void Destroy()
        {
            try
            {
                tokenSource?.Cancel();
            }
            catch (Exception ex)
            {
                Logger.LogEvent("Could not cancel token source. " + ex.Message);
            }
            base.Destroy();
        }

        /// <summary>
        /// Reloads sites and zones from the server when the app resumes. waitForCompletion is
        /// false, so this returns once the background load has started.
        /// </summary>
        public override async void OnResume()
        {
            Logger.LogEvent("Executing OnResume.");
            base.OnResume();
            try
            {
                await LoadData(true, false);
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }           
        }

        #endregion

        #region -- API Support methods --

        /// <summary>
        /// Throws NoInternetException when offline; every caller catches it. Needs a non-null
        /// SelectedSite because of SelectedSite.Id. This method does not touch the cache:
        /// GetSitesZonesAndAppliances writes the returned list under Zones plus the site Id.
        /// </summary>
        public async Task<List<DirectZone>> GetZonesAndAppliancesFromServer()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                throw  new NoInternetException("No internet");
            }
            
            Logger.LogEvent($"Calling API to get zones for site. Site Id: {SelectedSite?.Id}.");
            var zones = await _apiService.GetZonesForSite(SelectedSite.Id);
            Logger.LogEvent(
                $"Local storage updated successfully. Site Id: {SelectedSite?.Id}. Number of zones returned: {zones?.Count}.");

            return zones;
        }

        /// <summary>
        /// Stores the API result under the "Sites" key with no expiry. Every exception, including
        /// NoInternetException, is logged and swallowed, so callers carry on with whatever the
        /// cache already holds.
        /// </summary>
        public async Task GetSitesFromServerAndStoreInCache()
        {
            try
            {
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    throw new NoInternetException("No internet");
                }

                Logger.LogEvent("Calling API to get sites.");
                //Get sites
                var allSitesResult = await _apiService.GetSites();
                var insertSites = Akavache.BlobCache.LocalMachine.InsertObject("Sites", allSitesResult).GetAwaiter();
                await insertSites;
                Logger.LogEvent($"Local storage updated successfully. Number of sites returned: {allSitesResult?.Count}.");
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        #endregion

        #region -- Command callbacks --

        /// <summary>
        /// Pull-to-refresh. waitForCompletion is true, so IsRefreshing stays true until the whole
        /// load finishes. A cancellation caused by a newer load is not reported as an error.
        /// </summary>
        async void ExecuteRefreshDataCommand(object obj)
        {
            Logger.LogEvent("Executing ExecuteRefreshDataCommand.");
            try
            {
                IsRefreshing = true;
                await LoadData(true, true);
            }
            catch (Exception ex)
            {
                if (!(ex is OperationCanceledException))
                    HandleError(ex);
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// BeginInvokeOnMainThread returns at once, so CanNavigate is restored right after the
        /// navigation is scheduled, not after it completes. Exceptions thrown inside the scheduled
        /// lambda are not caught by this try.
        /// </summary>
        void ExecuteTryLoadAgainCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                Logger.LogEvent("Executing ExecuteTryLoadAgainCommand.");
                try
                {
                    Device.BeginInvokeOnMainThread(async () => await GoBackToRootOrOverview());
                }
                catch (Exception ex)
                {
                    if (!(ex is OperationCanceledException))
                        HandleError(ex);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Does nothing without a selected site. The settings page receives the result of
        /// SelectedSite.Clone() under the key "SelectedSite", not the bound instance.
        /// </summary>
        async void ExecuteOpenSiteSettingsCommand(object obj)
        {
            if (!CanNavigate)
                return;

            CanNavigate = false;
            try
            {
                Logger.LogEvent($"User has pressed open Site settings button. Site Id: {SelectedSite?.Id}.");
                if (SelectedSite != null)
                {
                    var param = new NavigationParameters
                        {{"SelectedSite", SelectedSite.Clone()}};
                    await NavigationService.NavigateAsync("SiteSettingsPage", param);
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

        /// <summary>
        /// Opens the add-site page. The info cards appear once per user because the preference key
        /// ends with CurrentUserId and is set to false after the first use. For example, the first
        /// visit by a user gets cardsList and showInfoCards, and later visits get neither.
        /// </summary>
        async Task ExecuteOpenAddSite(object obj)
        {
            Logger.LogEvent("User has pressed add Site button.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new NavigationParameters();
                    if (Preferences.Get($"ShowSiteInfoCards{(Xamarin.Forms.Application.Current as App).CurrentUserId}", true))
                    {
                        param.Add("cardsList", InfoCardLists.AddSiteInfoCards);
                        param.Add("showInfoCards", true);
                        Preferences.Set($"ShowSiteInfoCards{(Xamarin.Forms.Application.Current as App).CurrentUserId}", false);
                    }
                    await NavigationService.NavigateAsync("AddEditSite", param);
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
        /// Opens the site picker in overview mode with the current site's Id. A null SelectedSite
        /// throws here, and the exception is logged.
        /// </summary>
        async void ExecuteSwitchSiteCommand(object obj)
        {
            Logger.LogEvent(
                $"User has selected the switch site button. Current Site Id: {SelectedSite?.Id}.");
            
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new NavigationParameters();
                    param.Add("selectSiteMode", SelectSiteMode.SiteOverview);
                    param.Add("currentSiteId", SelectedSite.Id);
                    await NavigationService.NavigateAsync("SelectSite", param);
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
        /// obj is a button code as a string. "1" applies a timer override to the whole site at
        /// once, without a dialog. "2" to "5" open DialogOverride with the matching mode, and the
        /// user's final choice comes back through overridePopupResult in OnNavigatedTo. Any other
        /// code throws ResultOutOfRangeException, which is logged, and nothing happens.
        /// </summary>
        async void ExecuteOpenOverridePopupCommand(object obj)
        {
            if (!CanNavigate)
                return;

            CanNavigate = false;
            try
            {
                var offButton = obj.ToString();

                if (offButton == "1")
                {
                    Logger.LogEvent(
                        $"User has selected the timer button. Site Id: {SelectedSite?.Id}.");
                    await ApplySiteOverride(ApplianceMode.Timer, null);
                    // The return still passes through finally, so CanNavigate is restored.
                    return;
                }

                OverrideMode mode;
                switch (offButton)
                {
                    case "2":
                        Logger.LogEvent(
                            $"User has selected the eco button. Site Id: {SelectedSite?.Id}.");
                        mode = OverrideMode.Eco;
                        break;
                    case "3":
                        Logger.LogEvent(
                            $"User has selected the comfort button. Site Id: {SelectedSite?.Id}.");
                        mode = OverrideMode.Comfort;
                        break;
                    case "4":
                        Logger.LogEvent(
                            $"User has selected the away button. Site Id: {SelectedSite?.Id}.");
                        mode = OverrideMode.Away;
                        break;
                    case "5":
                        Logger.LogEvent(
                            $"User has selected the shutdown button. Site Id: {SelectedSite?.Id}.");
                        mode = OverrideMode.Shutdown;
                        break;
                    default:
                        throw new ResultOutOfRangeException($"Invalid button selected: {offButton}.");
                }
                var param = new NavigationParameters();
                param.Add("overrideMode", mode);
                param.Add("overridePopupMode", OverridePopupMode.SiteOverride);
                await NavigationService.NavigateAsync("DialogOverride", param);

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

        /// <summary>
        /// obj must be a boxed Guid naming the zone. Any other value fails the cast, which is
        /// logged. The dialog lets the user pick the mode, and its result returns through
        /// OnNavigatedTo.
        /// </summary>
        async void ExecuteOpenNowOverridePopupCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var zoneId = (Guid)obj;
                    Logger.LogEvent(
                        $"User has pressed the Now Override popup button for a zone. Site Id: {SelectedSite?.Id}. Zone Id: {zoneId}.");
                    var param = new NavigationParameters();
                    param.Add("zoneId", zoneId);
                    param.Add("allowModeSelection", true);
                    param.Add("overridePopupMode", OverridePopupMode.ZoneOverrride);
                    await NavigationService.NavigateAsync("DialogOverride", param);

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
        /// Builds a context dialog with two to four choices: set up a product and create a zone
        /// always; invite members only when showAllOptions is true and the user's role on the site
        /// is "Primary"; create a site whenever showAllOptions is true. Each item checks
        /// CanNavigate again because the outer finally restores it as soon as the dialog has
        /// opened.
        /// </summary>
        async void ExecuteAddProductZoneCommand(bool showAllOptions)
        {
            Logger.LogEvent($"User has pressed the add product/zone button. Site Id: {SelectedSite?.Id}.");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var config = new ContextDialogConfig
                    {
                        Title = LanguageResources.WhatToAdd,
                    };
                    var items = new ObservableCollection<ContextDialogItem>
                    {
                        new ContextDialogItem
                        {
                            Icon = "add_24px",
                            Text = LanguageResources.SetUpProduct,
                            ItemAction = async () =>
                            {
                                if (CanNavigate)
                                {
                                    CanNavigate = false;
                                    try
                                    {
                                        Logger.LogEvent(
                                            $"User has selected the add product option.  Site Id: {SelectedSite?.Id}");
                                       
                                        // The QR scan page gets the site Id. Appliance info cards
                                        // are attached once per user, in the same way as the site
                                        // cards.
                                        var paramAddApp = new NavigationParameters();
                                        paramAddApp.Add("siteId", SelectedSite.Id);
                                        if (Preferences.Get($"ShowApplianceInfoCards{(Xamarin.Forms.Application.Current as App).CurrentUserId}", true))
                                        {
                                            paramAddApp.Add("cardsList", InfoCardLists.AddZoneApplianceInfoCards);
                                            paramAddApp.Add("showInfoCards", true);
                                            Preferences.Set($"ShowApplianceInfoCards{(Xamarin.Forms.Application.Current as App).CurrentUserId}", false);
                                        }
                                        await NavigationService.NavigateAsync("ScanQRCodePage", paramAddApp);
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
                        },
                        new ContextDialogItem
                        {
                            Icon = "room_24px",
                            Text = LanguageResources.CreateNewZone,
                            ItemAction = async () =>
                            {
                                if (CanNavigate)
                                {
                                    CanNavigate = false;
                                    try
                                    {
                                        Logger.LogEvent(
                                            $"User has selected the add zone option.  Site Id: {SelectedSite?.Id}");

                                        // The black-mask loading overlay covers the
                                        // predefined-zone fetch and the navigation, and it is
                                        // disposed when the using block ends.
                                        using (_dialogs.Loading(LanguageResources.Loading, null, null, true, MaskType.Black))
                                        {
                                            //Get the predefined zones from the cache
                                            await GetPredefinedZones();

                                            var paramAddZone = new NavigationParameters();
                                            paramAddZone.Add("siteId", SelectedSite.Id);
                                            if (Preferences.Get($"ShowZoneInfoCards{(Xamarin.Forms.Application.Current as App).CurrentUserId}", true))
                                            {
                                                paramAddZone.Add("cardsList", InfoCardLists.AddZoneInfoCards);
                                                paramAddZone.Add("showInfoCards", true);
                                                Preferences.Set($"ShowZoneInfoCards{(Xamarin.Forms.Application.Current as App).CurrentUserId}", false);
                                            }
                                            await NavigationService.NavigateAsync("AddZone", paramAddZone);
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
                        }
                    };

                    if (showAllOptions && SelectedSite?.RoleName == "Primary")
                    {
                        items.Add(new ContextDialogItem
                        {
                            Icon = "person_add_24px",
                            Text = LanguageResources.InviteSiteMembers,
                            ItemAction = async () =>
                            {
                                if (CanNavigate)
                                {
                                    CanNavigate = false;
                                    try
                                    {
                                        Logger.LogEvent($"User has selected the invite member option.  Site Id: {SelectedSite?.Id}");
                                        var paramInvite = new NavigationParameters();
                                        paramInvite.Add("siteInvitation",
                                            new DirectSiteInvitation {SiteId = SelectedSite.Id});
                                        await NavigationService.NavigateAsync("DialogEmailAddressInput", paramInvite);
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
                        });
                    }

                    if (showAllOptions)
                    {
                        items.Add(new ContextDialogItem
                        {
                            Icon = "site_24px",
                            Text = LanguageResources.CreateNewSite,
                            ItemAction = async () =>
                            {
                                // CanNavigate is not cleared here because ExecuteOpenAddSite does
                                // its own check-and-set.
                                if (CanNavigate)
                                {
                                    try
                                    {
                                        Logger.LogEvent($"User has selected the add site option.  Site Id: {SelectedSite?.Id}");
                                        await ExecuteOpenAddSite(null);
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.LogException(ex);
                                    }
                                }
                            }
                        });
                    }

                    // The item list goes to the dialog page inside the config, so the item actions
                    // run later, when chosen there.
                    config.DialogItems = items;
                    var param = new NavigationParameters();
                    param.Add("config", config);
                    await NavigationService.NavigateAsync("ContextDialog", param);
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

        #endregion

        #region -- Public helper methods --

        /// <summary>
        /// Throws NoInternetException when offline. The list is returned sorted by Order ascending.
        /// </summary>
        async Task<List<PredefinedZone>> GetPredefinedZonesFromServer()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                throw new NoInternetException("No internet");
            }

            Logger.LogEvent($"Calling API to get PredefinedZones from server.");
            var predefinedZones = await _apiService.GetPredefinedZones();
            Logger.LogEvent($"Successfully returned from API. Number of predefined zones: {predefinedZones.Count}");

            return predefinedZones.OrderBy(x => x.Order).ToList();
        }

        /// <summary>
        /// Makes sure the "PredefinedZones" cache key holds data. An empty or missing list, for
        /// example after the 24-hour expiry, triggers a server fetch and a rewrite with a new
        /// 24-hour lifetime. Any failure is only logged.
        /// </summary>
        async Task GetPredefinedZones()
        {
            Logger.LogEvent($"Executing {nameof(GetPredefinedZones)}. Site Id: {SelectedSite?.Id}.");
            try
            { 
                //Try and get predefined zones from cache
                var getPredefinedZonesFromCache = Akavache.BlobCache.LocalMachine
                    .GetObject<List<PredefinedZone>>("PredefinedZones")
                    .Catch(Observable.Return(new List<PredefinedZone>()))
                    .GetAwaiter();
                var predefinedZones = await getPredefinedZonesFromCache;

                if (predefinedZones == null || predefinedZones.Count < 1)
                {
                    //The global zones don't exist or have expired so quing the api
                    predefinedZones = await GetPredefinedZonesFromServer();

                    //Update cache
                    var updatePredefinedZonesInCache =
                        Akavache.BlobCache.LocalMachine.InsertObject("PredefinedZones", predefinedZones,
                            new TimeSpan(24, 0,
                                0)); //Cache for 24 hours
                    await updatePredefinedZonesInCache;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// A null parameter does nothing. A value that is not a DirectZone sets SelectedZone to
        /// null and still navigates. The 500 ms delay keeps the loading overlay up briefly before
        /// the zone page opens.
        /// </summary>
        async void ExecuteZoneSelectedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                
                try
                {
                    if (obj != null)
                    {
                        using (_dialogs.Loading(LanguageResources.Loading, null, null, true, MaskType.None))
                        {
                            await Task.Delay(500);
                            SelectedZone = obj as DirectZone;
                            // Records the zone Id on the logger so that later log entries can
                            // carry it.
                            Logger.CurrentSelectedZoneId = SelectedZone?.Id.ToString();
                            Logger.LogEvent(
                                $"User has selected a zone. Site Id: {SelectedSite?.Id}. Zone Id: {SelectedZone?.Id}.");
                            var param = new NavigationParameters();
                            param.Add("selectedZone", SelectedZone);
                            await NavigationService.NavigateAsync("ZoneOverviewPage", param);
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

        #endregion

        #region -- API Calls --

        /// <summary>
        /// Applies one mode to every zone of the site. It cancels other background work, updates
        /// and rewrites the cached zones, redraws, then sends the API call in a background task
        /// whose result is drawn again. When offline, only a toast appears, and neither the cache
        /// nor the display changes.
        /// </summary>
        async Task ApplySiteOverride(ApplianceMode mode, DateTime? overrideEndDate)
        {
            Logger.LogEvent($"Executing {nameof(ApplySiteOverride)}. Site Id: {SelectedSite?.Id}. Mode: {mode}. {(overrideEndDate.HasValue ? $"Until: {overrideEndDate}." : string.Empty)}");
            try
            {
                // An in-flight load or earlier override will stop at its next token check instead
                // of writing data fetched before this change.
                CancelRunningTaskAndCreateNewToken();

                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    DependencyService.Get<IToast>()
                        .ShowToast(LanguageResources.NoInternetTitle, ToastDuration.Short, "#D7324F", ToastLocation.Bottom);
                    return;
                }

                List<DirectZone> cachedZones;

                //Attempt to get from cache
                var getDirectDirectZonesForSiteFromCache = Akavache.BlobCache.LocalMachine
                    .GetObject<List<DirectZone>>($"Zones{SelectedSite.Id}")
                    .Catch(Observable.Return(new List<DirectZone>()))
                    .GetAwaiter();
                // Read errors become an empty list, so the null check matters only if null itself
                // was stored under this key.
                cachedZones = await getDirectDirectZonesForSiteFromCache;

                if (cachedZones != null)
                {
                    foreach (var zone in cachedZones)
                    {
                        if (zone.DirectZoneSetting != null)
                        {
                            // Zones without a DirectZoneSetting are left as they are. The cached
                            // end time is converted to UTC for the site's time zone, while the
                            // request below sends the value unchanged.
                            zone.DirectZoneSetting.CurrentMode = (short) mode;
                            if (overrideEndDate.HasValue)
                                zone.DirectZoneSetting.OverrideDateTo =
                                    ((Xamarin.Forms.Application.Current as App).GetUtcDateTimeForSiteTimeZone(overrideEndDate
                                        .Value));
                        }
                    }
                    //Update cache
                    var updateZonesCache = Akavache.BlobCache.LocalMachine
                        .InsertObject($"Zones{SelectedSite.Id}", cachedZones).GetAwaiter();
                    await updateZonesCache;
                }

                //Update display
                UpdateDisplay(cachedZones);

                // Fire-and-forget. StartNew with an async lambda yields a task that ends at the
                // lambda's first await, so the discard drops it. Passing token means the task
                // never starts if it is cancelled first.
                _ = Task.Factory.StartNew(async () =>
                {
                    try
                    {
                        // Taken when the lambda runs, so it is whichever token is current at that
                        // moment.
                        var cancellationToken = token;
                        Logger.LogEvent($"Calling API to apply site override. Site Id: {SelectedSite?.Id}. Mode: {mode}. {(overrideEndDate.HasValue ? $"Until: {overrideEndDate}." : string.Empty)}.");
                        var apiCall = _apiService.ApplySiteOverride(new SiteOverrideRequest
                        {
                            SiteId = SelectedSite.Id,
                            Mode = (short) mode,
                            OverrideDateTo = overrideEndDate
                        });

                        var result = await apiCall;
                        Logger.LogEvent($"Successfully returned from API. Site Id: {SelectedSite?.Id}. Mode: {mode}. {(overrideEndDate.HasValue ? $"Until: {overrideEndDate}." : string.Empty)}.");

                        // If a newer load or override has cancelled this token while the API call
                        // was running, the cache refresh and redraw are skipped.
                        cancellationToken.ThrowIfCancellationRequested();
                        var zonesAndAppliancesFromUpdatedCache = await UpdateConnectionStateOfAppliancesInCacheFromCommandResponse(result);

                        //Update display
                        Device.BeginInvokeOnMainThread(() => UpdateDisplay(zonesAndAppliancesFromUpdatedCache));
                    }
                    catch (Exception ex)
                    {
                        if (!(ex is OperationCanceledException))
                            Logger.LogException(ex);
                    }
                }, token);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Same flow as ApplySiteOverride, but only the zone matching zoneId gets the new mode. The
        /// token is not passed to StartNew here, so the task always starts, and only the check
        /// after the API call can stop it.
        /// </summary>
        async Task ApplyZoneOverride(Guid zoneId, ApplianceMode mode, DateTime? overrideEndDate)
        {
            Logger.LogEvent($"Executing {nameof(ApplyZoneOverride)}. Site Id: {SelectedSite?.Id}. Zone Id: {SelectedZone?.Id}. Mode: {mode}. {(overrideEndDate.HasValue ? $"Until: {overrideEndDate}." : string.Empty)}.");
            try
            {
                CancelRunningTaskAndCreateNewToken();

                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    DependencyService.Get<IToast>()
                        .ShowToast(LanguageResources.NoInternetTitle, ToastDuration.Short, "#D7324F", ToastLocation.Bottom);
                    return;
                }

                //Attempt to get from cache
                var getDirectZonesFromCache = Akavache.BlobCache.LocalMachine
                    .GetObject<List<DirectZone>>($"Zones{SelectedSite.Id}")
                    .Catch(Observable.Return(new List<DirectZone>()))
                    .GetAwaiter();
                var cachedZones = await getDirectZonesFromCache;
                if (cachedZones != null)
                {
                    var zone = cachedZones.FirstOrDefault(x => x.Id == zoneId);
                    // An unknown zoneId or a zone without settings leaves the cache unchanged, but
                    // the list is still rewritten and redrawn.
                    if (zone?.DirectZoneSetting != null)
                    {
                        zone.DirectZoneSetting.CurrentMode = (short) mode;
                        if (overrideEndDate.HasValue)
                            zone.DirectZoneSetting.OverrideDateTo =
                                ((Xamarin.Forms.Application.Current as App).GetUtcDateTimeForSiteTimeZone(overrideEndDate
                                    .Value));
                    }

                    //Update cache
                    var updateZonesCache = Akavache.BlobCache.LocalMachine
                        .InsertObject($"Zones{SelectedSite.Id}", cachedZones).GetAwaiter();
                    await updateZonesCache;
                }

                //Update display
                UpdateDisplay(cachedZones);

                _ = Task.Factory.StartNew(async () =>
                {
                    try
                    {
                        var cancellationToken = token;
                        Logger.LogEvent($"Calling API to apply zone override. Site Id: {SelectedSite?.Id}. Zone Id: {SelectedZone?.Id}. Mode: {mode}. {(overrideEndDate.HasValue ? $"Until: {overrideEndDate}." : string.Empty)}.");
                        var apiCall = _apiService.ApplyZoneOverride(new ZoneOverrideRequest
                        {
                            SiteId = SelectedSite.Id,
                            ZoneId = zoneId,
                            Mode = (short) mode,
                            OverrideDateTo = overrideEndDate
                        });

                        var result = await apiCall;

                        Logger.LogEvent($"API returned successfully. Updating cache. Site Id: {SelectedSite?.Id}.Zone Id: {SelectedZone?.Id}. Mode: {mode}. {(overrideEndDate.HasValue ? $"Until: {overrideEndDate}." : string.Empty)}.");

                        // Skips the cache refresh and redraw when newer work has cancelled this
                        // token.
                        cancellationToken.ThrowIfCancellationRequested();
                        var updatedZonesAndAppliances =
                            await UpdateConnectionStateOfAppliancesInCacheFromCommandResponse(result, true, zoneId);

                        //Update display
                        UpdateDisplay(updatedZonesAndAppliances);
                    }
                    catch (Exception ex)
                    {
                        if (!(ex is OperationCanceledException))
                            Logger.LogException(ex);
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        #endregion

        #region -- Private helpers --

        /// <summary>
        /// Entry point for every load. It clears the error state, cancels earlier work, then either
        /// awaits the full load (pull-to-refresh) or starts it in the background and returns.
        /// </summary>
        async Task LoadData(bool loadSitesFromServer, bool waitForCompletion = false)
        {
            LoadingError = false;
            CancelRunningTaskAndCreateNewToken();

            if (waitForCompletion)
            {
                await GetSitesZonesAndAppliances(loadSitesFromServer, waitForCompletion);
            }
            else
            {
                // The lambda calls the async method without awaiting it, so the started task ends
                // at the method's first await. The method handles its own exceptions and its final
                // refresh-indicator reset.
                Task.Factory.StartNew(() =>
                {
                    GetSitesZonesAndAppliances(loadSitesFromServer);
                }, token);
            }            
        }

        /// <summary>
        /// Steps, in order: pick a valid site from the cache, or fetch sites if none; remember it
        /// as the user's last site; show cached zones at once; optionally refresh sites; fetch
        /// zones and cache them after a token check; update the site's zone count in the cached
        /// list; redraw. If no site exists even after a server fetch, the empty-sites state is
        /// shown.
        /// </summary>
        private async Task GetSitesZonesAndAppliances(bool loadSitesFromServer, bool waitForCompletion = false)
        {
            try
            {
                // Captured once at the start. A newer LoadData cancels this token and replaces the
                // field, so this run stops at its check after the zone fetch.
                var cancellationToken = token;

                // The indicator is shown only when nothing is on screen yet, so a background
                // reload of a visible site does not flash it.
                if (SelectedSite == null || !ShowSiteOverview)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        IsRefreshing = true;
                        StartRefreshingAction?.Invoke();
                    });
                }

                var getSites = BlobCache.LocalMachine.GetObject<List<DirectSite>>("Sites")
                    .Catch(Observable.Return(new List<DirectSite>())).GetAwaiter();

                var allSites = await getSites;
                // With no selection, the first cached site is used. With a selection, it is
                // swapped for the cached instance with the same Id, which becomes null if that
                // site has left the list.
                if (SelectedSite == null && allSites.Any())
                {
                    SelectedSite = allSites.First();
                }
                else if (SelectedSite != null)
                {
                    SelectedSite = allSites.FirstOrDefault(x => x.Id == SelectedSite.Id);
                }
                //No site has been selected or the selected site valid anymore
                if (SelectedSite == null)
                {
                    //Populate sites command
                    await GetSitesFromServerAndStoreInCache();

                    //try again
                    var getSitesAgain = BlobCache.LocalMachine.GetObject<List<DirectSite>>("Sites")
                        .Catch(Observable.Return(new List<DirectSite>())).GetAwaiter();

                    allSites = await getSitesAgain;
                    if (allSites.Any())
                    {
                        SelectedSite = allSites.First();
                    }
                }
                //We have a site
                if (SelectedSite != null)
                {
                    HasNoSites = false;
                    HasMoreThanOneSite = allSites.Count > 1;

                    //Set the timezone to the one for the selected site
                    (Xamarin.Forms.Application.Current as App).TimeZoneForSelectedSite = SelectedSite.TimeZoneName;
                    Logger.CurrentSelectedSiteId = SelectedSite.Id.ToString();

                    //Store the siteId as the one the user was in the last time they left the app
                    var updateSettingsCache = BlobCache.UserAccount
                        .InsertObject($"LastSiteOpened{(Xamarin.Forms.Application.Current as App).CurrentUserId}",
                            SelectedSite.Id)
                        .GetAwaiter();
                    await updateSettingsCache;

                    var getZonesFromCache = BlobCache.LocalMachine
                        .GetObject<List<DirectZone>>($"Zones{SelectedSite.Id}")
                        .Catch(Observable.Return(new List<DirectZone>())).GetAwaiter();

                    //Update display with cached data
                    List<DirectZone> zonesAndAppliances = await getZonesFromCache;
                    if (zonesAndAppliances != null && zonesAndAppliances.Count > 0)
                    {
                        UpdateDisplay(zonesAndAppliances);

                        // During pull-to-refresh, the indicator is left on until the finally
                        // block, after the server data has arrived.
                        if (!waitForCompletion)
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                IsRefreshing = false;
                                StopRefreshingAction?.Invoke();
                            });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            IsRefreshing = true;
                            StartRefreshingAction?.Invoke();
                        });
                    }

                    if (loadSitesFromServer)
                    {
                        //Get sites and update cache
                        await GetSitesFromServerAndStoreInCache();
                    }

                    //Get zones from server and insert into cache
                    var updatedZonesAndAppliances = await GetZonesAndAppliancesFromServer();
                    zonesAndAppliances = updatedZonesAndAppliances;

                    // A load superseded during the fetch stops here, before it can overwrite the
                    // cache or the display.
                    cancellationToken.ThrowIfCancellationRequested();
                    var updateZonesCache = BlobCache.LocalMachine.InsertObject($"Zones{SelectedSite.Id}", zonesAndAppliances).GetAwaiter();
                    await updateZonesCache;

                    //Get sites
                    //If this has been called then we need to update the site list too, as it may have changed
                    var getSitesAfterZones = BlobCache.LocalMachine.GetObject<List<DirectSite>>("Sites")
                        .Catch(Observable.Return(new List<DirectSite>())).GetAwaiter();
                    allSites = await getSitesAfterZones;
                    HasMoreThanOneSite = allSites.Count > 1;
                    var existingSite = allSites.FirstOrDefault(x => x.Id == SelectedSite.Id);

                    //Its possible that a site no-longer exists so we need to check it is still valid
                    if (existingSite != null)
                    {
                        // The cached entry and SelectedSite can be separate instances, so the
                        // count is set on both, for example to 3 when the server returned three
                        // zones.
                        existingSite.NumberOfZones = zonesAndAppliances.Count;
                        
                        //update cache
                        var updateSitesCache = BlobCache.LocalMachine.InsertObject("Sites", allSites).GetAwaiter();
                        await updateSitesCache;
                        //Make sure timezone is correctly set
                        (Xamarin.Forms.Application.Current as App).TimeZoneForSelectedSite = existingSite.TimeZoneName;
                    }

                    SelectedSite.NumberOfZones = zonesAndAppliances.Count;
                    UpdateDisplay(zonesAndAppliances);
                }
                else
                {
                    // No site exists at all. The remembered last site is removed so that no later
                    // read finds a stale Id, and the empty-sites state is shown.
                    Logger.CurrentSelectedSiteId = string.Empty;
                    var removeLastSettingsCache = BlobCache.UserAccount
                        .InvalidateObject<Guid>($"LastSiteOpened{(Xamarin.Forms.Application.Current as App).CurrentUserId}")
                        .GetAwaiter();
                    await removeLastSettingsCache;
                    HasNoSites = true;
                    ShowSiteOverview = false;
                }
            }
            catch(Exception ex)
            {
                // Cancellation from a newer load is silent. Other failures raise LoadingError only
                // when neither the empty-sites state nor the overview is showing at that moment.
                if (!(ex is OperationCanceledException))
                {
                    HandleError(ex, nameof(LoadData));
                    if (!HasNoSites && !ShowSiteOverview)
                    {
                        LoadingError = true;
                    }
                }
            }
            finally
            {
                // Runs on every exit path, including cancellation, so the refresh indicator is
                // always cleared.
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsRefreshing = false;
                    StopRefreshingAction?.Invoke();
                });
            }
        }

        /// <summary>
        /// Posts all work to the main thread, so it can be called from background tasks. It derives
        /// the empty-zones flag, the sorted zone list and the shared-mode summary, and it sets
        /// ShowSiteOverview true even when something fails.
        /// </summary>
        void UpdateDisplay(List<DirectZone> zonesAndAppliances)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    HasNoZones = zonesAndAppliances == null || zonesAndAppliances.Count < 1;

                    if (zonesAndAppliances != null)
                    {
                        // Sorted by PredefinedZone.Order with nulls first, then by predefined
                        // name, or by ZoneName when there is no predefined zone. For example,
                        // custom zone "Den" and predefined zones with Order 2 and 1 come out as
                        // Den, then 1, then 2.
                        Zones = new ObservableCollection<DirectZone>(zonesAndAppliances
                            .OrderBy(x => x.PredefinedZone?.Order).ThenBy(x => x.PredefinedZone != null ? x.PredefinedZone?.Name : x.ZoneName).ToList());

                        try
                        {
                            // A zone whose DirectAppliances is null makes this throw. The inner
                            // catch then clears the mode summary but keeps the new zone list.
                            AtLeastOneZoneHasAppliances = zonesAndAppliances.SelectMany(x => x.DirectAppliances).Any();

                            if (AtLeastOneZoneHasAppliances)
                            {
                                var settings = zonesAndAppliances.Select(x => x.DirectZoneSetting).ToList();
                                var firstSetting = settings.First();
                                // Compares every zone, including zones without appliances. For
                                // example, modes 2, 2, 2 give AllZonesMode 2, while 2, 3 give -1.
                                // A null DirectZoneSetting throws and lands in the inner catch.
                                AllZonesInSameMode = settings.All(s => s.CurrentMode == firstSetting.CurrentMode);

                                if (AllZonesInSameMode)
                                {
                                    AllZonesMode = firstSetting.CurrentMode;
                                }
                                else
                                {
                                    AllZonesMode = -1;
                                }
                            }
                            else
                            {
                                AllZonesInSameMode = false;
                                AllZonesMode = -1;
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.LogException(ex);
                            AllZonesInSameMode = false;
                            AllZonesMode = -1;
                        }
                    }
                    else
                    {
                        Zones = new ObservableCollection<DirectZone>();
                        AllZonesInSameMode = false;
                        AllZonesMode = -1;
                    }

                    Logger.LogEvent(
                        $"Successfully updated display. Site Id: {SelectedSite?.Id}. Number of zones: {Zones.Count}.");
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    // Set even after a failure, so later loads treat the overview as visible and
                    // skip the indicator and LoadingError.
                    ShowSiteOverview = true;
                }              
            });
        }

        /// <summary>
        /// Cancels the current source, then installs a new source and token. Anything that has
        /// already captured the old token stops at its next check, and lambdas that read the field
        /// later get the new one. A failed cancel is logged, and the replacement still happens.
        /// </summary>
        void CancelRunningTaskAndCreateNewToken()
        {
            try
            {
                //Cancel pending or current run
                try
                {
                    tokenSource?.Cancel();
                }
                catch (Exception ex)
                {
                    Logger.LogEvent("Could not cancel token source. " + ex.Message);
                }

                tokenSource = new CancellationTokenSource();
                token = tokenSource.Token;
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }

        }

        #endregion

    }
}
