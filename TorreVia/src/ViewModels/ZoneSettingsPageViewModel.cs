/*
 * View model for a zone's settings screen. It receives a DirectZone through navigation parameters
 * and fills the zone's appliance list from the locally cached zone list for its site. It exposes
 * commands that navigate to pages for adding, moving or importing appliances, renaming the zone,
 * setting heat or cool temperature and deleting the zone. The handlers guard navigation with the
 * base class CanNavigate flag, clearing it before navigating and restoring it afterwards. The
 * movingAppliances flag, set by the move and import commands, makes the next OnNavigatedTo reload
 * appliances from the cache. Deleting calls the API, removes the zone from the cached list and
 * returns to the root page.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Windows.Input;
using TorreVia.Common.Constants;
using TorreVia.Common.DependancyService;
using TorreVia.Interfaces;
using TorreVia.Model;
using TorreVia.Resx;
using MobileControls.Common;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    /// <summary>
    /// Commands are created once in the constructor. Several handlers read SelectedZone.SiteId or
    /// Id, so SelectedZone must already be set by navigation; otherwise they throw, and their catch
    /// blocks log the exception.
    /// </summary>
    public class ZoneSettingsPageViewModel : BaseViewModel
    {
        /// <summary>
        /// API client, used to fetch predefined zones and to delete a zone.
        /// </summary>
        private readonly IApiService _apiService;
        /// <summary>
        /// Source of localized dialog content: the delete-appliances confirmation and the
        /// delete-zone error message.
        /// </summary>
        private readonly DialogMessages _dialogMessages;

        /// <summary>
        /// Backing fields for the bound commands. Each property setter below raises a change only
        /// when a different command instance is assigned.
        /// </summary>
        private ICommand _navigateToHelpCommand;
        private ICommand _navigateBackToZoneCommand;
        private ICommand _deleteZoneCommand;
        private ICommand _setZoneTemperatureCommand;
        private ICommand _addApplianceCommand;
        private ICommand _moveApplianceCommand;
        private ICommand _importAppliancesCommand;
        private ICommand _renameZoneCommand;

        public ZoneSettingsPageViewModel(INavigationService navigationService,
            IApiService apiService,
            DialogMessages dialogMessages) : base(navigationService)
        {
            // Assigning through the properties rather than the fields raises PropertyChanged for
            // each command as it is created.
            NavigateToHelpCommand = new Command(ExecuteNavigateToHelpCommand);
            NavigateBackToZoneCommand = new Command(BackToZonePage);
            DeleteZoneCommand = new Command(ExecuteDeleteZoneCommand);
            AddApplianceCommand = new Command(ExecuteAddApplianceCommand);
            SetZoneTemperatureCommand = new Command(ExecuteSetZoneTemperatureCommand);
            MoveApplianceCommand = new Command(ExecuteMoveApplianceCommand);
            ImportAppliancesCommand = new Command(ExecuteImportApplianceCommand);
            RenameZoneCommand = new Command(ExecuteRenameZoneCommand);

            _apiService = apiService;
            _dialogMessages = dialogMessages;
        }

        public ICommand NavigateToHelpCommand
        {
            get => _navigateToHelpCommand;
            set
            {
                // Returns early when the same instance is assigned again, so no notification is
                // raised.
                if (Equals(_navigateToHelpCommand, value))
                    return;
                _navigateToHelpCommand = value;
                OnPropertyChanged(nameof(NavigateToHelpCommand));
            }
        }

        public ICommand NavigateBackToZoneCommand
        {
            get => _navigateBackToZoneCommand;
            set
            {
                if (Equals(_navigateBackToZoneCommand, value))
                    return;
                _navigateBackToZoneCommand = value;
                OnPropertyChanged(nameof(NavigateBackToZoneCommand));
            }
        }

        public ICommand DeleteZoneCommand
        {
            get => _deleteZoneCommand;
            set
            {
                if (Equals(_deleteZoneCommand, value))
                    return;
                _deleteZoneCommand = value;
                OnPropertyChanged(nameof(DeleteZoneCommand));
            }
        }

        public ICommand SetZoneTemperatureCommand
        {
            get => _setZoneTemperatureCommand;
            set
            {
                if (Equals(_setZoneTemperatureCommand, value))
                    return;
                _setZoneTemperatureCommand = value;
                OnPropertyChanged(nameof(SetZoneTemperatureCommand));
            }
        }
        public ICommand AddApplianceCommand
        {
            get => _addApplianceCommand;
            set
            {
                if (Equals(_addApplianceCommand, value))
                    return;
                _addApplianceCommand = value;
                OnPropertyChanged(nameof(AddApplianceCommand));
            }
        }
        public ICommand MoveApplianceCommand
        {
            get => _moveApplianceCommand;
            set
            {
                if (Equals(_moveApplianceCommand, value))
                    return;
                _moveApplianceCommand = value;
                OnPropertyChanged(nameof(MoveApplianceCommand));
            }
        }

        /// <summary>
        /// True when some cached zone of this site, other than the selected one, has appliances. It
        /// is recomputed on each cache refresh.
        /// </summary>
        bool _otherZonesHaveAppliances = false;
        public bool OtherZonesHaveAppliances
        {
            get
            {
                return _otherZonesHaveAppliances;
            }
            set
            {
                // An unchanged value returns early, so no change notification is raised.
                if (this._otherZonesHaveAppliances == value) return;
                SetProperty(ref _otherZonesHaveAppliances, value);
            }
        }

        public ICommand ImportAppliancesCommand
        {
            get => _importAppliancesCommand;
            set
            {
                if (Equals(_importAppliancesCommand, value))
                    return;
                _importAppliancesCommand = value;
                OnPropertyChanged(nameof(ImportAppliancesCommand));
            }
        }

        public ICommand RenameZoneCommand
        {
            get => _renameZoneCommand;
            set
            {
                if (Equals(_renameZoneCommand, value))
                    return;
                _renameZoneCommand = value;
                OnPropertyChanged(nameof(RenameZoneCommand));
            }
        }

        /// <summary>
        /// The zone being edited. It is replaced from navigation parameters and mutated in place
        /// when its appliance list is refreshed from the cache.
        /// </summary>
        private DirectZone _selectedZone;
        public DirectZone SelectedZone
        {
            get
            {
                return _selectedZone;
            }
            set
            {
                if (Equals(_selectedZone, value))
                    return;
                SetProperty(ref _selectedZone, value);
            }
        }

        /// <summary>
        /// Runs when the page is first created. When a zone is supplied, it loads the zone's
        /// appliances and then notifies bindings again. Because the method is async void,
        /// navigation does not wait for the cache read.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            if (parameters.ContainsKey("selectedZone"))
            {
                SelectedZone = parameters.GetValue<DirectZone>("selectedZone");
                await RefreshAppliancesFromCache();

                // The setter already raised a change for the new instance. Raising it again after
                // the refresh lets bindings re-read the zone, whose DirectAppliances list was just
                // replaced on that same instance.
                RaisePropertyChanged("SelectedZone");
            }
        }

        /// <summary>
        /// Called on each arrival at the page, including returns from the pages this view model
        /// navigated to.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                if (parameters.ContainsKey("selectedZone"))
                {
                    // Takes a zone handed over by the arriving navigation and re-raises
                    // SelectedZone explicitly, since the setter stays silent when the value is
                    // equal.
                    SelectedZone = parameters.GetValue<DirectZone>("selectedZone");
                    RaisePropertyChanged("SelectedZone");
                }

                // Appliances are reloaded when the returning page asks for it or after a move or
                // import was started here. The flag is then cleared, so later arrivals skip the
                // cache read.
                if (parameters.ContainsKey("refreshAppliances") || movingAppliances)
                {
                    await RefreshAppliancesFromCache();
                    movingAppliances = false;
                }
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Replaces SelectedZone.DirectAppliances with the cached copy of the same zone, sorted by
        /// FriendlyName, and recomputes OtherZonesHaveAppliances. The cache key is "Zones" followed
        /// by the site id, so site 7 reads "Zones7". Any failure, including a null SelectedZone, is
        /// logged rather than thrown.
        /// </summary>
        private async Task RefreshAppliancesFromCache()
        {
            try
            {
                Logger.LogEvent($"Executing {nameof(RefreshAppliancesFromCache)}. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}. Zone Name: {SelectedZone?.ZoneName}.");

                // A failed read, such as a missing key, becomes an empty list through Catch, so
                // the rest of the method runs with no zones.
                var zonesCache = await Akavache.JsonSerializationMixin.GetObject<List<DirectZone>>(Akavache.BlobCache.LocalMachine, $"Zones{SelectedZone.SiteId}").Catch(Observable.Return(new List<DirectZone>()));

                // Matching is by Id only. If the zone is not in the cache, its current appliance
                // list is left untouched.
                var selectedZone = zonesCache.FirstOrDefault(x => x.Id == SelectedZone.Id);

                if (selectedZone != null)
                {
                    if (selectedZone.DirectAppliances != null)
                    {
                        // Example: cached appliances named "Oven" and "Boiler" end up in the order
                        // "Boiler", "Oven".
                        var filteredAppliances = selectedZone.DirectAppliances.OrderBy(x => x.FriendlyName).ToList();
                        SelectedZone.DirectAppliances = filteredAppliances;
                    }
                    else
                    {
                        // A null cached list becomes an empty list, so later code can use Count
                        // and iterate without a null check.
                        SelectedZone.DirectAppliances = new List<DirectAppliance>();
                    }
                }
                // Example: cached zones A (selected, no appliances) and B (with appliances) give
                // true. With only A cached, or an empty cache, the result is false.
                OtherZonesHaveAppliances = zonesCache.Where(x => x.Id != SelectedZone.Id).Any(x => x.HasAppliances);
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Opens the QR scanning page to add an appliance to this site, flagged as coming from zone
        /// settings.
        /// </summary>
        async void ExecuteAddApplianceCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the add appliance button. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}. Zone Name: {SelectedZone?.ZoneName}.");

            if (CanNavigate)
            {
                // Cleared before navigating, so a second tap while the navigation is pending is
                // ignored. The finally block restores it even when navigation throws.
                CanNavigate = false;

                try
                {
                    var param = new NavigationParameters
                    {
                        {"fromZoneSettings", true},
                        {"siteId", SelectedZone.SiteId}
                    };

                    // The preference key is per user, so user id 42 gives
                    // "ShowApplianceInfoCards42". It defaults to true, so the info cards are
                    // attached only on that user's first add on this device; after that the flag
                    // is stored as false.
                    if (Preferences.Get(string.Format("ShowApplianceInfoCards{0}", ((App)Application.Current).CurrentUserId), true))
                    {
                        param.Add("cardsList", InfoCardLists.AddZoneApplianceInfoCards);
                        param.Add("showInfoCards", true);
                        // Stored before navigating, so the cards are not offered again even if the
                        // navigation then fails.
                        Preferences.Set(string.Format("ShowApplianceInfoCards{0}", ((App)Application.Current).CurrentUserId), false);
                    }

                    await NavigationService.NavigateAsync("ScanQRCodePage", param);
                }
                catch (System.Exception ex)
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
        /// Opens the help site in the device browser.
        /// </summary>
        void ExecuteNavigateToHelpCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the help button. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}. Zone Name: {SelectedZone?.ZoneName}.");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Logger.LogEvent("Launching HelpUrl in browser.");
                    // The returned task is not awaited, so CanNavigate is restored as soon as the
                    // browser launch has been started.
                    Browser.OpenAsync(new System.Uri("https://www.help-portal.example"));
                }
                catch (System.Exception ex)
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
        /// Set by the move and import commands and read and cleared in OnNavigatedTo, so returning
        /// from either page reloads appliances from the cache.
        /// </summary>
        bool movingAppliances = false;

        async void ExecuteMoveApplianceCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the move appliance button. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}. Zone Name: {SelectedZone?.ZoneName}.");

            // Set before the CanNavigate check, so it is set even when this tap does not navigate.
            movingAppliances = true;

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The page receives the zone instance itself, not a clone.
                    var param = new NavigationParameters
                    {
                        {"currentZone", SelectedZone}
                    };

                    await NavigationService.NavigateAsync("MoveAppliancesPage", param);
                }
                catch (System.Exception ex)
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
        /// Opens the import page with the current zone. Like the move command, it marks appliances
        /// for reload on return.
        /// </summary>
        async void ExecuteImportApplianceCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the move appliance button. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}. Zone Name: {SelectedZone?.ZoneName}.");

            movingAppliances = true;

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new NavigationParameters
                    {
                        {"currentZone", SelectedZone}
                    };

                    await NavigationService.NavigateAsync("ImportAppliancesPage", param);
                }
                catch (System.Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteMoveApplianceCommand));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Throws NoInternetException before any API call when the device has no internet access.
        /// Otherwise it returns the server list sorted by Order, ascending. Other API failures
        /// propagate to the caller.
        /// </summary>
        async Task<List<PredefinedZone>> GetPredefinedZonesFromServer()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                throw new NoInternetException("No internet");

            Logger.LogEvent($"Calling API to get PredefinedZones from server.");
            var predefinedZones = await _apiService.GetPredefinedZones();
            Logger.LogEvent($"Successfully returned from API. Number of predefined zones: {predefinedZones.Count}");

            return predefinedZones.OrderBy(x => x.Order).ToList();
        }

        /// <summary>
        /// Makes sure the predefined zone list is cached. It reads the "PredefinedZones" entry and
        /// calls the server only when that entry is missing or empty. Nothing is returned; callers
        /// rely on the cache being filled.
        /// </summary>
        async void GetPredefinedZones()
        {
            try
            {
                Logger.LogEvent($"Executing {nameof(GetPredefinedZones)}. Site Id: {SelectedZone.SiteId}.");

                List<PredefinedZone> predefinedZonesCache = null;

                try
                {
                    //Pulls the Zones from Cache first then calls sync. Works in Offline Mode
                    predefinedZonesCache = await Akavache.JsonSerializationMixin.GetObject<List<PredefinedZone>>(Akavache.BlobCache.LocalMachine, "PredefinedZones").Catch(Observable.Return(new List<PredefinedZone>()));

                    // An empty cached list is treated the same as a missing one, so the server is
                    // asked again.
                    if (predefinedZonesCache == null || predefinedZonesCache.Count < 1)
                    {
                        var predefinedZones = await GetPredefinedZonesFromServer();

                        // The entry expires after 24 hours; the next call after that fetches it
                        // from the server again.
                        await Akavache.RelativeTimeMixin.InsertObject(Akavache.BlobCache.LocalMachine, "PredefinedZones", predefinedZones, System.TimeSpan.FromHours(24));
                    }
                }
                catch (System.Exception ex)
                {
                    // Logs server and cache failures, including NoInternetException, so offline
                    // use continues with whatever the cache held.
                    Logger.LogException(ex);
                }
            }
            catch (System.Exception ex)
            {
                // Covers the log line above, which reads SelectedZone.SiteId and throws when no
                // zone is set.
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Opens the AddZone page with a copy of the selected zone, where the rename is made.
        /// </summary>
        async void ExecuteRenameZoneCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the rename zone button. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}. Zone Name: {SelectedZone?.ZoneName}.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // The loading indicator stays up until the AddZone navigation completes and
                    // the using block disposes it.
                    using (_dialogs.Loading(LanguageResources.Loading))
                    {
                        // Being async void, this call is not awaited, so navigation starts while
                        // the predefined zones are still being read or fetched.
                        GetPredefinedZones();
                        // The AddZone page receives the result of SelectedZone.Clone(), not the
                        // instance bound on this page.
                        var param = new NavigationParameters
                        {
                            {"selectedZone", SelectedZone.Clone() },
                        };

                        await NavigationService.NavigateAsync("AddZone", param);
                    }
                }
                catch (System.Exception ex)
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
        /// Shows a confirmation dialog through the CommonDialog page. Cancel only closes it.
        /// Confirming removes a zone with no appliances at once. A zone with appliances gets a
        /// second dialog offering to delete the appliances with the zone, or to move them to
        /// another zone first.
        /// </summary>
        async void ExecuteDeleteZoneCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the delete zone button. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}. Zone Name: {SelectedZone?.ZoneName}.");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The dialog config carries the title, the detail, an empty third argument and
                    // this method's name.
                    var config = new CommonDialogConfig(LanguageResources.DeleteZone, LanguageResources.DeleteZoneDetail, "", nameof(ExecuteDeleteZoneCommand));

                    // Button actions run later, when the user taps them on the dialog page, after
                    // this method's finally has already restored CanNavigate. Each action
                    // therefore clears and restores the flag itself.
                    var buttons = new List<DialogButton>
                    {
                        new DialogButton { ButtonText = LanguageResources.Cancel},
                        new DialogButton { ButtonText = LanguageResources.DeleteZone, IsBold = true, TextColor = Color.FromHex("#72246C"),
                            ButtonAction = async () =>
                             {
                                 CanNavigate = false;
                                 try
                                 {
                                     // HasAppliances decides whether the second dialog appears.
                                     // The appliance count only chooses between plural and
                                     // singular wording. A zone without appliances goes straight
                                     // to RemoveZone.
                                     if (SelectedZone.HasAppliances)
                                     {
                                         // Example: three appliances lead to the plural dialog;
                                         // exactly one leads to the singular dialog below.
                                         if (SelectedZone.DirectAppliances.Count > 1)
                                         {
                                             var message = _dialogMessages.DeleteAppliances_Confirmation;
                                             // NumberOfAppliances, for example 3, is substituted
                                             // into the localized detail format.
                                             message.Detail = string.Format(LanguageResources.DeletingAppliancesDetail, SelectedZone.NumberOfAppliances).ToString();
                                             var configMultiple = new CommonDialogConfig(message.Title, message.Detail, "", nameof(ExecuteDeleteZoneCommand));

                                             var buttonsMultiple = new List<DialogButton>
                                     {
                                         new DialogButton { ButtonText = LanguageResources.DeleteProducts, ButtonAction = async () =>
                                             {
                                                 // Deletes the zone together with its appliances
                                                 // through RemoveZone.
                                                 await RemoveZone(SelectedZone);
                                             }},
                                         new DialogButton { ButtonText = LanguageResources.Move, IsBold = true, TextColor = Color.FromHex("#72246C"), ButtonAction = async () =>
                                              {
                                                  CanNavigate = false;
                                                  try
                                                  {
                                                      // Collects the id of each appliance in the zone, in
                                                      // list order, for the zone picker.
                                                      var applianceIds = new List<string>();
                                                      foreach (var appliance in SelectedZone.DirectAppliances)
                                                      {
                                                          applianceIds.Add(appliance.Id);
                                                      }

                                                      // SelectZone opens in DeleteZone mode with the
                                                      // appliance ids and the id of the zone being
                                                      // deleted.
                                                      var param = new NavigationParameters
                                                       {
                                                           {"siteId", SelectedZone.SiteId},
                                                           {"selectZoneMode", SelectZoneMode.DeleteZone },
                                                           {"selectedAppliances", applianceIds },
                                                           {"currentZoneId", SelectedZone.Id}
                                                       };

                                                      await NavigationService.NavigateAsync("SelectZone", param);
                                                  }
                                                  finally
                                                  {
                                                      CanNavigate = true;
                                                  }
                                              }}
                                     };
                                             configMultiple.Buttons = buttonsMultiple;

                                             var paramMultiple = new NavigationParameters
                                            {
                                                {"commonDialogConfig", configMultiple}
                                            };

                                             await NavigationService.NavigateAsync("CommonDialog", paramMultiple);
                                         }
                                         else
                                         {
                                             // CloseWhenBackgroundIsClicked = false keeps this
                                             // dialog open until one of its buttons is tapped.
                                             var configSingle = new CommonDialogConfig(LanguageResources.RemoveThisZone, LanguageResources.DeletingAppliancesSingleDetail, "", nameof(ExecuteDeleteZoneCommand)) { CloseWhenBackgroundIsClicked = false };

                                             // Offers the same two choices as the plural dialog,
                                             // with singular button text.
                                             var buttonsSingle = new List<DialogButton>
                                     {
                                         new DialogButton { ButtonText = LanguageResources.DeleteProduct, ButtonAction = async () =>
                                             {
                                                 await RemoveZone(SelectedZone);
                                             }},
                                         new DialogButton { ButtonText = LanguageResources.Move, IsBold = true, TextColor = Color.FromHex("#72246C"), ButtonAction = async () =>
                                              {
                                                  CanNavigate = false;
                                                  try
                                                  {
                                                      var applianceIds = new List<string>();
                                                      foreach (var appliance in SelectedZone.DirectAppliances)
                                                      {
                                                          applianceIds.Add(appliance.Id);
                                                      }

                                                      var param = new NavigationParameters
                                {
                                    {"siteId", SelectedZone.SiteId},
                                    {"selectZoneMode", SelectZoneMode.DeleteZone },
                                    {"selectedAppliances", applianceIds },
                                    {"currentZoneId", SelectedZone.Id}
                                };

                                                      await NavigationService.NavigateAsync("SelectZone", param);
                                                  }
                                                  finally
                                                  {
                                                      CanNavigate = true;
                                                  }
                                              }}
                                     };
                                             configSingle.Buttons = buttonsSingle;

                                             var paramSingle = new NavigationParameters
                                            {
                                                {"commonDialogConfig", configSingle}
                                            };

                                             await NavigationService.NavigateAsync("CommonDialog", paramSingle);
                                         }
                                     }
                                     else
                                         await RemoveZone(SelectedZone);
                                 }
                                 finally
                                 {
                                     CanNavigate = true;
                                 }
                             }}
                    };

                    config.Buttons = buttons;

                    var param1 = new NavigationParameters
                    {
                        {"commonDialogConfig", config}
                    };

                    // Pushes the first confirmation dialog; nothing is deleted until a button on
                    // it is tapped.
                    await NavigationService.NavigateAsync("CommonDialog", param1);
                }
                catch (System.Exception ex)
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
        /// The command parameter carries the mode as a number. Convert.ToInt32 turns a null
        /// parameter into 0 and throws FormatException for a non-numeric string, which is caught
        /// and logged.
        /// </summary>
        async void ExecuteSetZoneTemperatureCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var mode = System.Convert.ToInt32(obj);
                    Logger.LogEvent($"User has pressed the set zone temperature button. Mode: {(UpdateTemperatureMode)mode}. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}. Zone Name: {SelectedZone?.ZoneName}.", nameof(ExecuteMoveApplianceCommand));

                    // Only Heat and Cool open SetZoneTemperaturePage. Any other value does
                    // nothing, and CanNavigate is still restored in finally.
                    switch (mode)
                    {
                        case (int)UpdateTemperatureMode.Heat:
                        case (int)UpdateTemperatureMode.Cool:
                            // The page gets the mode as an UpdateTemperatureMode value, along with
                            // the zone instance.
                            var param = new NavigationParameters
                        {
                            {"updateTemperatureMode", (UpdateTemperatureMode)mode},
                            {"selectedZone", SelectedZone},
                        };

                            await NavigationService.NavigateAsync("SetZoneTemperaturePage", param);
                            break;
                    }

                }
            catch (System.Exception ex)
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
        /// Goes back to the previous page and passes along the selected zone, including any
        /// appliance list refreshed here.
        /// </summary>
        async void BackToZonePage(object obj)
        {
            Logger.LogEvent($"User has pressed the back to zone page button. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}. Zone Name: {SelectedZone?.ZoneName}.");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new NavigationParameters
                    {
                        {"selectedZone", SelectedZone}
                    };

                    await NavigationService.GoBackAsync(param);
                }
                catch (System.Exception ex)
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
        /// Deletes the zone on the server and then from the cached zone list for its site. It then
        /// shows a toast, announces the deletion to a screen reader when accessibility is on, and
        /// returns to the root page. Errors go to HandleError with the delete-zone error message.
        /// </summary>
        async Task RemoveZone(DirectZone zoneToRemove)
        {
            try
            {
                // The guard checks SelectedZone, while the request uses zoneToRemove. Every caller
                // in this class passes SelectedZone, so the two are the same instance.
                if (SelectedZone != null)
                {
                    // Without internet only a toast is shown. No API call is made and the cache is
                    // left unchanged.
                    if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    {
                        Xamarin.Forms.DependencyService.Get<MobileControls.Common.DependancyService.IToast>().ShowToast(LanguageResources.NoInternetTitle, ToastDuration.Short);
                        return;
                    }

                    // The loading indicator covers the API call, the cache update and the
                    // navigation back to the root page.
                    using (_dialogs.Loading(LanguageResources.Deleting))
                    {
                        Logger.LogEvent($"Calling API to delete zone. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}. Zone Name: {SelectedZone?.ZoneName}.");

                        await _apiService.DeleteZone(new DeleteDirectZoneRequest
                        {
                            Id = zoneToRemove.Id,
                            SiteId = zoneToRemove.SiteId
                        });

                        Logger.LogEvent($"Successfully returned from API - zone deleted. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}. Zone Name: {SelectedZone?.ZoneName}.");

                        // The cached list is read only after the server call returns, so a failed
                        // delete throws before the cache is touched.
                        var zonesMasterListFromBackground = await Akavache.JsonSerializationMixin.GetObject<List<DirectZone>>(Akavache.BlobCache.LocalMachine, $"Zones{zoneToRemove.SiteId}").Catch(Observable.Return(new List<DirectZone>()));

                        // Example: cached zones A, B and C, with B removed, are stored back as A
                        // and C. A failed read yields an empty list, and that empty list is then
                        // written.
                        var newTotalZoneList = zonesMasterListFromBackground.ToList().Where(x => x.Id != zoneToRemove.Id).ToList();

                        //Add the current list of zones to cache
                        await Akavache.JsonSerializationMixin.InsertObject(Akavache.BlobCache.LocalMachine, $"Zones{zoneToRemove.SiteId}", newTotalZoneList);
                        
                        Logger.LogEvent("Local storage updated successfully- going back to root.");

                        Xamarin.Forms.DependencyService.Get<MobileControls.Common.DependancyService.IToast>().ShowToast(LanguageResources.ZoneWasRemoved, ToastDuration.Short);
                        // The spoken text is the zone name followed by the localized word for
                        // deleted.
                        if (IsAccessbilityEnabled)
                            Xamarin.Forms.DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{SelectedZone.ZoneName} {ScreenReaderLanguageResources.Deleted}");

                        // Passes reloadTab = true to the root page along with the navigation back
                        // to it.
                        await NavigationService.GoBackToRootAsync(new NavigationParameters { { "reloadTab", true } });
                    }
                }
                else
                    Logger.LogEvent("Could not delete zone.  SelectedZone is null.");
            }
            catch (System.Exception ex)
            {
                // Any exception from the API, the cache or navigation ends here and is handed to
                // HandleError.
                HandleError(ex, nameof(RemoveZone), "ZoneSettingsPage", message: _dialogMessages.DeleteZone_Error);
            }
        }

    }
}
