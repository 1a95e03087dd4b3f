/*
 * Finds a Bluetooth LE appliance whose device name equals the identifier taken from navigation
 * parameters, pairs with it, and leaves the page with an outcome. Initialize stores the request or
 * appliance and the page type. OnNavigatedTo then starts StartScanningAndBonding, which hooks the
 * adapter's discovery and scan-timeout events. It reuses a device the system already reports as
 * connected or paired, and otherwise starts a scan. The discovery handler pairs under a 50-second
 * bound and retries the whole search on certain disconnect errors. Every exit runs through
 * CloseDialogWithResult, which unhooks the events and either moves on to WifiList or goes back
 * with a result code.
 */
using System;
using System.Threading.Tasks;
using TorreVia.Common.Constants;
using TorreVia.Common.Utils;
using TorreVia.Model;
using TorreVia.Resx;
using TorreVia.Services;
using MobileControls.Common.Utils;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Prism.Navigation;
using Xamarin.Forms;
using EventArgs = System.EventArgs;

namespace TorreVia.ViewModels
{
    public class ConnectingToApplianceViewModel : BaseViewModel
    {
        private readonly BleService _bleService;
        private DirectAppliance _appliance;
        private AddApplianceRequest _addApplianceRequest = new AddApplianceRequest();
        private string _applianceId;
        private string _bleIdentifier;
        /// <summary>
        /// Chooses which objects CloseDialogWithResult forwards to WifiList on success: the request
        /// in add mode, the appliance otherwise.
        /// </summary>
        private AddEditApplianceBlePageType _pageType = AddEditApplianceBlePageType.AddAppliance;
        private string _statusMessage = LanguageResources.InitalizingPleaseWait;
        /// <summary>
        /// Guards against several discovery events for the same device each starting a pairing
        /// attempt.
        /// </summary>
        private bool _alreadyDiscovered = false;
        /// <summary>
        /// Counts retries across successive calls to StartScanningAndBonding. It is reset to zero
        /// on a successful pairing or on a final failure.
        /// </summary>
        private int _retryCount = 0;

        public ConnectingToApplianceViewModel(INavigationService navigationService, BleService bleService)
        : base(navigationService)
        {
            _bleService = bleService;
        }

        public AddApplianceRequest AddApplianceRequest
        {
            get => _addApplianceRequest;
            set
            {
                if (Equals(_addApplianceRequest, value)) return;
                SetProperty(ref _addApplianceRequest, value);
            }
        }

        public string StatusMessage
        {
            get => _statusMessage;
            set
            {
                if (String.Equals(_statusMessage, value, StringComparison.Ordinal)) return;
                SetProperty(ref _statusMessage, value);
            }
        }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            // The keys are checked in order, so when both "addApplianceRequest" and "appliance"
            // are present, the appliance's Id and BLEIdentifier overwrite those of the request.
            if (parameters.ContainsKey("pageType"))
            {
                _pageType = parameters.GetValue<AddEditApplianceBlePageType>("pageType");
            }

            if (parameters.ContainsKey("addApplianceRequest"))
            {
                _addApplianceRequest = parameters.GetValue<AddApplianceRequest>("addApplianceRequest");
                _applianceId = _addApplianceRequest?.Id;
                _bleIdentifier = _addApplianceRequest?.BLEIdentifier;
            }

            if (parameters.ContainsKey("appliance"))
            {
                _appliance = parameters.GetValue<DirectAppliance>("appliance");
                _applianceId = _appliance?.Id;
                _bleIdentifier = _appliance?.BLEIdentifier;
            }
        }

