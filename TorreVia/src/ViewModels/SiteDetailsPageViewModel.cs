/*
 * Backs a site details page: it takes a site from the navigation parameters, shows its name and
 * fills in a missing display time zone. The time zone list comes from the local Akavache cache and
 * is refreshed from the API when stale. The commands open the name editor or the time zone picker
 * with a copy of the site, or go back carrying the current site. CanNavigate is shared by all
 * three commands and blocks overlapping navigations. Initialize marks the parameters with
 * "firstLoad" so that OnNavigatedTo does not load the same site a second time.
 */
using Akavache;
using TorreVia.Common.DependancyService;
using TorreVia.Interfaces;
using TorreVia.Model;
using TorreVia.Views;
using MobileControls.Common.Controls;
using MobileControls.Common.Helper;
using MobileControls.Common.Utils;
using Prism.Commands;
using Prism.Ioc;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TimeZoneConverter;
using Xamarin.Essentials;
using Xamarin.Forms;


namespace TorreVia.ViewModels
{
    public class SiteDetailsPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Used only by GetTimezonesFromServer, which serves as the fetch function for the cached
        /// time zone list.
        /// </summary>
        readonly IApiService _apiService;

        ICommand _navigateToEditNameCommand;
        ICommand _navigateToEditTimeZoneNameCommand;
        ICommand _navigateBackToHubSettingsCommand;

        DirectSite _selectedSite;
        string _siteName;
        string _siteAddress;

        /// <summary>
        /// All three commands are created here and bound to the private handlers below, so they
        /// exist before the view binds to them.
        /// </summary>
        public SiteDetailsPageViewModel(INavigationService navigationService, IApiService apiService) : base(navigationService)
        {
            NavigateBackToHubSettingsCommand = new Command(BackToHubSettingsPage);
            NavigateToEditNameCommand = new Command(GoToEditNamePage);
            NavigateToEditTimeZoneNameCommand = new Command(GoToEditTimeZonePage);
            _apiService = apiService;
        }

        public ICommand NavigateBackToHubSettingsCommand
        {
            get => _navigateBackToHubSettingsCommand;
            set { if (object.Equals(_navigateBackToHubSettingsCommand, value)) return; _navigateBackToHubSettingsCommand = value; OnPropertyChanged(nameof(NavigateBackToHubSettingsCommand)); }
        }

        public ICommand NavigateToEditNameCommand
        {
            get => _navigateToEditNameCommand;
            set { if (object.Equals(_navigateToEditNameCommand, value)) return; _navigateToEditNameCommand = value; OnPropertyChanged(nameof(NavigateToEditNameCommand)); }
        }

        public ICommand NavigateToEditTimeZoneNameCommand
        {
            get => _navigateToEditTimeZoneNameCommand;
            set { if (object.Equals(_navigateToEditTimeZoneNameCommand, value)) return; _navigateToEditTimeZoneNameCommand = value; OnPropertyChanged(nameof(NavigateToEditTimeZoneNameCommand)); }
        }

        public DirectSite SelectedSite
        {
            get => _selectedSite;
            // The equality check returns before SetProperty when the same reference or an equal
            // object is assigned.
            set { if (object.Equals(_selectedSite, value)) return; SetProperty(ref _selectedSite, value, nameof(SelectedSite)); }
        }

        public string SiteAddress
        {
            get => _siteAddress;
            set { if (string.Equals(_siteAddress, value, StringComparison.Ordinal)) return; SetProperty(ref _siteAddress, value, nameof(SiteAddress)); }
        }

        public string SiteName 
        { 
            get => _siteName; 
            set { if (string.Equals(_siteName, value, StringComparison.Ordinal)) return; SetProperty(ref _siteName, value, nameof(SiteName)); }
        }

        /// <summary>
        /// Throws NoInternetException before any request is made when the device has no internet
        /// access. When this runs as the fetch inside GetTimezones, the exception reaches the
        /// subscription's error handler rather than the caller.
        /// </summary>
        public async Task<List<Timezone>> GetTimezonesFromServer()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                throw new NoInternetException("No internet");

