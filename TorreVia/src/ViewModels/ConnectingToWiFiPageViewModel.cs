/*
 * Drives the page shown while an appliance is sent its Wi-Fi settings over Bluetooth LE and then
 * watched until it reports success or failure. OnNavigatedTo receives the network settings and
 * passes them to WriteNetworkSettings. That method writes them, pauses, writes a connection status
 * of 2000 to start the attempt, and then starts a polling chain. Each poll reads the status back
 * and either re-arms a ten-second timer or ends through ConnectionFinished. ConnectionFinished
 * closes Bluetooth and shows step 2, or opens a failure dialog. The fields _step, _loopCount,
 * _errorCount, _timerStartTime and _wasBleError carry state between these calls, and the Next
 * command only acts once step 2 is showing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TorreVia.Common.Constants;
using TorreVia.Model;
using TorreVia.Model.BluetoothParameters;
using TorreVia.Resx;
using TorreVia.Services;
using MobileControls.Common.Utils;
using Prism.Navigation;
using Xamarin.Forms;
using Logger = MobileControls.Common.Utils.Logger;

namespace TorreVia.ViewModels
{
    public class ConnectingToWiFiPageViewModel : BaseViewModel
    {
        private readonly DialogMessages _dialogMessages;
        private readonly BleService _bleService;

        private AddApplianceRequest _addApplianceRequest;
        /// <summary>
        /// Bound flag that is true while the step 1 attempt runs; SetupDisplay(2) and every
        /// ConnectionFinished call set it back to false.
        /// </summary>
        private bool _connectionInProgress;
        private bool _isStep1Visible;
        private string _statusMessage;

        /// <summary>
        /// Taken from the add request in Initialize and used only in log and exception text.
        /// </summary>
        private string _applianceId;
        /// <summary>
        /// Counts unexpected status codes during polling and is reset when the settings are
        /// written; the third one ends the attempt as a failure.
        /// </summary>
        private int _errorCount = 0;

        /// <summary>
        /// Starts as true, but Initialize calls SetupDisplay(1), which hides it before the page is
        /// used.
        /// </summary>
        private bool _isStep2Visible = true;
        /// <summary>
        /// Incremented at the start of every poll, including the one that times out, and never
        /// reset; it picks the rotating status text for the first twelve polls only.
        /// </summary>
        private int _loopCount = 0;
        private string _nextText = LanguageResources.Next;
        /// <summary>
        /// 1 while connecting and 2 after success; ExecuteNextCommand navigates only when it is 2.
        /// </summary>
        private int _step = 1;
        private string _subtitle = LanguageResources.ThisMayTakeAFewMinutes;
        /// <summary>
        /// Start of the two-minute polling timeout; it is reset right after the status write
        /// succeeds, so the timeout counts from that moment.
        /// </summary>
        private DateTime _timerStartTime = DateTime.Now;
        /// <summary>
        /// Marks a Bluetooth-level failure; ConnectionFinished uses it to choose between the Wi-Fi
        /// failure dialog and the Bluetooth failure dialog.
        /// </summary>
        private bool _wasBleError = false;

        public ConnectingToWiFiPageViewModel(INavigationService navigationService, DialogMessages dialogMessages,
            BleService bleService) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _bleService = bleService;
            // The command has no can-execute check, so repeat taps are guarded inside
            // ExecuteNextCommand with CanNavigate.
            NextCommand = new Command(ExecuteNextCommand);
        }

        public ICommand NextCommand { get; set; }

        public bool IsStep1Visible
        {
            get => _isStep1Visible;
            set
            {
                if (_isStep1Visible == value) return;
                SetProperty(ref _isStep1Visible, value);
            }
        }

        public bool IsStep2Visible
        {
            get => _isStep2Visible;
            set
            {
                if (_isStep2Visible == value) return;
                SetProperty(ref _isStep2Visible, value);
            }
        }

        public string NextText
        {
            get => _nextText;
            set
            {
                if (string.Equals(_nextText, value, StringComparison.Ordinal)) return;
                SetProperty(ref _nextText, value);
            }
        }

        public string Subtitle
        {
            get => _subtitle;
            set
            {
                if (string.Equals(_subtitle, value, StringComparison.Ordinal)) return;
                SetProperty(ref _subtitle, value);
            }
        }

        public bool ConnectionInProgress
        {
            get => _connectionInProgress;
            set
            {
                if (_connectionInProgress == value) return;
                SetProperty(ref _connectionInProgress, value);
            }
        }

        public string StatusMessage
        {
            get => _statusMessage;
            set
            {
                if (string.Equals(_statusMessage, value, StringComparison.Ordinal)) return;
                SetProperty(ref _statusMessage, value);
            }
        }

        /// <summary>
        /// Prism calls Initialize before OnNavigatedTo, so the step 1 display and the Connecting
        /// message are in place before any write starts.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            try
            {
                base.Initialize(parameters);

                // The request is kept whole because ExecuteNextCommand forwards it to the name
                // page after success.
                if (parameters.ContainsKey("addApplianceRequest"))
                {
                    _addApplianceRequest = parameters.GetValue<AddApplianceRequest>("addApplianceRequest");
                    _applianceId = _addApplianceRequest?.Id;
                }

                if (parameters.ContainsKey("appliance"))
                {
                    var appliance = parameters.GetValue<AddApplianceRequest>("addApplianceRequest");
                    _applianceId = appliance?.Id;
                }

                // Editing an existing appliance labels the final button Done, and every other page
                // type labels it Next; without this parameter the label stays Next.
                if (parameters.ContainsKey("pageType"))
                {
                    var pageType = parameters.GetValue<AddEditApplianceBlePageType>("pageType");
                    NextText = pageType == AddEditApplianceBlePageType.EditAppliance
                        ? LanguageResources.Done
                        : LanguageResources.Next;
                }

                StatusMessage = LanguageResources.Connecting;
                SetupDisplay(1);
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        /// <summary>
        /// As an async void override nothing awaits this method, so exceptions must be caught here.
        /// Without the settings parameter nothing is written and the page stays on step 1.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                base.OnNavigatedTo(parameters);
                if (parameters.ContainsKey("applianceNetworkSettings"))
                {
                    var applianceNetworkSettings =
                        parameters.GetValue<ApplianceNetworkSettings>("applianceNetworkSettings");

                    await WriteNetworkSettings(applianceNetworkSettings);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// The timer callback returns false, so each timer fires once. The chain continues only
        /// when a read returns true, which keeps reads from overlapping and spaces them ten seconds
        /// plus the read time apart.
        /// </summary>
        public void InitializeReccursiveReadOfCharacteristicsFromAppliance()
        {
            Device.StartTimer(TimeSpan.FromSeconds(10), () =>
            {
                // The read is queued on the main thread so the timer callback returns at once, and
                // any UI updates and navigation from the read stay on the main thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    Console.WriteLine("READING CHARACTERISTIC TO TEST CONNECTION.");
                    if (await ReadConnectionCharacteristicFromAppliance())
                    {
                        InitializeReccursiveReadOfCharacteristicsFromAppliance();
                    }
                });

                return false;
            });
        }

        /// <summary>
        /// Values other than 1 or 2 fall through the switch and leave the display unchanged.
        /// </summary>
        private void SetupDisplay(int step)
        {
            switch (step)
            {
                case 1:
                    _step = 1;
                    ConnectionInProgress = true;
                    Subtitle = LanguageResources.ThisMayTakeAFewMinutes;
                    IsStep2Visible = false;
                    IsStep1Visible = true;
                    break;

                case 2:
                    _step = 2;
                    ConnectionInProgress = false;
                    Subtitle = LanguageResources.SuccessfullyConnectedToYourWiFi;
                    IsStep1Visible = false;
                    IsStep2Visible = true;
                    break;
            }
        }

        /// <summary>
        /// CanNavigate is cleared for the duration so a double tap cannot navigate twice; on step 1
        /// nothing happens, and the finally block still restores the flag.
        /// </summary>
        private async void ExecuteNextCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (_step == 2)
                    {
                        // With a request, the method pops three pages and opens AddApplianceName
                        // with the request passed on; without one it just pops three pages.
                        if (_addApplianceRequest != null)
                        {
                            Logger.LogEvent("Opening Appliance Name page. ApplianceId: " + _applianceId);

                            var param = new NavigationParameters();
                            param.Add("addApplianceRequest", _addApplianceRequest);
                            await NavigationService.NavigateAsync($"../../../AddApplianceName", param);
                        }
                        else
                        {
                            await NavigationService.NavigateAsync($"../../../");
                        }
                    }
                }
                catch (Exception ex)
                {
                    HandleError(ex, "ExecuteNextCommand", GetType().ToString(),
                        _dialogMessages.AddAppliance_ErrorOccurredAddingAppliance);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async Task WriteNetworkSettings(ApplianceNetworkSettings applianceNetworkSettings)
        {
            try
            {
                // Eleven parameters mapped from the settings are written in one batch.
                var paramsToWrite = new List<BluetoothParameter>
                {
                    new SsidParameter
                    {
                        SSID = applianceNetworkSettings.SSID
                    },
                    new PasswordParameter
                    {
                        Password = applianceNetworkSettings.WifiPassword
                    },
                    new StaticIpParameter
                    {
                        StaticIp = applianceNetworkSettings.StaticIP
                    },
                    new StaticNetmaskParameter
                    {
                        StaticNetmask = applianceNetworkSettings.StaticIPSubnet
                    },
                    new StaticGatewayParameter
                    {
                        StaticGateway = applianceNetworkSettings.StaticIPGateway
                    },
                    new Dns1Parameter
                    {
                        DNS1 = applianceNetworkSettings.DnsServer1
                    },
                    new Dns2Parameter
                    {
                        DNS2 = applianceNetworkSettings.DnsServer2
                    },
                    new ProxyServerParameter
                    {
                        ProxyServer = applianceNetworkSettings.ProxyAddress
                    },
                    new ProxyPortParameter
                    {
                        ProxyPort = applianceNetworkSettings.ProxyPort
                    },
                    new ProxyUsernameParameter
                    {
                        ProxyUsername = applianceNetworkSettings.ProxyUsername
                    },
                    new ProxyPasswordParameter
                    {
                        Password = applianceNetworkSettings.ProxyPassword
                    }
                };

                Logger.LogEvent("Writing network settings. ApplianceId: " + _applianceId);
                var writeresult = await _bleService.WriteBluetoothParameters(paramsToWrite);

                // Any failed parameter becomes an exception listing the failed ids. The catch
                // below treats that exception type as a Bluetooth error.
                if (writeresult.FailedParams.Count > 0)
                {
                    var details = string.Join(",",
                        writeresult.FailedParams.Select(x => "ParamId:" + x.Key).ToList());

                    throw new CharacteristicFailedWriteException($"{writeresult.FailedParams.Count} parameters failed to write.  {details}. ApplianceId: {_applianceId}");
                }

                // Waits three seconds between the settings batch and the status write.
                await Task.Delay(3000);

                //Write Connection Status Param to initiate connection
                var connectionStatus = new ConnectionStatusParameter
                {
                    ConnectionStatus = 2000
                };

                // The status write is a separate single-parameter batch, checked the same way as
                // the settings batch.
                var connectionStatusWriteresult =
                    await _bleService.WriteBluetoothParameters(new List<BluetoothParameter> {connectionStatus});

                if (connectionStatusWriteresult.FailedParams.Count > 0)
                {
                    var details = string.Join(",",
                        connectionStatusWriteresult.FailedParams.Select(x => "ParamId:" + x.Key).ToList());

                    throw new CharacteristicFailedWriteException($"{connectionStatusWriteresult.FailedParams.Count} parameters failed to write.  {details}. ApplianceId: {_applianceId}");
                }

                // Resetting these before polling gives each attempt a fresh two-minute window and
                // a fresh budget of three unexpected codes.
                _timerStartTime = DateTime.Now;
                _errorCount = 0;
                InitializeReccursiveReadOfCharacteristicsFromAppliance();
                Logger.LogEvent("Network characterisics written OK. ApplianceId: " + _applianceId);
            }
            catch (Exception ex)
            {
                // Only these exception types mark a Bluetooth failure; any other error leaves the
                // flag alone, so ConnectionFinished shows the Wi-Fi failure dialog.
                if (ex is DeviceNotConnectedException || ex is CharacteristicFailedWriteException || ex is CharacteristicsNotDiscovered)
                {
                    _wasBleError = true;
                }

                HandleError(ex, "WriteNetworkSettings", nameof(ConnectingToWiFiPageViewModel));
                await ConnectionFinished(false);
            }
        }

        /// <summary>
        /// Returns true to keep polling and false when the attempt has ended, by success, failure
        /// or timeout. In all three cases ConnectionFinished has already been called.
        /// </summary>
        private async Task<bool> ReadConnectionCharacteristicFromAppliance()
        {
            try
            {
                _loopCount++;
                var timeSinceConnectionStarted = DateTime.Now.Subtract(_timerStartTime);
                // For example, if the status write finishes at 0:00 and polls run near 0:10, 0:20
                // and so on, the first poll after 2:00 has passed ends the attempt without
                // reading.
                if (timeSinceConnectionStarted.TotalMinutes > 2)
                {
                    //WE HAVE WAITED TOO LONG FOR THE CONNECTION TO WORK.. INFORM USER.
                    await ConnectionFinished(false);
                    return false;
                }
                else
                {
                    var readresult =
                        await _bleService.ReadBluetoothParameters(
                            new List<BluetoothParameter> {new ConnectionStatusParameter()});

                    // The exception thrown here is not one of the two types caught specifically,
                    // so it reaches the general catch, which logs it and returns true; a failed
                    // read therefore just polls again.
                    if (readresult.FailedParams.Count > 0)
                    {
                        var details = string.Join(",",
                            readresult.FailedParams.Select(x => "ParamId:" + x.Key).ToList());

                        throw new CharacteristicFailedWriteException($"{readresult.FailedParams.Count} parameters failed to read.  {details}. ApplianceId: {_applianceId}");
                    }

                    var connectionStatus = readresult.BluetoothParameters.OfType<ConnectionStatusParameter>()
                        .FirstOrDefault();

                    // A read of 2000 means the value written to start the attempt is unchanged.
                    // The text rotates by poll count: polls 1, 2, 3 and 4 show Connecting, Still
                    // connecting, Please wait and Shouldn't take long. Poll 5 keeps the previous
                    // text, polls 6 to 9 repeat the cycle, and 10 to 12 show the first three.
                    // After poll 12 the text no longer changes.
                    if (connectionStatus.ConnectionStatus == 2000)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (_loopCount == 1 || _loopCount == 6 || _loopCount == 10)
                            {
                                StatusMessage = LanguageResources.Connecting;
                            }

                            if (_loopCount == 2 || _loopCount == 7 || _loopCount == 11)
                            {
                                StatusMessage = LanguageResources.StillConnecting;
                            }

                            if (_loopCount == 3 || _loopCount == 8 || _loopCount == 12)
                            {
                                StatusMessage = LanguageResources.PleaseWait;
                            }

                            if (_loopCount == 4 || _loopCount == 9)
                            {
                                StatusMessage = LanguageResources.ShouldntTakeLong;
                            }
                        });

                        return true;
                    }
                    else
                    {
                        return await ProcessConnectionStatusResultFromAppliance(connectionStatus.ConnectionStatus);
                    }
                }
            }
            catch (DeviceNotConnectedException ex)
            {
                _wasBleError = true;
                Logger.LogException(ex);
                await ConnectionFinished(false);
                return false;
            }
            catch (CharacteristicsNotDiscovered ex)
            {
                _wasBleError = true;
                Logger.LogException(ex);
                await ConnectionFinished(false);
                return false;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                return true;
            }
        }

        /// <summary>
        /// Returns whether polling should continue. When it returns false, it has already called
        /// ConnectionFinished with success or failure.
        /// </summary>
        private async Task<bool> ProcessConnectionStatusResultFromAppliance(ushort statusCode)
        {
            var resultWasError = false;
            var continueReadLoop = true;
            switch (statusCode)
            {
                // 400 shows Activating and delays one second before the next timer is armed.
                case 400:
                    //STILL ACTIVATING..
                    Device.BeginInvokeOnMainThread(() => { StatusMessage = LanguageResources.Activating; });
                    await Task.Delay(1000);
                    break;
                // 0 is success: Wi-Fi connected is shown for two seconds, and then
                // ConnectionFinished replaces it with Connected.
                case 0:
                    Device.BeginInvokeOnMainThread(() => { StatusMessage = LanguageResources.WiFiConnected; });
                    await Task.Delay(2000);
                    continueReadLoop = false;
                    resultWasError = false;
                    break;
                case 1000:
                    //Still Connecting.. do nothing as this status is not displayed to user.
                    break;
                // For example, unexpected codes on three polls give _errorCount 1 (Still
                // connecting), then 2 (Shouldn't take long), then 3 (failure). Expected codes in
                // between do not reset the count.
                default:
                    _errorCount++;
                    if (_errorCount == 1)
                    {
                        Device.BeginInvokeOnMainThread(() => { StatusMessage = LanguageResources.StillConnecting; });
                    }

                    if (_errorCount == 2)
                    {
                        Device.BeginInvokeOnMainThread(() => { StatusMessage = LanguageResources.ShouldntTakeLong; });
                    }

                    if (_errorCount > 2)
                    {
                        continueReadLoop = false;
                        resultWasError = true;
                    }

                    break;
            }

            if (continueReadLoop == false)
            {
                if (resultWasError)
                {
                    Logger.LogException(new Exception( $"BLE Error - Status Code {statusCode}. returned from appliance. ApplianceId: {_applianceId}"));
                    await ConnectionFinished(false);
                }
                else
                {
                    await ConnectionFinished(true);
                }
            }

            return continueReadLoop;
        }

        /// <summary>
        /// Ends an attempt either way, and is called from the write path, the poll path and the
        /// status handler. Exceptions from closing Bluetooth or navigating are only logged.
        /// </summary>
        private async Task ConnectionFinished(bool wasSuccessful)
        {
            try
            {
                if (wasSuccessful)
                {
                    // If setting the message throws, the attempt is treated as a failure and goes
                    // to the dialog path.
                    try
                    {
                        StatusMessage = LanguageResources.Connected;
                    }

                    catch (Exception e)
                    {
                        Logger.LogException(e);
                        wasSuccessful = false;
                    }
                }

                ConnectionInProgress = false;

                // The Bluetooth link is closed before step 2 is shown.
                if (wasSuccessful)
                {
                    //Close Ble Connection to Appliance..
                    await _bleService.CloseActiveBleConnectionsIfAny(false);
                    SetupDisplay(2);
                }
                else
                {
                    // Reached on timeout or after three unexpected status codes, when no Bluetooth
                    // error was recorded.
                    if (_wasBleError == false)
                    {
                        //THIS IS THE CASE WHERE THE WIFI CONNECTION IN THE PLUG HAS FAILED. SO SHOW THIS MESSAGE..
                        var config = new MobileControls.Models.CommonDialogConfig(
                            LanguageResources.FailedToConnect,
                            LanguageResources.FailedToConnectDetail,
                            "",
                            "ConnectionFinished")
                        {
                            Buttons = new List<MobileControls.Model.ControlModels.DialogButton>
                            {
                                new MobileControls.Model.ControlModels.DialogButton
                                {
                                    ButtonText = LanguageResources.GoBackAndTryAgain,
                                    IsBold = true,
                                    TextColor = Color.FromHex("#72246C"),
                                    ButtonAction = async () =>
                                    {
                                        Logger.LogEvent("User needs to try wifi connection again. Appliance: " + _applianceId + ".  Going back.");
                                        await Task.Delay(100);
                                        //Our navigation is very dependent. If we got here, we can goback..else rollback nav.
                                        if (_bleService.IsADeviceConnected())
                                        {
                                            await NavigationService.GoBackAsync();
                                        }
                                        else
                                        {
                                            await NavigationService.NavigateAsync("../../");
                                        }
                                    }
                                }
                            },
                            CloseWhenBackgroundIsClicked = false
                        };

                        var param = new NavigationParameters();
                        param.Add("commonDialogConfig", config);
                        await NavigationService.NavigateAsync("CommonDialog", param);
                    }
                    else
                    {
                        // Here the connections are closed before the dialog, and the button always
                        // goes back two levels.
                        await _bleService.CloseActiveBleConnectionsIfAny(false);
                        
                        //THIS IS THE CASE WHERE ACTUALLY THE ACTIVATION IN THE BLE CHARACTERISTIC WENT WRONG..
                        //AND THE PLUG DIDNT FINISH WHAT IT WAS SUPPOSED TO DO ON CONNECT/
                        var config = new MobileControls.Models.CommonDialogConfig(
                            LanguageResources.CantConnectToApplianceBLETitle,
                            LanguageResources.SomethingWentWrongSendingWiFiDetailsToProduct,
                            "",
                            "ConnectionFinished")
                        {
                            Buttons = new List<MobileControls.Model.ControlModels.DialogButton>
                            {
                                new MobileControls.Model.ControlModels.DialogButton
                                {
                                    ButtonText = LanguageResources.GoBackAndTryAgain,
                                    ButtonAction = async () =>
                                    {
                                        Logger.LogEvent("User needs to try wifi connection again. Appliance: " + _applianceId + ".  Going back.");
                                        await Task.Delay(100);
                                         await NavigationService.NavigateAsync("../../");
                                    }
                                }
                            },
                            CloseWhenBackgroundIsClicked = false
                        };
                        var param = new NavigationParameters();
                        param.Add("commonDialogConfig", config);
                        await NavigationService.NavigateAsync("CommonDialog", param);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }
    }
}
