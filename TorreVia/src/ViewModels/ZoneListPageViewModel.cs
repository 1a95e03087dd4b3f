/*
 * Shows the zones of one site, taking the site id from the navigation parameters in Initialize and
 * then loading zones in the background. The zones are first filled from the Akavache local cache
 * under "Zones" plus the site id, then replaced by the server list, which is written back under
 * the same key. Each zone gets a product-count subtitle before it is published, and HasNoZones is
 * recomputed after every load attempt. A back command navigates back, guarded by CanNavigate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Akavache;
using TorreVia.Interfaces;
using TorreVia.Model;
using TorreVia.Resx;
using MobileControls.Common.Utils;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    public class ZoneListPageViewModel : BaseViewModel
    {
        private readonly IApiService _apiService;
        private List<DirectZone> _zones;
        /// <summary>
        /// Set only in Initialize; used in the cache key, the API call and the log lines.
        /// </summary>
        private Guid siteId;

        public ICommand BackCommand { get; private set; }

        private bool hasNoZones;

        public List<DirectZone> Zones
        {
            get
            {
                return _zones;
            }
            set
            {
                // List<T> compares by reference, so a new list with the same contents still
                // replaces the old one and raises the change.
                if (Equals(Zones, value))
                    return;

                SetProperty(ref _zones, value);
            }
        }

        public ZoneListPageViewModel(INavigationService navigationService, IApiService apiService)
            : base(navigationService)
        {
            BackCommand = new Command(() => ExecuteBackCommand());

            _apiService = apiService;
        }

        public bool HasNoZones
        {
            get { return hasNoZones; }
            set
            {
                if (hasNoZones == value)
                    return;

                SetProperty(ref hasNoZones, value);
            }
        }


        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            // Without this key nothing is loaded and Zones stays unset.
            if (parameters.ContainsKey("selectedSiteId"))
            {
                try
                {
                    siteId = parameters.GetValue<Guid>("selectedSiteId");

                    GetZonesAndAppliances();
                }
                catch (Exception ex)
                {
                    // Exception in parsing the GUID
                    Logger.LogException(ex);
                }
            }
        }

        private async void ExecuteBackCommand()
        {
            Logger.LogEvent($"User pressed the back button. Site Id: {siteId}. Navigating back from {nameof(ZoneListPageViewModel)}.");

            if (CanNavigate)
            {
                // Cleared before the await so that a second tap during navigation falls through;
                // the finally block restores it even when GoBackAsync throws.
                CanNavigate = false;

                try
                {
                    await NavigationService.GoBackAsync();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteBackCommand), nameof(ZoneListPageViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private void GetZonesAndAppliances()
        {
            Logger.LogEvent($"Executing {nameof(GetZonesAndAppliances)}. Site Id: {siteId}.");

            // The async lambda is started and not awaited, so Initialize returns at once and all
            // errors are handled inside the lambda.
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    List<DirectZone> zoneAndAppliances = await BlobCache.LocalMachine
                        .GetObject<List<DirectZone>>($"Zones{siteId}")
                        .Catch(Observable.Return(new List<DirectZone>()));

                    foreach (DirectZone zone in zoneAndAppliances)
                    {
                        // For example, 1 appliance gives "1 " plus ProductLowercase, while 0 or 3
                        // appliances use ProductsLowercase.
                        zone.ZoneSubText = $"{zone.DirectAppliances.Count} {(zone.DirectAppliances.Count == 1 ? LanguageResources.ProductLowercase : LanguageResources.ProductsLowercase)}";
                    }

                    Zones = zoneAndAppliances;

                    // If this throws, the cached zones stay on screen and the cache is not
                    // overwritten.
                    zoneAndAppliances = await GetZonesAndAppliancesFromServer();

                    foreach (DirectZone zone in zoneAndAppliances)
                    {
                        zone.ZoneSubText = $"{zone.DirectAppliances.Count} {(zone.DirectAppliances.Count == 1 ? LanguageResources.ProductLowercase : LanguageResources.ProductsLowercase)}";
                    }

                    Zones = zoneAndAppliances;
                    await BlobCache.LocalMachine.InsertObject($"Zones{siteId}", zoneAndAppliances);
                }
                catch (Exception ex)
                {
                    // Cancellation is not reported; any other failure goes to HandleError.
                    if (!(ex is OperationCanceledException))
                    {
                        HandleError(ex, nameof(GetZonesAndAppliances), nameof(ZoneListPageViewModel));
                    }
                }
                finally
                {
                    // Runs on success and on failure, so it reflects whichever list was published
                    // last.
                    HasNoZones = !Zones.Any();
                }
            });
        }

        private async Task<List<DirectZone>> GetZonesAndAppliancesFromServer()
        {
            NetworkAccess current = Connectivity.NetworkAccess;

            // Any state other than full internet access throws, which reaches the caller's catch
            // and keeps the cached list.
            if (current != NetworkAccess.Internet)
            {
                throw new NoInternetException("No internet");
            }

            Logger.LogEvent($"Calling API to get zones for site. Site Id: {siteId}.");

            List<DirectZone> zones = await _apiService.GetZonesForSite(siteId);

            // The null-conditional lets the log line be written even when the service returns a
            // null list.
            Logger.LogEvent($"Local storage updated successfully. Site Id: {siteId}. Number of zones returned: {zones?.Count}.", nameof(GetZonesAndAppliancesFromServer), nameof(ZoneListPageViewModel));
            
            return zones;
        }
    }
}
