/*
 * Walks the user through the Bluetooth checks that come before connecting to an appliance, for
 * both adding and editing one. Initialize keeps the appliance data and page mode from the
 * navigation parameters, and the Next command then checks Bluetooth permission, Bluetooth state
 * and, where needed, location services and location permission. Only when every check passes does
 * it open ConnectingToAppliancePage, passing on the stored data. OnNavigatedTo shows the outcome
 * of a failed connection when that page returns. CanNavigate is cleared around each command and
 * dialog so that repeated taps cannot start overlapping navigations.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using TorreVia.Common.Constants;
using TorreVia.Common.DependancyService;
using TorreVia.Model;
using TorreVia.Resx;
using MobileControls.Common.DependancyService;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    /// <summary>
    /// Holds the page mode and the appliance data taken from navigation, and adds a Bluetooth state
    /// handler only when the state is not yet known.
    /// </summary>
    public class AddEditApplianceBleViewModel : BaseViewModel
    {
        #region private variables
        /// <summary>
        /// Supplies the dialog message objects. On iOS the Detail of BLEPleaseEnableBluetooth is
        /// set on the object this property returns before it is shown.
        /// </summary>
        private readonly DialogMessages _dialogMessages;
        private string _title;
        private AddApplianceRequest _addApplianceRequest;
        private DirectAppliance _directAppliance;
        /// <summary>
        /// Starts as AddAppliance and changes only when Initialize receives a pageType without a
        /// goBack key. The close and connect paths branch on it.
        /// </summary>
        private AddEditApplianceBlePageType _pageType = AddEditApplianceBlePageType.AddAppliance;
        /// <summary>
        /// Used only in log messages. If both appliance and addApplianceRequest are passed, the
        /// appliance Id wins because Initialize reads it second.
        /// </summary>
        private string _applianceId;
        /// <summary>
        /// Set to true in CheckBluetooth when BluetoothStateChanged is attached, so that
        /// OnNavigatedFrom detaches it only when it was attached.
        /// </summary>
        private bool _clearHandlers;
        private ICommand _closeCommand;
        private ICommand _nextCommand;
        #endregion

        /// <summary>
        /// Both commands are created once here. Their handlers check and set CanNavigate, so a
        /// second tap while one is running does nothing.
        /// </summary>
        public AddEditApplianceBleViewModel(INavigationService navigationService, DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;

            CloseCommand = new Command(ExecuteCloseCommand);
            NextCommand = new Command(ExecuteNextCommand);
        }

        #region public properties

        public ICommand CloseCommand
        {
            get { return _closeCommand; }
            set
            {
                if (Equals(_closeCommand, value))
                {
                    return;
                }

                _closeCommand = value;
                OnPropertyChanged(nameof(CloseCommand));
            }
        }

        public ICommand NextCommand
        {
            get { return _nextCommand; }
            set
            {
                if (Equals(_nextCommand, value))
                {
                    return;
                }

                _nextCommand = value;
                OnPropertyChanged(nameof(NextCommand));
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                // Skips SetProperty when the text is equal under an ordinal comparison, so no
                // change notification is raised for a title that did not change.
                if (string.Equals(_title, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetProperty(ref _title, value, nameof(Title));
            }
        }

        #endregion

        #region protected methods

        /// <summary>
        /// Reads whichever of the known keys are present. A missing key leaves the earlier field
        /// value in place, and any exception is only logged, so Title may stay unset.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            try
            {
                if (parameters.ContainsKey("addApplianceRequest"))
                {
                    _addApplianceRequest = parameters.GetValue<AddApplianceRequest>("addApplianceRequest");
                    _applianceId = _addApplianceRequest?.Id;
                }
                if (parameters.ContainsKey("appliance"))
                {
                    _directAppliance = parameters.GetValue<DirectAppliance>("appliance");
                    _applianceId = _directAppliance?.Id;
                }
                // A goBack key means the page is being returned to, so the page type chosen on
                // first entry is kept even when pageType is also passed.
                if (!parameters.ContainsKey("goBack") && parameters.ContainsKey("pageType"))
                {
                    _pageType = parameters.GetValue<AddEditApplianceBlePageType>("pageType");
                }

                Title = LanguageResources.CheckBluetoothStatus;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(Initialize), nameof(AddEditApplianceBleViewModel), "");
            }
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                // if we come back to the page then close the BLE connection if open
                if (parameters.ContainsKey("closeBLEConnection") && parameters.GetValue<bool>("closeBLEConnection") == true)
                {
                    // Runs before any result dialog is shown, so a connection left open by the
                    // page that was returned from is closed first.
                    await CloseActiveBleConnectionsIfAny(true);
                }

                if (parameters.ContainsKey("connectionResult"))
                {
                    var connectionResult = parameters.GetValue<ConnectToApplianceResult>("connectionResult");
                    try
                    {
                        //stop tapping on button
                        CanNavigate = false;
                        // Picks the message from the result returned by the connecting page. Each
                        // Bluetooth-off, timeout or scan-start result has its own dialog, a
                        // bonding error gets a separate page, and every other value gets the
                        // generic BLE error.
                        switch (connectionResult)
                        {
                            case ConnectToApplianceResult.BLEIsNotTurnedOn:
                                var message = _dialogMessages.BLEPleaseEnableBluetooth;
                                if (Device.RuntimePlatform == Device.iOS)
                                {
                                    message.Detail = LanguageResources.TurnOnYourBluetoothDetailIos;
                                }
                                await ShowSimpleDialogMessage(message);
                                break;
                            case ConnectToApplianceResult.BLEScanTimeout:
                                await ShowSimpleDialogMessage(_dialogMessages.ErrorBLETimeout);
                                break;
                            case ConnectToApplianceResult.BLEStartScanError:
                                await ShowSimpleDialogMessage(_dialogMessages.ErrorBLEStartScanError);
                                break;
                            case ConnectToApplianceResult.BLEBondingError:
                                // The bonding error is the only case that opens a page of its own
                                // rather than a simple dialog.
                                await NavigationService.NavigateAsync("DialogApplianceBleConnectionError");
                                break;
                            default:
                                await ShowSimpleDialogMessage(_dialogMessages.ErrorBLE);
                                break;
                        }
                    }
                    finally
                    {
                        CanNavigate = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedTo), nameof(AddEditApplianceBleViewModel), "");
            }
        }
        /// <summary>
        /// Any exception raised while detaching the handler is swallowed, so leaving the page never
        /// fails because of it.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            try
            {
                if (_clearHandlers && CrossBluetoothLE.Current.Adapter != null)
                {
                    CrossBluetoothLE.Current.StateChanged -= BluetoothStateChanged;
                }
            }
            catch
            {

            }
        }
        #endregion

        #region private methods

        /// <summary>
        /// Completes at once when the state is already known. For Unknown it waits for the next
        /// StateChanged event and then completes with the new state from that event.
        /// </summary>
        private static Task<BluetoothState> GetBluetoothState(IBluetoothLE ble)
        {
            var tcs = new TaskCompletionSource<BluetoothState>();
            if (ble.State != BluetoothState.Unknown)
            {
                tcs.SetResult(ble.State);
            }
            else
            {
                // Set to null first so the lambda can refer to itself. It detaches itself before
                // SetResult, so a later event cannot complete the same task a second time.
                EventHandler<BluetoothStateChangedArgs> handler = null;
                handler = (o, e) =>
                {
                    CrossBluetoothLE.Current.StateChanged -= handler;
                    tcs.SetResult(e.NewState);
                };
                CrossBluetoothLE.Current.StateChanged += handler;
            }
            return tcs.Task;
        }

        /// <summary>
        /// In add mode it asks the user to confirm before leaving. In edit mode it goes straight
        /// back one page.
        /// </summary>
        private async void ExecuteCloseCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (_pageType == AddEditApplianceBlePageType.AddAppliance)
                    {
                        var config = new CommonDialogConfig(LanguageResources.AreYouSureTitle, LanguageResources.AreYouSureYouWantToCancel, "", "ExecuteCloseCommand");
                        var buttons = new List<DialogButton>()
                    {
                        new DialogButton() {ButtonText = LanguageResources.No}, new DialogButton()
                        {
                            ButtonText = LanguageResources.Yes,
                            IsBold = true,
                            TextColor = Color.FromHex("#72246C"),
                            ButtonAction = async () =>
                            {
                                // This action runs later, when the dialog button is tapped, after
                                // the outer finally has already set CanNavigate back to true, so
                                // it blocks taps again for its own navigation.
                                CanNavigate = false;
                                try
                                {
                                    await Task.Delay(100);
                                    Logger.LogEvent("Navigating back to root from AddEditApplianceBleViewModel.", nameof(OnNavigatedTo), nameof(AddEditApplianceBleViewModel));
                                    // Returns to the root page with reloadTab set to true so that
                                    // page can refresh. The No button has no action and only
                                    // closes the dialog.
                                    await NavigationService.GoBackToRootAsync(new NavigationParameters { { "reloadTab", true } });
                                }
                                finally
                                {
                                    CanNavigate = true;
                                }
                            }
                        }
                    };
                        config.Buttons = buttons;

                        var param = new NavigationParameters { { "commonDialogConfig", config } };

                        // CanNavigate is reset by the finally once this navigation completes,
                        // which may be before the user has answered the dialog.
                        await NavigationService.NavigateAsync("CommonDialog", param);
                    }
                    else
                    {
                        await NavigationService.GoBackAsync();
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Exceptions from the whole check chain are logged here, and CanNavigate is always
        /// restored so the user can tap Next again.
        /// </summary>
        private async void ExecuteNextCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await CheckBluetooth();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteNextCommand), nameof(AddEditApplianceBleViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Denied permission is treated the same as Bluetooth being off. A state that is neither On
        /// nor Off starts no connection now and leaves the next step to BluetoothStateChanged.
        /// </summary>
        private async Task CheckBluetooth()
        {
            var bluetooth = DependencyService.Get<IBluetoothExtension>();
            var permissionStatus = await bluetooth.RequestPermissionAsync();
            if (permissionStatus == PermissionStatus.Granted)
            {
                var state = await GetBluetoothState(CrossBluetoothLE.Current);
                if (state == Plugin.BLE.Abstractions.Contracts.BluetoothState.Off)
                {
                    Logger.LogEvent("Bluetooth is off.  Appliance ID: " + _applianceId + ".", nameof(CheckBluetooth), typeof(AddEditApplianceBleViewModel).ToString());
                    await BluetoothIsOff();
                }
                else if (state == Plugin.BLE.Abstractions.Contracts.BluetoothState.On)
                {
                    Logger.LogEvent("Bluetooth is on.  Appliance ID: " + _applianceId + ".", nameof(CheckBluetooth), typeof(AddEditApplianceBleViewModel).ToString());
                    await BluetoothIsOn();
                }
                else
                {
                    // Removing the handler before adding it keeps exactly one subscription, even
                    // when Next is tapped several times while the state stays unresolved.
                    CrossBluetoothLE.Current.StateChanged -= BluetoothStateChanged;
                    CrossBluetoothLE.Current.StateChanged += BluetoothStateChanged;
                    _clearHandlers = true; // only wire up and clear handlers if we are OnNavigatedFrom this page
                }
            }
            else
            {
                Logger.LogEvent("Permission for bluetooth is denied.  Appliance ID: " + _applianceId + ".", nameof(CheckBluetooth), typeof(AddEditApplianceBleViewModel).ToString());
                await BluetoothIsOff();
            }
        }

        /// <summary>
        /// Only On and Off are handled, and the handler stays attached, so each later On or Off
        /// change while this page is open runs the checks again.
        /// </summary>
        private async void BluetoothStateChanged(object sender, BluetoothStateChangedArgs e)
        {
            switch (e.NewState)
            {
                case BluetoothState.Off:
                    Logger.LogEvent("Bluetooth is off.  Appliance ID: " + _applianceId + ".", nameof(BluetoothStateChanged), typeof(AddEditApplianceBleViewModel).ToString());
                    await BluetoothIsOff();
                    break;
                case BluetoothState.On:
                    Logger.LogEvent("Bluetooth is on.  Appliance ID: " + _applianceId + ".", nameof(BluetoothStateChanged), typeof(AddEditApplianceBleViewModel).ToString());
                    await BluetoothIsOn();
                    break;
            }
        }

        /// <summary>
        /// On iOS below version 13 it connects without any location checks. On iOS 13 and later and
        /// on other platforms, location services must be enabled and location permission granted
        /// first.
        /// </summary>
        private async Task BluetoothIsOn()
        {
            try
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    if (DeviceInfo.Version < new Version(13, 0)) // ios 12 or less no location needed
                    {
                        await ConnectToAppliance();
                        return;
                    }
                }

                //ios 13 or above, or other platforms
                if (DependencyService.Get<ILocationService>().IsGlobalLocationServiceEnabled())
                {
                    var permissionStatus = await PermissionsExtension.CheckAndRequestLocationPermission(true);

                    if (permissionStatus == PermissionStatus.Granted)
                    {
                        await ConnectToAppliance();
                    }
                    else
                    {
                        // The user must pick Not now or Settings, because tapping outside the
                        // dialog does not close it. Settings only opens the app settings page, so
                        // the user has to tap Next again afterwards.
                        var config = new CommonDialogConfig(LanguageResources.AllowLocationAccess, 
                            LanguageResources.EnableLocationServicesDetailAddAppliance, "", "BluetoothIsOn")
                        {
                            CloseWhenBackgroundIsClicked = false
                        };
                        var buttons = new List<DialogButton>()
                        {
                            new DialogButton() {ButtonText = LanguageResources.NotNow}, new DialogButton()
                            {
                                ButtonText = LanguageResources.Settings, IsBold = true, TextColor = Color.FromHex("#72246C"),
                                ButtonAction = () =>
                                {
                                    DependencyService.Get<IAppSettings>().OpenAppSettings();
                                    return Task.CompletedTask;
                                }
                            }
                        };
                        config.Buttons = buttons;

                        var param = new NavigationParameters { { "commonDialogConfig", config } };

                        await NavigationService.NavigateAsync("CommonDialog", param);
                    }
                }
                else
                {
                    // No connection is started here. After enabling location services, the user
                    // has to run the Next command again.
                    DependencyService.Get<ILocationService>().EnableLocationService();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(BluetoothIsOn), typeof(AddEditApplianceBleViewModel).ToString());
            }
        }

        /// <summary>
        /// Exceptions are logged and not thrown again, so callers go on as if the dialog had been
        /// shown.
        /// </summary>
        private async Task BluetoothIsOff()
        {
            try
            {
                Logger.LogEvent("Bluetooth is off. ApplianceId: " + _applianceId + ".", nameof(BluetoothIsOff), typeof(AddEditApplianceBleViewModel).ToString());
                var message = _dialogMessages.BLEPleaseEnableBluetooth;
                if (Device.RuntimePlatform == Device.iOS)
                {
                    message.Detail = LanguageResources.TurnOnYourBluetoothDetailIos;
                }
                await ShowSimpleDialogMessage(message);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(BluetoothIsOff), typeof(AddEditApplianceBleViewModel).ToString());
            }
        }


        /// <summary>
        /// The two page modes send different data. Add sends the request and its BLEIdentifier, so
        /// _addApplianceRequest must be set, while edit sends the stored DirectAppliance.
        /// </summary>
        private async Task ConnectToAppliance()
        {
            Logger.LogEvent(
                "User has pressed the next button - starting BLE connection.", nameof(ExecuteNextCommand), nameof(AddEditApplianceBleViewModel));
            // EditAppliance maps to ExistingSSID and every other page type maps to
            // AddNewAppliance. For example, a page opened with pageType AddAppliance navigates
            // with AddNewAppliance and the request's BLEIdentifier.
            var connectiontype = _pageType == AddEditApplianceBlePageType.EditAppliance ? ConnectToApplianceDialogType.ExistingSSID : ConnectToApplianceDialogType.AddNewAppliance;
            NavigationParameters param;
            if (_pageType == AddEditApplianceBlePageType.AddAppliance)
            {
                param = new NavigationParameters
                {
                    {"connectToApplianceDialogType", connectiontype},
                    {"pageType", _pageType},
                    {"addApplianceRequest", _addApplianceRequest},
                    {"bleIdentifier", _addApplianceRequest.BLEIdentifier},
                };
            }
            else
            {
                param = new NavigationParameters
                {
                    {"connectToApplianceDialogType", connectiontype},
                    {"pageType", _pageType},
                    {"appliance", _directAppliance},
                };
            }

            await NavigationService.NavigateAsync("ConnectingToAppliancePage", param);
        }
        #endregion
    }
}