            Logger.LogEvent("Calling API to get timezones", nameof(GetTimezonesFromServer), nameof(AddEditSiteViewModel));
            var timezones = await _apiService.GetTimezones();
            Logger.LogEvent("Successfully returned from API.", nameof(GetTimezonesFromServer), nameof(AddEditSiteViewModel));
            return timezones;
        }

        /// <summary>
        /// Runs on the first navigation to the page. Exceptions, including a NullReferenceException
        /// from a "site" key holding null, are only logged, which leaves the page with whatever
        /// state was set before the failure.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                if (parameters.ContainsKey("site"))
                {
                    SelectedSite = parameters.GetValue<DirectSite>("site");
                    // Only sites with no display time zone are filled in. A null id is treated as
                    // zero, so the device's zone is used.
                    if (string.IsNullOrEmpty(SelectedSite.Timezone))
                    {
                        GetTimezones(SelectedSite.TimeZoneId.GetValueOrDefault());
                    }
                }

                if (SelectedSite != null)
                {
                    SiteName = SelectedSite.Name;
                }

                // OnNavigatedTo checks for this key to skip the load this method has just done on
                // the same navigation.
                parameters.Add("firstLoad", true);
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        /// <summary>
        /// When the page is shown again, for example on return from the name editor or the time
        /// zone picker, the parameters have no "firstLoad" key. In that case any returned "site"
        /// replaces SelectedSite, and its name and time zone are refreshed the same way Initialize
        /// does it.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                base.OnNavigatedTo(parameters);

                if (!parameters.ContainsKey("firstLoad"))
                {
                    if (parameters.ContainsKey("site"))
                    {
                        SelectedSite = parameters.GetValue<DirectSite>("site");
                        if (string.IsNullOrEmpty(SelectedSite.Timezone))
                        {
                            GetTimezones(SelectedSite.TimeZoneId.GetValueOrDefault());
                        }
                    }

                    if (SelectedSite != null)
                    {
                        SiteName = SelectedSite.Name;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        /// <summary>
        /// The CanNavigate check stops a quick second tap from starting another navigation while
        /// one is pending. The finally block sets it back to true even if the navigation throws.
        /// </summary>
        async void GoToEditNamePage(Object obj)
        {
            Logger.LogEvent($"User has pressed the edit site name button. Site Id: {SelectedSite?.Id}. Current Site Name: {SelectedSite?.Name}.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // The editor gets the clone, not SelectedSite itself, so edits made there
                    // reach this page only when a site comes back through OnNavigatedTo.
                    var param = new NavigationParameters
                    {
                        { "site", SelectedSite.Clone() }, //DO NOT REMOVE CLONE!!!
                        { "isEditMode", true }
                    };

                    await NavigationService.NavigateAsync(nameof(AddEditSite), param);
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
        /// Same flow as GoToEditNamePage, but the target is the "TimeZonePicker" page. That page
        /// also receives a copy of the site and edit mode set to true.
        /// </summary>
        async void GoToEditTimeZonePage(Object obj)
        {
            Logger.LogEvent($"User has pressed the edit site name button. Site Id: {SelectedSite?.Id}. Current Site Name: {SelectedSite?.Name}.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var param = new NavigationParameters
                    {
                        { "site", SelectedSite.Clone() }, //DO NOT REMOVE CLONE!!!
                        { "isEditMode", true }
                    };

                    await NavigationService.NavigateAsync("TimeZonePicker", param);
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
        /// Goes back under the same CanNavigate guard and passes the live SelectedSite under the
        /// key "SelectedSite", not "site", for the previous page to read.
        /// </summary>
        async void BackToHubSettingsPage(object obj)
        {
            Logger.LogEvent($"User has pressed the back to site settings button. Site Id: {SelectedSite?.Id}. Navigating back from {nameof(SiteDetailsPageViewModel)}.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var param = new NavigationParameters
                    {
                        { "SelectedSite", SelectedSite }
                    };

                    await NavigationService.GoBackAsync(param);
                }
                catch(Exception ex)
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
        /// Fills in the Timezone, TimeZoneName and TimeZoneId of SelectedSite from the time zone
        /// list. The work happens asynchronously in the subscription, so the site is updated after
        /// this method has already returned.
        /// </summary>
        private void GetTimezones(int timeZoneToSelect, bool force = false)
        {
            Logger.LogEvent($"Executing GetTimezones. Site Id: {(SelectedSite?.Id == Guid.Empty ? "NEW SITE" : SelectedSite?.Id.ToString())}.");

            try
            {
                // GetAndFetchLatest first emits the cached list, if there is one, and then calls
                // the server when the cache is missing or the predicate returns true. This means
                // the subscriber can run twice. The predicate returns true when force is set or
                // the entry is older than 24 hours. For example, a list cached 25 hours ago gives
                // 25h > 24h, so a fetch happens.
                BlobCache.LocalMachine.GetAndFetchLatest("Timezones", GetTimezonesFromServer, offset => { if (force) return true; return DateTimeOffset.Now - offset > new TimeSpan(24, 0, 0); })
                    .Subscribe(timezones =>
                    {
                        // A positive id selects the zone by id. Ids in the list are strings, so 35
                        // is compared as "35".
                        if (timeZoneToSelect > 0)
                        {
                            var tz = timezones.FirstOrDefault(x => x.Id == timeZoneToSelect.ToString());
                            if (tz != null)
                            {
                                SelectedSite.Timezone = tz.DisplayName;
                                SelectedSite.TimeZoneName = tz.TimeZone;
                                SelectedSite.TimeZoneId = Convert.ToInt32(tz.Id);
                            }
                            else
                            {
                                // When the id is not in the list, the site falls back to a fixed
                                // GMT entry with its name, Windows id and numeric id.
                                SelectedSite.Timezone = "(UTC+00:00) Dublin, Edinburgh, Lisbon, London";
                                SelectedSite.TimeZoneName = "GMT Standard Time";
                                SelectedSite.TimeZoneId = 48;
                                Logger.LogEvent($"Could not find timezone with ID: {timeZoneToSelect}. - USING DEFAULT GMT", nameof(GetTimezones), nameof(AddEditSiteViewModel));
                            }
                        }
                        else
                        {
                            try
                            {
                                // The platform service returns the device's IANA zone name.
                                // TZConvert maps it to a Windows zone name, for example
                                // "Europe/London" to "GMT Standard Time", which is then matched
                                // against each entry's TimeZone field.
                                var timeZoneInfo = TZConvert.IanaToWindows(DependencyService.Get<ITimezone>().GetTimeZone());
                                var tz = timezones.FirstOrDefault(x => x.TimeZone == timeZoneInfo);
                                if (tz != null)
                                {
                                    SelectedSite.Timezone = tz.DisplayName;
                                    SelectedSite.TimeZoneName = tz.TimeZone;
                                    SelectedSite.TimeZoneId = Convert.ToInt32(tz.Id);
                                }
                                else
                                {
                                    // The exception is thrown so that a missing match takes the
                                    // same GMT fallback as a failed conversion in the catch below.
                                    throw new ResultOutOfRangeException($"Could not find timezone name: {timeZoneInfo}.");
                                }
                            }
                            catch(Exception ex)
                            {
                                SelectedSite.Timezone = "(UTC+00:00) Dublin, Edinburgh, Lisbon, London";
                                SelectedSite.TimeZoneName = "GMT Standard Time";
                                SelectedSite.TimeZoneId = 48;
                                Logger.LogEvent($"Could not load system timezone. - USING DEFAULT GMT {ex.Message}.", nameof(GetTimezones), nameof(AddEditSiteViewModel));
                            }
                        }
                        Logger.LogEvent($"Successfully received timezones. Site Id: {(SelectedSite?.Id == Guid.Empty ? "NEW SITE" : SelectedSite?.Id.ToString())}.", nameof(GetTimezones), nameof(AddEditSiteViewModel));
                    }, err => {
                        // Errors from the cache or from the fetch, such as NoInternetException,
                        // arrive here instead of reaching the outer catch.
                        HandleError(err, nameof(GetTimezones), nameof(AddEditSiteViewModel));
                    });
            }
            catch (Exception e)
            {
                // Catches only exceptions raised while setting up the subscription. Failures that
                // happen later go to the error callback above.
                Logger.LogException(e, nameof(GetTimezones), nameof(AddEditSiteViewModel));
            }
        }
    }
}
