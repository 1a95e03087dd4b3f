/*
 * Backs a settings screen for one appliance, which receives the appliance and its zone as
 * navigation parameters and offers commands to go back, change Wi-Fi, rename, move to another zone
 * or delete it. Each command checks CanNavigate, clears it while it runs and restores it in a
 * finally block, so a repeated tap during a navigation is ignored. Deleting opens a confirmation
 * dialog page whose confirm button runs RemoveAppliance. That method calls the API, removes the
 * appliance from the locally cached zone list and goes back with refreshAppliances. When a page
 * returns here with updatedProduct, productChanged is set and the back command asks the previous
 * page to refresh; a returned selectedZone is passed straight back one more level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using TorreVia.Common.Constants;
using TorreVia.Interfaces;
using TorreVia.Model;
using TorreVia.Resx;
using MobileControls.Common;
using MobileControls.Common.DependancyService;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Prism.Navigation;
using Akavache;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using TorreVia.Common.DependancyService;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Windows.Input;
using Acr.UserDialogs;

namespace TorreVia.ViewModels
{
    public class ApplianceSettingsPageViewModel : BaseViewModel
    {
        private readonly DialogMessages _dialogMessages;
        private readonly IApiService _apiService;
        private DirectAppliance _selectedAppliance;
        /// <summary>
        /// Set only in OnNavigatedTo when an updated product arrives and read by the back command.
        /// Nothing in this class clears it, so once true it stays true for this view model's
        /// lifetime.
        /// </summary>
        private bool productChanged;
        private DirectZone _applianceZone;

        public DirectAppliance SelectedAppliance
        {
            get => _selectedAppliance;
            set
            {
                // When the new value equals the stored one, SetProperty is skipped and no change
                // notification is raised.
                if (Equals(_selectedAppliance, value))
                    return;

                SetProperty(ref _selectedAppliance, value);
            }
        }

        public DirectZone ApplianceZone
        {
            get => _applianceZone;
            set
            {
                if (Equals(_applianceZone, value))
                    return;

                SetProperty(ref _applianceZone, value);
            }
        }

        public ApplianceSettingsPageViewModel(INavigationService navigationService, DialogMessages dialogMessages,
            IApiService apiService) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            
            _apiService = apiService;

            // The back command binds the async void method directly, while the other four wrap
            // their Task-returning methods in async lambdas.
            BackButtonCommand = new Command(ExecuteBackCommand);
            ChangeWifiSettingsCommand = new Command(async () =>
            {
                await ExecuteChangeWifiCommand();
            });
            RenameApplianceCommand = new Command(async () =>
            {
                await ExecuteRenameApplianceCommand();
            });
            ChangeZoneCommand = new Command(async () =>
            {
                await ExecuteChangeZoneCommand();
            });

            DeleteProductCommand = new Command(async () =>
            {
                await ExecuteDeleteProductCommand();
            });
        }

        public ICommand BackButtonCommand { get; private set; }
        public ICommand ChangeWifiSettingsCommand { get; private set; }
        public ICommand RenameApplianceCommand { get; private set; }
        public ICommand ChangeZoneCommand { get; private set; }
        public ICommand DeleteProductCommand { get; private set; }

        /// <summary>
        /// A key that is absent leaves its property unchanged, which is null on first use. The
        /// commands read ApplianceZone.SiteId, so without applianceZone they throw inside their try
        /// blocks and only log the exception.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            if (parameters.ContainsKey("selectedAppliance"))
            {
                SelectedAppliance = parameters.GetValue<DirectAppliance>("selectedAppliance");
            }

            if (parameters.ContainsKey("applianceZone"))
            {
                ApplianceZone = parameters.GetValue<DirectZone>("applianceZone");
            }
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // A returning page that edited the appliance replaces SelectedAppliance, and the flag
            // makes the later back navigation request a refresh.
            if (parameters.ContainsKey("updatedProduct"))
            {
                SelectedAppliance = parameters.GetValue<DirectAppliance>("updatedProduct");
                productChanged = true;
            }

            // The zone chosen on a returning page is not used here; it is copied into a fresh
            // parameter set and sent back to the previous page.
            if (parameters.ContainsKey("selectedZone"))
            {
                var selectedZone = parameters.GetValue<DirectZone>("selectedZone");

                var param = new NavigationParameters {
                    { "selectedZone", selectedZone }     // Pass selected zone ID
                };

                await Task.Delay(100);

                await NavigationService.GoBackAsync(param);
            }
        }

        private async void ExecuteBackCommand(object obj)
        {
            // The null-conditional operators let this log line run even when Initialize received
            // neither parameter.
            Logger.LogEvent($"User has pressed the back button. Site Id: {ApplianceZone?.SiteId}. Appliance Id: {SelectedAppliance?.Id}.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Clears the zone id held by the logger before leaving the page.
                    Logger.CurrentSelectedZoneId = string.Empty;

                    Logger.LogEvent("Navigating back from ApplianceSettingsPage.");

                    var param = new NavigationParameters();

                    // With no change recorded, the previous page receives an empty parameter set
                    // and is not asked to refresh.
                    if (productChanged)
                    {
                        param.Add("refreshAppliances", true);
                    }

                    await NavigationService.GoBackAsync(param);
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

        private async Task ExecuteChangeWifiCommand()
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Stores the appliance's identifying fields, the site id from the zone and a
                    // false ownership-transfer flag in the in-memory cache under the key
                    // AddApplianceRequest. That cache does not persist across app restarts.
                    await BlobCache.InMemory.InsertObject("AddApplianceRequest", new AddApplianceRequest
                    {
                        TakeOwnershipFromCurrentPrimaryUser = false,
                        ApplianceFriendlyName = SelectedAppliance.FriendlyName,
                        BLEIdentifier = SelectedAppliance.BLEIdentifier,
                        Id = SelectedAppliance.Id,
                        SecurityCode = SelectedAppliance.SecurityCode,
                        ZoneId = SelectedAppliance.ZoneId,
                        SiteId = ApplianceZone.SiteId,
                        ProductModelName = SelectedAppliance.ProductModelName
                    });

                    var param = new NavigationParameters();

                    // Opens the shared add/edit page in its edit mode, passing the site and the
                    // appliance object as well as the cached request.
                    param.Add("pageType", AddEditApplianceBlePageType.EditAppliance);
                    param.Add("siteId", ApplianceZone.SiteId);

                    param.Add("appliance", SelectedAppliance);

                    await ((INavigationService)NavigationService).NavigateAsync("AddEditApplianceBle", param);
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

        private async Task ExecuteRenameApplianceCommand()
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // The rename page receives the result of Clone instead of the
                    // SelectedAppliance instance, together with the site id.
                    var param = new NavigationParameters {
                        { "selectedAppliance", MobileControls.Common.Utils.JsonCloneExtension.Clone<DirectAppliance>(SelectedAppliance) },
                        { "siteId", ApplianceZone.SiteId }
                    };

                    await NavigationService.NavigateAsync("RenameAppliance", param);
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

        private async Task ExecuteChangeZoneCommand()
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // The zone picker gets a one-item list holding this appliance's id and the
                    // zone it is in now, in the mode for moving a single appliance.
                    var param = new NavigationParameters {
                        { "siteId", ApplianceZone.SiteId },
                        { "selectZoneMode", SelectZoneMode.MoveSingleAppliance },
                        { "selectedAppliances", new List<string> { SelectedAppliance.Id } },
                        { "currentZoneId", ApplianceZone.Id }
                    };

                    await NavigationService.NavigateAsync("SelectZone", param);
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

        private async Task ExecuteDeleteProductCommand()
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // The confirmation is a page reached by navigation and configured through
                    // CommonDialogConfig; the last argument names this command.
                    var config = new CommonDialogConfig(LanguageResources.RemoveProduct, LanguageResources.DeleteApplianceDetail, "", "ExecuteDeleteProductCommand");

                    var buttons = new List<DialogButton> {
                        new DialogButton()
                        {
                            // The Cancel button has no ButtonAction, so tapping it runs nothing
                            // here.
                            ButtonText = LanguageResources.Cancel,
                        },
                        new DialogButton()
                        {
                            ButtonText = LanguageResources.YesDelete,
                            IsBold = true,
                            TextColor = Color.FromHex("#72246C"),
                            ButtonAction = async () => {
                                // This action runs when the confirm button is tapped, apart from
                                // the surrounding try/finally, so it clears and restores
                                // CanNavigate itself around RemoveAppliance.
                                CanNavigate = false;

                                try
                                {
                                    await RemoveAppliance();
                                }
                                finally
                                {
                                    CanNavigate = true;
                                }
                            }
                        },
                    };

                    config.Buttons = buttons;

                    var param1 = new NavigationParameters {
                        { "commonDialogConfig", config }
                    };

                    await NavigationService.NavigateAsync("CommonDialog", param1);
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

        private async Task RemoveAppliance()
        {
            // Declared outside the inner try so that block's finally can dispose it; it stays null
            // when the method returns before the loading dialog is shown.
            IProgressDialog progressDialog = null;

            try
            {
                // With no appliance selected, the method returns without any message.
                if (SelectedAppliance == null)
                    return;

                // When the device has no internet access, a toast is shown and no API call or
                // cache change is made.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    DependencyService.Get<IToast>().ShowToast(LanguageResources.NoInternetTitle, ToastDuration.Short, "#D7324F", ToastLocation.Bottom);
                    return;
                }

                progressDialog = _dialogs.Loading(LanguageResources.Deleting);

                try
                {
                    var request = new DirectApplianceParameter
                    {
                        SiteId = ApplianceZone.SiteId,
                        Id = SelectedAppliance.Id,
                        DirectAppliance = new DirectAppliance
                        {
                            Id = SelectedAppliance.Id
                        }
                    };

                    Logger.LogEvent($"Calling API to delete appliance from zone.  Appliance Id: {SelectedAppliance?.Id}.  Zone Id: {ApplianceZone?.Id}.  Site Id: {ApplianceZone.SiteId}");

                    // If this call throws, the cache is left alone and there is no navigation. The
                    // inner finally closes the loading dialog, then the outer catch passes the
                    // exception to HandleError.
                    await _apiService.DeleteAppliance(request);

                    Logger.LogEvent($"Appliance removed from zone - updating cache.  Appliance Id: {SelectedAppliance?.Id}");

                    // Catch replaces a missing key or a failed read with an empty list, so the
                    // lookup below finds no zone instead of throwing.
                    var zones = await BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{ApplianceZone.SiteId}")
                        .Catch(Observable.Return(new List<DirectZone>()));

                    // This is null when the cached list is empty or does not hold this zone. The
                    // cache is then left as it is and the step goes on, since the service call has
                    // already succeeded.
                    var zone = zones?.FirstOrDefault(x => x.Id == ApplianceZone.Id);

                    if (zone != null)
                    {
                        // Example: a cached zone holding appliances A, B and C with B deleted
                        // becomes A and C. The whole site list is then written back under the same
                        // Zones-plus-site-id key.
                        zone.DirectAppliances = zone.DirectAppliances.Where(x => x.Id != SelectedAppliance.Id).ToList();

                        await BlobCache.LocalMachine.InsertObject($"Zones{ApplianceZone.SiteId}", zones);
                    }

                    // Screen-reader users hear the appliance's friendly name followed by the
                    // localized word for deleted.
                    if (IsAccessbilityEnabled)
                    {
                        DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{SelectedAppliance.FriendlyName} {ScreenReaderLanguageResources.Deleted}");
                    }

                    var param = new NavigationParameters {
                        { "refreshAppliances", true }
                    };

                    DependencyService.Get<IToast>().ShowToast(LanguageResources.ProductWasRemoved, ToastDuration.Short, "#D7324F", ToastLocation.Bottom);

                    // The previous page is told to refresh its appliances, because the server and
                    // the cache no longer hold this one.
                    await NavigationService.GoBackAsync(param);
                }
                finally
                {
                    progressDialog?.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Failures from the checks, the API call, the cache or the navigation all reach
                // HandleError with the delete-appliance error message and the site id.
                HandleError(ex, nameof(RemoveAppliance), nameof(ZoneOverviewPageViewModel), _dialogMessages.DeleteAppliance_Error, ApplianceZone.SiteId);
            }
        }
    }
}
