/*
 * Lets the user pick appliances from other zones of a site and move them into the zone passed in
 * on navigation. Initialize stores that zone and fills Zones from the site's cached zone list,
 * leaving out the zone itself and any zone without appliances. The selection command toggles each
 * tapped appliance and keeps AppliancesSelected in step, which drives AnySelected. Given internet
 * access, the move command sends the chosen IDs to the API, rewrites the cached zone list so the
 * appliances sit under the new zone, and navigates back. The currentZone field, set in Initialize,
 * is read by the refresh, the move and the log lines.
 */
using Akavache;
using Xamarin.Essentials;
using Xamarin.Forms;
using TorreVia.Common.DependancyService;
using TorreVia.Interfaces;
using TorreVia.Model;
using TorreVia.Resx;
using MobileControls.Common;
using MobileControls.Common.DependancyService;
using MobileControls.Common.Utils;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TorreVia.ViewModels
{
    public class ImportAppliancesViewModel : BaseViewModel
    {
        #region Constructor
        private readonly IApiService _apiService;

        public ImportAppliancesViewModel(INavigationService navigationService, IApiService apiService) : base(navigationService)
        {
            // Command<DirectAppliance> passes the tapped item through, and the handler casts it
            // back from object.
            ApplianceSelectedCommand = new Xamarin.Forms.Command<DirectAppliance>((DirectAppliance selected) => ExecuteApplianceSelectedCommand(selected));
            NavigateBackToZoneCommand = new Xamarin.Forms.Command(ExecuteNavigateBackToZoneCommand);

            _apiService = apiService;
            MoveAppliancesToZoneCommand = new Xamarin.Forms.Command(ExecuteMoveAppliancesToZoneCommand);
        }
        #endregion

        #region Parameters
        /// <summary>
        /// Because this is async void, exceptions cannot reach the caller, so the try/catch here is
        /// where they end.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            try
            {
                // When the key is absent, currentZone stays null. The cache lookup then throws on
                // currentZone.SiteId, RefreshAppliancesFromCache logs it, and Zones is left unset.
                if (parameters.ContainsKey("currentZone"))
                {
                    currentZone = parameters.GetValue<DirectZone>("currentZone");
                }

                await RefreshAppliancesFromCache();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }
        #endregion

        #region Properties
        private ObservableCollection<DirectZone> _zones;
        public ObservableCollection<DirectZone> Zones
        {
            get
            {
                return _zones;
            }
            set
            {
                // Assigning the same collection instance again returns early and raises no change
                // notice.
                if (Equals(Zones, value))
                    return;
                SetProperty(ref _zones, value);
            }
        }

        /// <summary>
        /// This is the target zone for the move. Its Id, SiteId and ZoneName feed the request, the
        /// cache key and the moved appliances.
        /// </summary>
        private DirectZone currentZone;

        private ICommand _applianceSelectedCommand;

        public ICommand ApplianceSelectedCommand
        {
            get { return _applianceSelectedCommand; }
            set
            {
                if (Equals(_applianceSelectedCommand, value))
                    return;
                _applianceSelectedCommand = value;
                OnPropertyChanged();
            }
        }

        private ICommand _navigateBackToZoneCommand;

        public ICommand NavigateBackToZoneCommand
        {
            get { return _navigateBackToZoneCommand; }
            set
            {
                if (Equals(_navigateBackToZoneCommand, value))
                    return;
                _navigateBackToZoneCommand = value;
                OnPropertyChanged();
            }
        }

        private ICommand _moveAppliancesToZoneCommand;

        public ICommand MoveAppliancesToZoneCommand
        {
            get { return _moveAppliancesToZoneCommand; }
            set
            {
                if (Equals(_moveAppliancesToZoneCommand, value))
                    return;
                _moveAppliancesToZoneCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The selection command changes this list in place rather than replacing it. The setter,
        /// with its AnySelected notice, therefore runs only when a whole list is assigned, so
        /// in-place changes raise AnySelected themselves.
        /// </summary>
        private List<DirectAppliance> _appliancesSelected = new List<DirectAppliance>();
        public List<DirectAppliance> AppliancesSelected
        {
            get { return _appliancesSelected; }
            set
            {
                if (Equals(AppliancesSelected, value))
                    return;
                SetProperty(ref _appliancesSelected, value);
                OnPropertyChanged(nameof(AnySelected));
            }
        }

        public bool AnySelected
        {
            get { return AppliancesSelected.Count > 0; }
        }
        #endregion

        #region Command Execution
        /// <summary>
        /// The network check comes first, so no loading dialog appears when offline; a toast
        /// reports the missing connection instead.
        /// </summary>
        private async void ExecuteMoveAppliancesToZoneCommand()
        {
            if (Xamarin.Essentials.Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                DependencyService.Get<IToast>().ShowToast(LanguageResources.NoInternetTitle, ToastDuration.Long, "#D7324F");
                return;
            }

            // Disposing the dialog at the end of the using block hides it once MoveAppliances
            // returns, whether it succeeded or passed its error to HandleError.
            using (var dialog = _dialogs.Loading(LanguageResources.Saving))
            {
                await MoveAppliances();
            }
        }

        /// <summary>
        /// Returns true once both the API call and the cache rewrite have completed. A later
        /// failure in the toast or the navigation still goes to HandleError but leaves the result
        /// true. The command ignores the value.
        /// </summary>
        private async Task<bool> MoveAppliances()
        {
            bool result = false;

            try
            {
                var applianceIds = AppliancesSelected.Select(x => x.Id).ToList();

                UpdateZoneForAppliancesRequest request = new UpdateZoneForAppliancesRequest()
                {
                    NewZoneId = currentZone.Id,
                    SiteId = currentZone.SiteId,
                    ApplianceIds = applianceIds
                };

                // These source zones are gathered only for the log line, with one entry per
                // appliance. For example, two appliances from zone 5 log as "5,5".
                List<string> zoneIds = new List<string>();
                foreach (var appliance in AppliancesSelected)
                {
                    zoneIds.Add(appliance.ZoneId.ToString());
                }

                Logger.LogEvent($"Calling API to move appliances {String.Join(",", AppliancesSelected)} from zones {String.Join(",", zoneIds)} to zone {currentZone.Id}. Site Id: {currentZone.SiteId}.");
                // The cache is touched only after this call returns. If it throws, nothing local
                // changes and the error goes to HandleError.
                await _apiService.UpdateZoneForAppliances(request);
                Logger.LogEvent("Successfully moved appliances in cloud. Updating cache");

                // This reads the same site-keyed entry that RefreshAppliancesFromCache reads. A
                // failed read yields an empty list, and the First lookup below then throws.
                var zones = await Akavache.BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{currentZone.SiteId}").Catch(Observable.Return(new List<DirectZone>()));
                // Looked up once before the loop; First throws if the target zone is not in the
                // cached list.
                var currentZoneInFirst = zones.First(x => x.Id == currentZone.Id);

                foreach (var appliance in AppliancesSelected)
                {
                    // Removal has to happen before ZoneId is overwritten below, because it uses
                    // the appliance's old zone to find the list to remove from. First throws if
                    // that zone is missing from the cache.
                    zones.First(x => x.Id == appliance.ZoneId).DirectAppliances.RemoveAll(x => x.Id == appliance.Id);

                    // The selected instances themselves are retargeted and unselected, then
                    // appended as they are to the target zone's list.
                    appliance.ZoneId = currentZone.Id;
                    appliance.ZoneName = currentZone.ZoneName;
                    appliance.IsSelected = false;
                }

                currentZoneInFirst.DirectAppliances.AddRange(AppliancesSelected);

                // Writes the whole modified list back under the same key, replacing the cached
                // entry.
                await Akavache.BlobCache.LocalMachine.InsertObject<List<DirectZone>>($"Zones{currentZone.SiteId}", zones);
                Logger.LogEvent($"Local storage updated successfully.");

                result = true;

                // Two or more appliances get the plural message, and any other count gets the
                // singular one.
                if (AppliancesSelected.Count > 1)
                {
                    DependencyService.Get<IToast>().ShowToast(LanguageResources.ProductsWereMoved, ToastDuration.Long, "#D7324F");
                }
                else
                {
                    DependencyService.Get<IToast>().ShowToast(LanguageResources.ProductWasMoved, ToastDuration.Long, "#D7324F");
                }

                await NavigationService.GoBackAsync();
            }
            catch (Exception ex)
            {
                // Passes the target zone's site to HandleError as the site to return to.
                HandleError(ex, siteIdToReturnTo: currentZone.SiteId);
            }
            return result;
        }

        /// <summary>
        /// Toggles the tapped appliance, with its current IsSelected choosing the branch, so the
        /// log text describes the action about to happen. A null item is only logged.
        /// </summary>
        private void ExecuteApplianceSelectedCommand(object obj)
        {
            var selected = (DirectAppliance)obj;
            Logger.LogEvent($"User has {(selected?.IsSelected == true ? "unselected" : "selected")} an appliance. Appliance Id: {selected?.Id}. Zone Id: {currentZone?.Id}. Site Id: {currentZone?.SiteId}.");

            if (selected != null)
            {
                if (selected.IsSelected)
                {
                    selected.IsSelected = false;

                    if (IsAccessbilityEnabled)
                    {
                        DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{selected.FriendlyName} {ScreenReaderLanguageResources.Unselected}");
                    }

                    // The Contains check means AnySelected is raised only when something was
                    // actually removed.
                    if (AppliancesSelected.Contains(selected))
                    {
                        AppliancesSelected.Remove(selected);
                        RaisePropertyChanged(nameof(AnySelected));
                    }
                }
                else
                {
                    selected.IsSelected = true;

                    if (IsAccessbilityEnabled)
                    {
                        DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{selected.FriendlyName} {ScreenReaderLanguageResources.Selected}");
                    }

                    AppliancesSelected.Add(selected);
                    // The list changes in place without going through the setter, so AnySelected
                    // has to be raised here by hand.
                    RaisePropertyChanged(nameof(AnySelected));
                }
            }
        }

        private async void ExecuteNavigateBackToZoneCommand()
        {
            Logger.LogEvent($"User has pressed the back to zone button. Navigating back from {nameof(MoveAppliancesPageViewModel)}. Zone Id: {currentZone?.Id}. Site Id: {currentZone?.SiteId}.");

            // CanNavigate stops a second tap from starting another GoBackAsync while one is
            // running. The finally block re-enables it even when navigation throws.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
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
        #endregion

        #region Private Functions
        /// <summary>
        /// Loads the source zones to import from: every other zone of the current site that has
        /// appliances.
        /// </summary>
        private async Task RefreshAppliancesFromCache()
        {
            Logger.LogEvent($"Executing {nameof(RefreshAppliancesFromCache)}. Zone Id: {currentZone?.Id}. Site Id: {currentZone?.SiteId}.");

            try
            {
                // Catch turns a missing or unreadable cache entry into an empty list instead of an
                // exception.
                var zones = await Akavache.BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{currentZone.SiteId}").Catch(Observable.Return(new List<DirectZone>()));

                var filteredZones = zones.Where(x => x.Id != currentZone.Id && x.HasAppliances)
                                      .ToList();

                // With no matching zones, Zones keeps its previous value, which is null on first
                // load, rather than becoming an empty collection.
                if (filteredZones.Count > 0)
                {
                    Zones = new ObservableCollection<DirectZone>(filteredZones);
                }
                Logger.LogEvent($"Successfully got appliances from cache. Zone Id: {currentZone?.Id}. Site Id: {currentZone?.SiteId}. Number of Appliances: {currentZone?.DirectAppliances?.Count}.");
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }
        #endregion
    }
}