        /// <summary>
        /// Because this is async void, any exception escaping here would go unobserved. The catch
        /// turns it into a ConnectionFailed close. The search starts 300 ms after navigation.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                await Task.Delay(300);
                await StartScanningAndBonding();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedTo),
                    typeof(ConnectingToApplianceViewModel).ToString(), AddApplianceRequest?.Id);
                await CloseDialogWithResult(ConnectToApplianceResult.ConnectionFailed);
            }
        }

        private async Task CloseDialogWithResult(ConnectToApplianceResult result)
        {
            Logger.LogEvent($"Closing dialog with result {result}.  Appliance Id: {_applianceId}.  BLE Name: {_bleIdentifier}.",
                nameof(StartScanningAndBonding), typeof(ConnectingToApplianceViewModel).ToString(), "");

            // Only failure results tear down connections. A success keeps the paired device, and
            // with BLE switched off there is nothing to close.
            if (result != ConnectToApplianceResult.ConnectionSucceeded && result != ConnectToApplianceResult.BLEIsNotTurnedOn)
            {
                await CloseActiveBleConnectionsIfAny(true);
            }

            // Unhooking first stops any later discovery or timeout event from this adapter from
            // starting a second close.
            ClearEventHandlers();

            // Navigation is marshalled to the UI thread because this method can be reached from
            // adapter event callbacks.
            Device.BeginInvokeOnMainThread(async () =>
            {
                switch (result)
                {
                    case ConnectToApplianceResult.ConnectionSucceeded:
                        var paramWifiList = new NavigationParameters();
                        if (_pageType == AddEditApplianceBlePageType.AddAppliance)
                        {
                            paramWifiList.Add("addApplianceRequest", _addApplianceRequest);
                            paramWifiList.Add("pageType", _pageType);
                        }
                        else
                        {
                            paramWifiList.Add("pageType", _pageType);
                            paramWifiList.Add("appliance", _appliance);
                        }

                        // The Prism "../" prefix pops this page before pushing WifiList, so going
                        // back from WifiList does not return here.
                        await NavigationService.NavigateAsync("../WifiList", paramWifiList);
                        break;
                    default:
                        // Every non-success result, including timeouts and bonding errors, goes
                        // back with the code under "connectionResult".
                        var param = new NavigationParameters { { "connectionResult", result } };
                        await NavigationService.GoBackAsync(param);
                        break;
                } 
            });
        }

        private void ClearEventHandlers()
        {
            // Cleanup runs on closing paths, so any failure here is swallowed rather than allowed
            // to stop the close.
            try
            {
                if (CrossBluetoothLE.Current.Adapter != null)
                {
                    CrossBluetoothLE.Current.Adapter.DeviceDiscovered -= BleAdapter_DeviceDiscovered;
                }

                if (CrossBluetoothLE.Current.Adapter != null)
                {
                    CrossBluetoothLE.Current.Adapter.ScanTimeoutElapsed -= BLEAdapter_ScanTimeoutElapsed;
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        private async Task StartScanningAndBonding()
        {
            try
            {
                StatusMessage = LanguageResources.SearchingPleaseWait;
                await Task.Delay(300);

                // Cleared on each attempt so that a retry after a failed pairing can accept the
                // same device again.
                _alreadyDiscovered = false;
                // Removing before adding keeps exactly one subscription of each handler, even when
                // a retry calls this method again.
                CrossBluetoothLE.Current.Adapter.DeviceDiscovered -= BleAdapter_DeviceDiscovered;
                CrossBluetoothLE.Current.Adapter.ScanTimeoutElapsed -= BLEAdapter_ScanTimeoutElapsed;
                CrossBluetoothLE.Current.Adapter.DeviceDiscovered += BleAdapter_DeviceDiscovered;
                CrossBluetoothLE.Current.Adapter.ScanTimeoutElapsed += BLEAdapter_ScanTimeoutElapsed;
                
                try
                {
                    Logger.LogEvent("Checking if appliance is already connected. ApplianceId: " + _applianceId, nameof(StartScanningAndBonding),
                        typeof(ConnectingToApplianceViewModel).ToString(), "");

                    // On iOS the lookup is filtered by a single service UUID. Other platforms pass
                    // null and get every system-known device.
                    var serviceGuid =  Device.RuntimePlatform == Device.iOS ? new []{ new Guid("00005000-0000-1000-8000-00805F9B34FB") } : null;

                    var systemDevices = CrossBluetoothLE.Current.Adapter.GetSystemConnectedOrPairedDevices(serviceGuid);
                    foreach (var device in systemDevices)
                    {
                        // Only a device that is not disconnected and whose name matches exactly is
                        // reused. A disconnected paired device still goes through a scan.
                        if (device.State != DeviceState.Disconnected && device.Name == _bleIdentifier)
                        {
                            Logger.LogEvent("Device already connected.  Calling device discovered. ApplianceId: " + _applianceId, nameof(StartScanningAndBonding),
                                typeof(ConnectingToApplianceViewModel).ToString(), "");
                            // Feeds the existing device straight into the discovery handler with a
                            // null sender, and returns so that no scan starts.
                            BleAdapter_DeviceDiscovered(null, new DeviceEventArgs{Device = device});
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogEvent($"Failed trying to check if device was already connected. ApplianceId: {_applianceId}. Ex: {ex.Message}", nameof(StartScanningAndBonding),
                        typeof(ConnectingToApplianceViewModel).ToString(), "");
                }

                Logger.LogEvent($"Starting scan for 30 seconds. ApplianceId: {_applianceId}", nameof(StartScanningAndBonding),
                    typeof(ConnectingToApplianceViewModel).ToString(), "");
                // Scans for 15 * 1000 = 15000 ms. When nothing matches, the adapter's timeout
                // event closes the page through BLEAdapter_ScanTimeoutElapsed.
                await _bleService.StartScanning(15 * 1000, true);
            }
            catch (BluetoothNotSwitchedOnException)
            {
                Logger.LogEvent($"BLE is not turned on. ApplianceId: {_applianceId}", nameof(StartScanningAndBonding),
                    typeof(ConnectingToApplianceViewModel).ToString(), "");
                await CloseDialogWithResult(ConnectToApplianceResult.BLEIsNotTurnedOn);
            }
            catch (Exception ex)
            {
                Logger.LogEvent($"Exception on StartScanningAndBonding. {ex.Message}. ApplianceId: {_applianceId}", nameof(StartScanningAndBonding),
                    typeof(ConnectingToApplianceViewModel).ToString(), "");
                Logger.LogException(ex, nameof(StartScanningAndBonding),
                    "ConnectingToApplianceViewModel", "");
                await CloseDialogWithResult(ConnectToApplianceResult.BLEStartScanError);
            }
            finally
            {
                // Runs on every outcome. On the already-connected path the async void handler may
                // still be pairing when this is set.
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Raised by the adapter when a scan ends without a matching device having unhooked this
        /// handler first.
        /// </summary>
        private async void BLEAdapter_ScanTimeoutElapsed(object sender, EventArgs e)
        {
            try
            {
                Logger.LogEvent("Scan timeout - closing dialog. ApplianceId: " + _applianceId, nameof(BLEAdapter_ScanTimeoutElapsed),
                    typeof(ConnectingToApplianceViewModel).ToString(), "");
                await CloseDialogWithResult(ConnectToApplianceResult.BLEScanTimeout);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(BLEAdapter_ScanTimeoutElapsed),
                    "ConnectingToApplianceViewModel", "");
            }           
        }

        private async void BleAdapter_DeviceDiscovered(object sender, DeviceEventArgs e)
        {
            try
            {
                // The advertised name is trimmed before comparison, so surrounding whitespace in
                // the device name does not prevent a match.
                var deviceName = e?.Device?.Name?.Trim();
                if (deviceName == _bleIdentifier && !_alreadyDiscovered)
                {
                    // Set before the first await, so a second discovery event raised during
                    // pairing finds the flag true and does nothing.
                    _alreadyDiscovered = true;
                    ClearEventHandlers();

                    Logger.LogEvent(
                        "Stop scanning for devices - device found: " + e?.Device?.Name + ". ApplianceId: " +
                        _applianceId, nameof(BleAdapter_DeviceDiscovered),
                        "ConnectingToApplianceViewModel", "");
                    
                    await BleService.StopScanning();
                    StatusMessage = LanguageResources.SearchingPleaseWait;

                    // The pairing task is bounded to 50 seconds by TimeoutAfter. Any exception it
                    // raises lands in the catch blocks below.
                    var pairedWithDevice = await _bleService.PairWithDevice(e?.Device, _applianceId).TimeoutAfter(TimeSpan.FromSeconds(50));
                    if (pairedWithDevice)
                    {
                        _retryCount = 0;

                        Logger.LogEvent(
                            "Paired with BLE Device: " + e?.Device?.Name + ". ApplianceId: " + _applianceId, nameof(BleAdapter_DeviceDiscovered),
                            "ConnectingToApplianceViewModel", "");
                        StatusMessage = LanguageResources.Connected;
                        // Leaves the Connected status visible for one second before navigating
                        // away.
                        await Task.Delay(1000);
                        await CloseDialogWithResult(ConnectToApplianceResult.ConnectionSucceeded);
                    }
                    else
                    {
                        await CloseDialogWithResult(ConnectToApplianceResult.ConnectionFailed);
                    }
                }
            }
            catch (PeerRemovedBondException ex)
            {
                Logger.LogEvent("Exception in BleAdapter_DeviceDiscovered " + e?.Device?.Name + ". ApplianceId: " + _applianceId + ". Ex:" + ex.Message, nameof(BleAdapter_DeviceDiscovered),
                    "ConnectingToApplianceViewModel", "");
                Logger.LogException(ex, nameof(BleAdapter_DeviceDiscovered),
                    "ConnectingToApplianceViewModel", "");
                await CloseDialogWithResult(ConnectToApplianceResult.BLEBondingErrorPeerRemovedBond);
            }
            catch (Exception ex)
            {
                // Retries only MTU timeouts or messages containing "disconnected while". With
                // _retryCount at 0, 1 and 2 a retry runs, so a fourth such failure takes the else
                // branch and closes with BLEBondingError.
                if ((ex is MtuTimeoutException || ex.Message.Contains("disconnected while")) && _retryCount < 3)
                {
                    Logger.LogEvent(
                        $"Device disconnected while trying to connect - attempt {_retryCount} of {3}. ApplianceId: " +
                        $"{_applianceId}.  Ex message received: {ex.Message}", nameof(BleAdapter_DeviceDiscovered),
                        "ConnectingToApplianceViewModel", "");
                    _retryCount++;
                    // Restarts the full search, which re-subscribes the handlers and checks system
                    // devices again before scanning.
                    await StartScanningAndBonding();
                }
                else
                {
                    _retryCount = 0;
                    Logger.LogEvent("Exception in BleAdapter_DeviceDiscovered " + e?.Device?.Name + ". ApplianceId: " + _applianceId + ". Ex:" + ex.Message, nameof(BleAdapter_DeviceDiscovered),
                        "ConnectingToApplianceViewModel", "");
                    Logger.LogException(ex, nameof(BleAdapter_DeviceDiscovered),
                        "ConnectingToApplianceViewModel", "");
                    await CloseDialogWithResult(ConnectToApplianceResult.BLEBondingError);
                }
            }
            finally
            {
                // Clears the guard whatever the outcome, so a later discovery event on a new
                // attempt can be handled again.
                _alreadyDiscovered = false;
            }
        }
    }
}
