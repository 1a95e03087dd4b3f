/*
 * Drives a page where a site's time zone is picked, then saved onto an existing site or used to
 * register a new one. Navigation parameters supply edit mode and the site. OnNavigatedTo loads the
 * zone list from the local cache or the API, then preselects the site's zone, the device's zone,
 * or a GMT fallback. Tapping a zone copies it into the working site. OK either updates the site
 * or, for a new site, gathers GPS coordinates and creates it, writing the result to the cached
 * "Sites" list. Each command checks and sets the shared CanNavigate flag, so commands do not run
 * over each other.
 */
using Acr.UserDialogs;
using Akavache;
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
using Prism.AppModel;
using Prism.Navigation;
using Prism.Navigation.Xaml;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TimeZoneConverter;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    /// <summary>
    /// Holds one working copy of the site in _site that every step edits in place. API requests and
    /// cache writes are built from that copy at the end, so the picked zone reaches them only
    /// through its fields.
    /// </summary>
    public class TimeZonePickerViewModel : BaseViewModel
    {
        #region -- Private --
        /// <summary>
        /// Error texts handed to HandleError when creating or updating the site fails.
        /// </summary>
        private readonly DialogMessages _dialogMessages;
        /// <summary>
        /// Source of the zone list and of the create-site and update-site calls.
        /// </summary>
        private readonly IApiService _apiService;
        private ObservableCollection<Timezone> _listItems;
        private Timezone _selectedListItem;
        /// <summary>
        /// Starts as an empty site so the zone lookup can write into it even when no "site"
        /// parameter arrives. Initialize replaces it with the passed site.
        /// </summary>
        private DirectSite _site = new DirectSite();
        /// <summary>
        /// Snapshot taken when the site arrives. Close compares its TimeZoneId with the selected
        /// zone to decide whether to ask about unsaved changes.
        /// </summary>
        private DirectSite _originalSite = new DirectSite();
        /// <summary>
        /// True only when the caller passes isEditMode as true. It switches OK from creating a site
        /// to updating it and turns on the unsaved-changes check in Close.
        /// </summary>
        private bool _isEditMode = false;
        /// <summary>
        /// Counts failed create attempts for the lifetime of this view model and is sent with each
        /// create request, so the first try sends 0 and the one after a failure sends 1.
        /// </summary>
        private int _retryCount = 0;
        private ICommand closeCommand;
        private ICommand okCommand;
        private ICommand timeZoneSelectedCommand;
        /// <summary>
        /// One-shot callback: it is invoked with the picked zone and then cleared, so later picks
        /// do not call it again.
        /// </summary>
        private Action<Timezone> onSelected;
        #endregion

        #region -- Public --

        public TimeZonePickerViewModel(INavigationService navigationService,
                                       DialogMessages dialogMessages,
                                       IApiService apiService) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;
            // OK runs through an async lambda so the command parameter, such as "Skip", reaches
            // ExecuteOkCommand and its task is awaited inside the handler.
            this.OKCommand = new Command(async (obj) => { await ExecuteOkCommand(obj); });
            this.CloseCommand = new Command(ExecuteCloseCommand);
            this.TimeZoneSelectedCommand = new Command(ExecuteTimezoneSelectedCommand);
        }

        /// <summary>
        /// Close command
        /// </summary>
        public ICommand CloseCommand { get => closeCommand; set { if (closeCommand == value) return; closeCommand = value; OnPropertyChanged(); } }

        /// <summary>
        /// OK command
        /// </summary>
        public ICommand OKCommand { get => okCommand; set { if (okCommand == value) return; okCommand = value; OnPropertyChanged(); } }

        /// <summary>
        /// TimeZoneSelectedCommand
        /// </summary>
        public ICommand TimeZoneSelectedCommand { get => timeZoneSelectedCommand; set { if (timeZoneSelectedCommand == value) return; timeZoneSelectedCommand = value; OnPropertyChanged(); } }

        /// <summary>
        /// Get/set ListItems collection
        /// </summary>
        public ObservableCollection<Timezone> ListItems { get => _listItems; set { if (ListItems == value) return; SetProperty(ref _listItems, value); } }

        /// <summary>
        /// Get/set Selected list item
        /// </summary>
        public Timezone SelectedListItem { get => _selectedListItem; set { if (_selectedListItem == value) return; SetProperty(ref _selectedListItem, value); } }

        /// <summary>
        /// The setter calls SetProperty only for a different value, so repeated assignments raise
        /// no change notification.
        /// </summary>
        public bool IsEditMode
        {
            get { return _isEditMode; }
            set
            {
                if (_isEditMode != value)
                {
                    SetProperty(ref _isEditMode, value);
                }
            }
        }

        public Action<Timezone> OnSelected { get => onSelected; set { if (onSelected == value) return; onSelected = value; OnPropertyChanged(); } }

        #endregion
        #region -- Overrides --

        /// <summary>
        /// Reads isEditMode and the site before the page shows, keeping a clone for change
        /// detection. A missing key leaves the defaults, and any failure is logged rather than
        /// thrown.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            try
            {
                base.Initialize(parameters);

                if (parameters.ContainsKey("isEditMode"))
                {
                    if (parameters.GetValue<bool>("isEditMode"))
                    {
                        IsEditMode = true;
                    }
                }

                if (parameters.ContainsKey("site"))
                {
                    _site = parameters.GetValue<DirectSite>("site");
                    // The clone is taken before any edits, because the zone lookup and each pick
                    // write into _site directly.
                    _originalSite = _site.Clone();
                }

                // OnNavigatedTo loads the zone list only when it finds loadTimeZones set to true
                // in its parameters.
                parameters.Add("loadTimeZones", true);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// This is async void because it overrides a void hook. Nothing awaits it, so the try/catch
        /// is what keeps a failed load from escaping.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                base.OnNavigatedTo(parameters);

                if (parameters.ContainsKey("loadTimeZones"))
                {
                    if (parameters.GetValue<bool>("loadTimeZones"))
                    {
                        // Passes the site's zone ID, or 0 when there is no site. Any value of 0 or
                        // less makes GetTimezones use the device's zone instead.
                        await GetTimezones(_site?.TimeZoneId ?? 0);
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        #endregion
        #region -- Private Helpers --

        /// <summary>
        /// Get timezones
        /// </summary>
        private async Task GetTimezones(int timeZoneToSelect, bool force = false)
        {
            // Fills ListItems and preselects a zone. The list comes from the "Timezones" cache
            // key, or from the API when that key is missing or empty. A positive ID selects that
            // zone, otherwise the device zone is used, and both branches fall back to GMT. The log
            // shows NEW SITE for a null or empty Guid.
            Logger.LogEvent($"Executing GetTimezones. Site Id: {(_site?.Id == null || _site?.Id == Guid.Empty ? "NEW SITE" : _site?.Id.ToString())}.", nameof(GetTimezones), nameof(TimeZonePickerViewModel));

            try
            {
                // Read storage.
                var timezones = await BlobCache.LocalMachine.GetObject<List<Timezone>>("Timezones").Catch(Observable.Return(new List<Timezone>()));

                // Catch turns a cache miss into an empty list, so an empty cached list and a
                // missing key both count as not cached and trigger a server fetch.
                bool isInached = timezones.Any();

                // The loading dialog is created either way but shown only when a server fetch is
                // needed. Disposing it at the end of the block hides it.
                using (_dialogs.Loading(LanguageResources.Loading, null, null, !isInached, default(MaskType)))
                {
                    if (!isInached)
                    {
                        // Get timezones from the server.
                        timezones = await GetTimezonesFromServer();
                        // Stores the fetched list so later opens skip the network. When offline,
                        // GetTimezonesFromServer throws NoInternetException before this line; the
                        // outer catch logs it and ListItems keeps its old value.
                        await BlobCache.LocalMachine.InsertObject("Timezones", timezones);
                    }

                    if (timezones != null)
                    {
                        // Keep the selected timezones selected.
                        if (timezones != null && ListItems != null && ListItems.Any(x => x.IsSelected))
                        {
                            // Carries IsSelected over, by matching Id, from each selected item of
                            // the old list to the matching item of the new list.
                            foreach (var tz in ListItems.Where(x => x.IsSelected))
                            {
                                var timeZone = timezones.FirstOrDefault(x => x.Id == tz.Id);
                                if (timeZone != null)
                                {
                                    timeZone.IsSelected = true;
                                }
                            }
                        }

                        // ListItems is bound to the page, so replacing it and selecting a zone are
                        // queued to the main thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ListItems = new ObservableCollection<Timezone>(timezones);
                            // For example, TimeZoneId 5 looks for an item whose string Id is "5".
                            // An ID the list lacks falls through to the GMT fallback.
                            if (timeZoneToSelect > 0)
                            {
                                var timeZone = timezones.FirstOrDefault(x => x.Id == timeZoneToSelect.ToString());
                                if (timeZone != null)
                                {
                                    _site.Timezone = timeZone.DisplayName;
                                    _site.TimeZoneName = timeZone.TimeZone;
                                    _site.TimeZoneId = Convert.ToInt32(timeZone.Id);

                                    // Selects the matching item in the new collection and fires
                                    // OnSelected. Nothing is selected if CanNavigate is false at
                                    // that moment.
                                    ExecuteTimezoneSelectedCommand(ListItems.FirstOrDefault(x => x.Id == timeZone.Id));
                                }
                                else
                                {
                                    // Fallback for a requested ID that is not in the list. The GMT
                                    // display name, the Windows name and ID 48 are written
                                    // together, so the three site fields stay consistent.
                                    _site.Timezone = "(UTC+00:00) Dublin, Edinburgh, Lisbon, London";
                                    _site.TimeZoneName = "GMT Standard Time";
                                    _site.TimeZoneId = 48;

                                    ExecuteTimezoneSelectedCommand(ListItems.FirstOrDefault(x => x.Id == 48.ToString()));
                                    Logger.LogEvent($"Could not find timezone with ID: {timeZoneToSelect}. - USING DEFAULT GMT", nameof(GetTimezones), nameof(TimeZonePickerViewModel));
                                }
                            }
                            else
                            {
                                // The device reports an IANA name that TZConvert maps to a Windows
                                // ID, for example Europe/London to GMT Standard Time. That ID is
                                // then matched against each item's TimeZone.
                                try
                                {
                                    // Windows/.NET Standards compatible IDs 
                                    string timeZoneInfo = TZConvert.IanaToWindows(DependencyService.Get<ITimezone>().GetTimeZone());

                                    // Get Windows timezone info
                                    var timeZone = timezones.FirstOrDefault(x => x.TimeZone == timeZoneInfo);

                                    if (timeZone != null)
                                    {
                                        _site.Timezone = timeZone.DisplayName;
                                        _site.TimeZoneName = timeZone.TimeZone;
                                        _site.TimeZoneId = Convert.ToInt32(timeZone.Id);

                                        ExecuteTimezoneSelectedCommand(ListItems?.FirstOrDefault(x => x.Id == timeZone.Id));
                                    }
                                    else
                                    {
                                        // Throwing here sends a device zone that is missing from
                                        // the list into the same GMT fallback as a conversion
                                        // failure.
                                        throw new ResultOutOfRangeException($"Could not find timezone name: {timeZoneInfo}.");
                                    }
                                }
                                catch (Exception ex)
                                {

                                    // Any failure in the device lookup, including a name TZConvert
                                    // cannot map, ends here and selects GMT with the same three
                                    // values as the other fallback.
                                    _site.Timezone = "(UTC+00:00) Dublin, Edinburgh, Lisbon, London";
                                    _site.TimeZoneName = "GMT Standard Time";
                                    _site.TimeZoneId = 48;

                                    ExecuteTimezoneSelectedCommand(ListItems?.FirstOrDefault(x => x.Id == 48.ToString()));

                                    Logger.LogEvent($"Could not load system timezone. - USING DEFAULT GMT {ex.Message}.", nameof(GetTimezones), nameof(TimeZonePickerViewModel));
                                }
                            }

                            Logger.LogEvent($"Successfully received timezones. Site Id: {(_site?.Id == null || _site?.Id == Guid.Empty ? "NEW SITE" : _site?.Id.ToString())}.", nameof(GetTimezones), nameof(TimeZonePickerViewModel));
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors before the main-thread hand-off, such as a failed fetch or cache write,
                // are logged and the list is left unchanged.
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Get timezones from the API
        /// </summary>
        private async Task<List<Timezone>> GetTimezonesFromServer()
        {
            //internet access
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                // Checking connectivity first gives the caller a NoInternetException instead of a
                // network error from the API call.
                throw new NoInternetException("No internet");
            }


            //make API call
            Logger.LogEvent($"Calling API to get timezones", nameof(GetTimezonesFromServer), nameof(TimeZonePickerViewModel));
            // Returns whatever the API gives. GetTimezones skips building the list when this is
            // null.
            var timezones = await _apiService.GetTimezones();
            Logger.LogEvent($"Successfully returned from API.", nameof(GetTimezonesFromServer), nameof(TimeZonePickerViewModel));


            return timezones;
        }

        /// <summary>
        /// Select Time Zone
        /// </summary>
        /// <param name="obj"></param>
        private void ExecuteTimezoneSelectedCommand(object obj)
        {
            // CanNavigate is a re-entrancy guard shared with OK and Close. A tap while another
            // command runs is ignored, and finally always reopens the guard.
            if (CanNavigate == false)
                return;

            CanNavigate = false;

            try
            {
                // Set previously selected zone to false.
                foreach (var item in ListItems)
                {
                    // Clearing every item first leaves at most one item marked as selected.
                    item.IsSelected = false;
                }

                // A parameter that is not a Timezone, including null, leaves the site untouched
                // after the clear, so nothing shows as selected.
                Timezone item2 = obj as Timezone;
                if (item2 != null)
                {
                    _site.Timezone = item2.DisplayName;
                    _site.TimeZoneName = item2.TimeZone;
                    // Id is a string on the item and is converted to the int that the site and the
                    // API use. A non-numeric Id throws and is logged by the catch.
                    _site.TimeZoneId = Convert.ToInt32(item2.Id);

                    item2.IsSelected = true;
                    SelectedListItem = item2;

                    // The callback runs before it is cleared, so it sees only this pick.
                    OnSelected?.Invoke(item2);
                    if (OnSelected != null)
                        OnSelected = null;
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
        /// OK command
        /// </summary>
        private async Task ExecuteOkCommand(object obj)
        {
            // Edit mode updates the existing site. Otherwise a "Skip" parameter registers the site
            // straight away without asking for location, and anything else, including null, goes
            // through the GPS step first.
            if (CanNavigate == false)
                return;

            CanNavigate = false;

            try
            {
                // Add/update site.
                if (IsEditMode)
                {
                    // Each branch shows a Saving dialog for the whole call and hides it when the
                    // using block ends.
                    using (_dialogs.Loading(LanguageResources.Saving, null, null, true, default(MaskType)))
                    {
                        await UpdateSite();
                    }
                }
                else
                {
                    using (_dialogs.Loading(LanguageResources.Saving, null, null, true, default(MaskType)))
                    {
                        string commandParam = obj?.ToString();
                        if (commandParam == "Skip")
                        {
                            await ProceedSiteRegistration();
                        }
                        else
                        {
                            await GetSiteGpsCordinatesAndAddSite();
                        }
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

        /// <summary>
        /// Registers a new site, first trying to add coordinates. With permission granted it
        /// fetches a location, and asks the user how to go on if none comes back. Disabled location
        /// gets a dialog offering to continue or open settings, and every other status registers at
        /// once without coordinates.
        /// </summary>
        private async Task GetSiteGpsCordinatesAndAddSite()
        {
            //get location 
            var permissionStatus = await PermissionsExtension.CheckAndRequestLocationPermission(true);
            if (permissionStatus == PermissionStatus.Granted)
            {
                //set the site.Latitude and site.Longitude 
                await SetLatitudeAndLongitudeValues();

                // SetLatitudeAndLongitudeValues leaves Latitude null on any failure, so this check
                // covers both a null location and an exception.
                if (!_site.Latitude.HasValue)
                {
                    //show pop up saying unable to get GPS location dialog
                    CommonDialogConfig config = new CommonDialogConfig(LanguageResources.UnableToGetLocationTitle,LanguageResources.UnableToGetLocationDetail, "", "GetSiteGpsCordinatesAndAddSite")
                    { CloseWhenBackgroundIsClicked = false };

                    var buttons = new List<DialogButton>()
                    {
                        new DialogButton()
                            {
                                // This button has no action, so it does not start registration.
                                ButtonText = LanguageResources.NoTryAgain,
                            },
                            new DialogButton
                            {
                                ButtonText = LanguageResources.YesContinue,
                                IsBold = true,
                                TextColor = Color.FromHex("#72246C"),
                                ButtonAction = async () =>
                                {
                                    // Continue registers the site with null coordinates and shows
                                    // its own Saving dialog while it does.
                                    using (_dialogs.Loading(LanguageResources.Saving, null, null, true, default(MaskType)))
                                    {
                                        await ProceedSiteRegistration();
                                    }
                                }
                            }
                    };

                    config.Buttons = buttons;

                    NavigationParameters param = new NavigationParameters();
                    param.Add("commonDialogConfig", config);

                    // The dialog page receives the config and its buttons through the
                    // commonDialogConfig parameter.
                    await NavigationService.NavigateAsync("CommonDialog", param);
                }
                else
                {
                    await ProceedSiteRegistration();
                }


            }
            else if (permissionStatus == PermissionStatus.Disabled)
            {

                CommonDialogConfig config = new CommonDialogConfig(LanguageResources.EnableLocationServicesTitle, LanguageResources.EnableLocationServicesDetail, "", "GetSiteGpsCordinatesAndAddSite")
                { CloseWhenBackgroundIsClicked = false };

                var buttons = new List<DialogButton>()
                    {
                        new DialogButton()
                            {
                                 ButtonText = LanguageResources.NotNow,
                                ButtonAction = async () =>
                                {
                                    // Not now hides the keyboard and registers the site without
                                    // coordinates.
                                    DependencyService.Get<IKeyboardHelper>().HideKeyboard();

                                    using (_dialogs.Loading(LanguageResources.Saving, null, null, true, default(MaskType)))
                                    {
                                        await ProceedSiteRegistration();
                                    }
                                }
                            },
                            new DialogButton
                            {
                                ButtonText = LanguageResources.Settings,
                                IsBold = true,
                                TextColor = Color.FromHex("#72246C"),
                                ButtonAction = () =>
                                {

                                     // Settings never registers the site. On Android it turns on
                                     // the global location service when that is off, or else opens
                                     // the app settings; on other platforms it opens the app
                                     // settings.
                                     if (Device.RuntimePlatform == Device.Android)
                                        {
                                            bool isLocationOn = DependencyService.Get<ILocationService>().IsGlobalLocationServiceEnabled();

                                            if (!isLocationOn)
                                            {
                                                DependencyService.Get<ILocationService>().EnableLocationService();
                                            }
                                            else
                                            {
                                                DependencyService.Get<IAppSettings>().OpenAppSettings();
                                            }

                                        }
                                        else
                                        {
                                            DependencyService.Get<IAppSettings>().OpenAppSettings();
                                        }


                                    // The action is synchronous, so it returns a completed task to
                                    // fit the async delegate type.
                                    return Task.CompletedTask;
                                }
                            }
                    };

                config.Buttons = buttons;

                NavigationParameters param = new NavigationParameters();
                param.Add("commonDialogConfig", config);

                await NavigationService.NavigateAsync("CommonDialog", param);
            }
            else
            {
                //not granted / feature not supported so just proceed as normal
                await ProceedSiteRegistration();
            }

        }

        private async Task SetLatitudeAndLongitudeValues()
        {
            // Tries to fill _site.Latitude and Longitude from the device. Success writes both; any
            // failure, including a null location, clears both so callers can test
            // Latitude.HasValue.
            Logger.LogEvent($"Executing SetLatitudeAndLongitudeValues. Site Id: {(_site?.Id == null || _site?.Id == Guid.Empty ? "NEW SITE" : _site?.Id.ToString())}", nameof(SetLatitudeAndLongitudeValues), nameof(TimeZonePickerViewModel));

            int attempts = 0;
            // The loop stops once Latitude has a value or attempts reaches 1. Since attempts is 1
            // after the first pass, the body runs once, and raising the limit adds retries.
            do
            {
                attempts++;

                try
                {
                    // Each attempt asks for medium accuracy and gives up after 10 seconds.
                    var request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10));
                    var location = await Geolocation.GetLocationAsync(request);

                    if (location != null)
                    {

                        _site.Latitude = location.Latitude;
                        _site.Longitude = location.Longitude;
                    }
                    else
                    {
                        // Throwing on null sends this case into the catch, so both fields are
                        // cleared in one place.
                        throw new ResultOutOfRangeException("Could not get location coordinates");
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                    _site.Latitude = null;
                    _site.Longitude = null;
                }
            }
            while (!_site.Latitude.HasValue && attempts < 1);
        }

        /// <summary>
        /// Creates the site through the API; on success it appends the site to the cached "Sites"
        /// list and navigates to the success page. Offline, it only shows a toast and returns
        /// without counting a retry.
        /// </summary>
        private async Task ProceedSiteRegistration()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                // Show offline message
                DependencyService.Get<MobileControls.Common.DependancyService.IToast>().ShowToast(LanguageResources.NoInternetTitle,
                                                                               ToastDuration.Short,
                                                                               "#D7324F",
                                                                               ToastLocation.Bottom);
            }
            else
            {
                try
                {
                    //make API call
                    Logger.LogEvent($"Calling API to create site.", nameof(ProceedSiteRegistration), nameof(TimeZonePickerViewModel));
                    // The request carries the site's Id, name, coordinates and zone ID plus
                    // _retryCount. Latitude and Longitude may be null when location was skipped or
                    // failed.
                    DirectSite site = await _apiService.CreateSite(new AddSiteRequest
                    {
                        SiteDetails = new AddEditDirectSite { Id = _site.Id, Name = _site.Name, Latitude = _site.Latitude, Longitude = _site.Longitude, TimeZoneId = _site.TimeZoneId },
                        RetryCount = _retryCount
                    });

                    if (site != null)
                    {
                        Logger.LogEvent($"Site created in cloud. Updating cache. Site Id: {site?.Id}.", nameof(ProceedSiteRegistration), nameof(TimeZonePickerViewModel));

                        //add site to cache
                        var user = await Authentication.GetUserFromCache();
                        // A missing "Sites" key becomes an empty list, so creating the first site
                        // also creates the cached list.
                        var sites = await BlobCache.LocalMachine.GetObject<List<DirectSite>>("Sites").Catch(Observable.Return(new List<DirectSite>()));
                        if (sites == null)
                            sites = new List<DirectSite>();

                        // The returned site is completed locally before caching: it is marked
                        // NotInstalled and given the cached user's email and the zone names picked
                        // on this page.
                        site.ConnectionState = (int)ConnectionState.NotInstalled;
                        site.PrimaryUserEmail = user?.EmailAddress;
                        site.Timezone = _site.Timezone;
                        site.TimeZoneName = _site.TimeZoneName;

                        sites.Add(site);

                        await BlobCache.LocalMachine.InsertObject("Sites", sites);

                        Logger.LogEvent($"Local storage updated successfully. Site Id: {site?.Id}.", nameof(ProceedSiteRegistration), nameof(TimeZonePickerViewModel));

                        //navigate to success
                        var navigationParams = new NavigationParameters
                        {
                            { "siteId", site.Id },
                            { "siteName", site.Name},
                            { "site", site}
                        };

                        // Prism's ../../ prefix removes two pages from the stack before pushing
                        // AddSiteSuccess, which receives the site and its Id and Name.
                        await NavigationService.NavigateAsync("../../AddSiteSuccess", navigationParams);
                    }
                    else
                    {
                        Logger.LogEvent($"Error adding site - API returned null", nameof(ProceedSiteRegistration), nameof(TimeZonePickerViewModel));
                        // A null result is thrown so it goes through the same retry count and
                        // error handling as an API exception.
                        throw new ResultOutOfRangeException("Error adding site - API returned null");
                    }
                }
                catch (Exception ex)
                {
                    // Incremented before HandleError, so the next attempt reports one more retry.
                    _retryCount++;
                    HandleError(ex, nameof(ProceedSiteRegistration), nameof(TimeZonePickerViewModel), _dialogMessages.AddSite_ErrorOccurredAddingSite);
                }
            }
        }
        
        /// <summary>
        /// Sends the working site to the API, copies its name and zone fields into the matching
        /// cached site, then goes back passing that cached site. Offline, it only shows a toast and
        /// the page stays open.
        /// </summary>
        private async Task UpdateSite()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                // Show offline message
                DependencyService.Get<MobileControls.Common.DependancyService.IToast>().ShowToast(LanguageResources.NoInternetTitle,
                                                                               ToastDuration.Short,
                                                                               "#D7324F",
                                                                               ToastLocation.Bottom);
            }
            else
            {
                // Connect to cloud.
                try
                {
                    Logger.LogEvent($"Calling API to update site. Site Id: {_site?.Id}.", nameof(UpdateSite), nameof(TimeZonePickerViewModel));

                    //make API call
                    await _apiService.UpdateSite(new AddEditDirectSite { Id = _site.Id, Name = _site.Name, Latitude = _site.Latitude, Longitude = _site.Longitude, TimeZoneId = _site.TimeZoneId });

                    Logger.LogEvent($"Successfully returned from API.  Updating cache. Site Id: {_site?.Id}.", nameof(UpdateSite), nameof(TimeZonePickerViewModel));

                    // Update cache.
                    List<DirectSite> sites = await BlobCache.LocalMachine.GetObject<List<DirectSite>>("Sites").Catch(Observable.Return(new List<DirectSite>()));
                    // The cached entry is found by Id. Latitude and Longitude are sent to the API
                    // but are not copied into the cache.
                    DirectSite site = sites.FirstOrDefault(h => h.Id == _site.Id);
                    site.Name = _site.Name;
                    site.Timezone = _site.Timezone;
                    site.TimeZoneId = _site.TimeZoneId;
                    site.TimeZoneName = _site.TimeZoneName;

                    await BlobCache.LocalMachine.InsertObject("Sites", sites);

                    Logger.LogEvent($"Local storage updated successfully. Site Id: {_site?.Id}.", nameof(UpdateSite), nameof(TimeZonePickerViewModel));

                    var navigationParams = new NavigationParameters
                    {
                        { "site", site }
                    };
                    Logger.LogEvent($"Navigating back from TimeZonePickerViewModel.", nameof(UpdateSite), nameof(TimeZonePickerViewModel));

                    // The previous page receives the updated cached object under the site key.
                    await NavigationService.GoBackAsync(navigationParams);
                }
                catch (Exception ex)
                {
                    // Any failure in the API call, the cache read or write, or navigation ends
                    // here, and the page stays open.
                    HandleError(ex, nameof(UpdateSite), nameof(TimeZonePickerViewModel), _dialogMessages.EditSite_ErrorOccurredUpdatingTimezone);
                }
            }
        }

        /// <summary>
        /// Close command
        /// </summary>
        private async void ExecuteCloseCommand(object obj)
        {
            // An async void command handler, guarded by CanNavigate like the others. Only edit
            // mode can have unsaved changes, judged by whether the selected zone's ID differs from
            // the site's ID on arrival.
            if (CanNavigate == false)
                return;

            CanNavigate = false;

            try
            {
                bool hasChanged = false;
                if (IsEditMode)
                {
                    // For example, a site that arrived with ID 48 and now has the item with Id "5"
                    // selected counts as changed; selecting "48" again does not.
                    hasChanged = _originalSite.TimeZoneId != Convert.ToInt32(SelectedListItem.Id);
                }

                //ask user if wants to discard unsaved changes
                if (hasChanged)
                {
                    // The dialog offers Discard, which goes back without saving, or Save, which
                    // runs the OK path.
                    CommonDialogConfig config = new CommonDialogConfig(LanguageResources.UnsavedChanges,LanguageResources.UnsavedChangesDetail, "", "ExecuteCloseCommand");

                    var buttons = new List<DialogButton>()
                    {
                        new DialogButton()
                        {
                            ButtonText = LanguageResources.DiscardChanges,
                            ButtonAction = async () =>
                            {
                                await Task.Delay(100);
                                Logger.LogEvent($"User has chosen to discard their changes.  Going back.", nameof(OnNavigatedTo), nameof(TimeZonePickerViewModel));
                                await NavigationService.GoBackAsync();
                            }
                        },
                        new DialogButton
                        {
                            ButtonText = LanguageResources.SaveChanges,
                            IsBold = true,
                            TextColor = Color.FromHex("#72246C"),
                            ButtonAction = async () =>
                            {
                                Logger.LogEvent($"User has chosen to save before leaving.", nameof(OnNavigatedTo), nameof(TimeZonePickerViewModel));
                                await Task.Delay(100);
                                // Only edit mode reaches this dialog, so ExecuteOkCommand with
                                // null takes the UpdateSite branch, which goes back on success.
                                await ExecuteOkCommand(null);
                            }
                        }
                    };

                    config.Buttons = buttons;

                    NavigationParameters param = new NavigationParameters();
                    param.Add("commonDialogConfig", config);

                    await NavigationService.NavigateAsync("CommonDialog", param);
                }
                else
                {
                    // With no change, or outside edit mode, Close just goes back.
                    await NavigationService.GoBackAsync();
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

        #endregion

    }
}
