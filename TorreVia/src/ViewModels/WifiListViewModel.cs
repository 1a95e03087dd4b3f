/*
 * Drives a Wi-Fi network picker. Initialize stores the page type and either an add-appliance
 * request or an existing appliance. OnNavigatedTo then takes one of two paths. If the parameters
 * carry applianceNetworkSettings, it forwards them with that context to ConnectingToWiFiPage.
 * Otherwise it subscribes to WifiNetworksMessage and starts a platform scan through
 * IWifiNetworkReceiver. Scan results come back asynchronously to UpdateWifiNetworks, which
 * replaces the bound list and clears IsRefreshing. OnNavigatedFrom unsubscribes. Selecting a
 * network checks frequency support and, on Android, SSID length before opening
 * DialogWiFiNetworkSettings. The manual path opens the same dialog with SSID entry allowed.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TorreVia.BLE;
using TorreVia.Common.Constants;
using TorreVia.Common.DependancyService;
using TorreVia.Model;
using TorreVia.Resx;
using MobileControls.Common.Utils;
using Prism.Common;
using Prism.Navigation;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    public class WifiListViewModel : BaseViewModel
    {
        /// <summary>
        /// Source of the texts shown by ShowSimpleDialogMessage for unsupported frequency and
        /// over-long SSID.
        /// </summary>
        private readonly DialogMessages _dialogMessages;
        /// <summary>
        /// Only forwarded when _pageType is AddAppliance; _appliance is forwarded in every other
        /// case.
        /// </summary>
        private AddApplianceRequest _addApplianceRequest;
        private DirectAppliance _appliance;
        /// <summary>
        /// Lets SubscribeToMessages be called repeatedly, from both OnNavigatedTo and refresh,
        /// without registering the handler twice.
        /// </summary>
        private bool _isRegisteredForEvents;
        private bool _isWiFiEnabled;
        /// <summary>
        /// Read only by the back-button log, where its negation is reported.
        /// </summary>
        private bool _returnSelectedNetworkToPreviousPage;
        private AddEditApplianceBlePageType _pageType;
        private WifiInformation _selectedNetwork;
        private bool _showSettingsLink;
        private bool _showWiFiList;
        private string _subtitle;
        private string _subtitleColor;
        private ObservableCollection<WifiInformation> _wiFiNetworks;
        private ICommand _backCommand;
        private ICommand _refreshCommand;
        private ICommand _openWiFiSettingsCommand;
        private ICommand _networkSelectedCommand;
        private ICommand _skipToManualEnterCommand;

        public WifiListViewModel(INavigationService navigationService, DialogMessages dialogMessages)
            : base(navigationService)
        {
            _dialogMessages = dialogMessages;

            BackCommand = new Command(ExecuteBackCommand);
            OpenWiFiSettingsCommand = new Command(ExecuteOpenWiFiSettingsCommand);
            RefreshCommand = new Command(ExecuteRefreshCommand);
            NetworkSelectedCommand = new Command(ExecuteNetworkSelectedCommand);
            SkipToManualEnterCommand = new Command(ExecuteSkipToManualEnterCommand);

            // Default used when Initialize receives no pageType parameter.
            _pageType = AddEditApplianceBlePageType.AddAppliance;

            // Sets the subtitle and IsWiFiEnabled before any scan has run, so the page shows a
            // Wi-Fi state from the start.
            UpdateSubtitle();
        }

        public bool IsWiFiEnabled
        {
            get => _isWiFiEnabled;
            set
            {
                if (_isWiFiEnabled == value) return;
                SetProperty(ref _isWiFiEnabled, value);
            }
        }

        public bool ShowWiFiList
        {
            get => _showWiFiList;
            set
            {
                if (_showWiFiList == value) return;
                SetProperty(ref _showWiFiList, value);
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

        public string SubtitleColor
        {
            get => _subtitleColor;
            set
            {
                if (string.Equals(_subtitleColor, value, StringComparison.Ordinal)) return;
                SetProperty(ref _subtitleColor, value);
            }
        }

        public bool IsRegisteredForEvents
        {
            get => _isRegisteredForEvents;
            set
            {
                if (_isRegisteredForEvents == value) return;
                SetProperty(ref _isRegisteredForEvents, value);
            }
        }

        public ICommand BackCommand
        {
            get => _backCommand;
            set
            {
                if (Equals(_backCommand, value))
                    return;
                _backCommand = value;
                OnPropertyChanged(nameof(BackCommand));
            }
        }

        public ICommand RefreshCommand
        {
            get => _refreshCommand;
            set
            {
                if (Equals(_refreshCommand, value))
                    return;
                _refreshCommand = value;
                OnPropertyChanged(nameof(RefreshCommand));
            }
        }

        public ICommand OpenWiFiSettingsCommand
        {
            get => _openWiFiSettingsCommand;
            set
            {
                if (Equals(_openWiFiSettingsCommand, value))
                    return;
                _openWiFiSettingsCommand = value;
                OnPropertyChanged(nameof(OpenWiFiSettingsCommand));
            }
        }

        public ICommand NetworkSelectedCommand
        {
            get => _networkSelectedCommand;
            set
            {
                if (Equals(_networkSelectedCommand, value))
                    return;
                _networkSelectedCommand = value;
                OnPropertyChanged(nameof(NetworkSelectedCommand));
            }
        }

        public ICommand SkipToManualEnterCommand
        {
            get => _skipToManualEnterCommand;
            set
            {
                if (Equals(_skipToManualEnterCommand, value))
                    return;
                _skipToManualEnterCommand = value;
                OnPropertyChanged(nameof(SkipToManualEnterCommand));
            }
        }

        public ObservableCollection<WifiInformation> WiFiNetworks
        {
            get => _wiFiNetworks;
            set
            {
                // Reference comparison on the collection. UpdateWifiNetworks always builds a new
                // collection, so every message replaces the list and notifies the view.
                if (Equals(WiFiNetworks, value))
                    return;
                SetProperty(ref _wiFiNetworks, value);
            }
        }

        public WifiInformation SelectedNetwork
        {
            get => _selectedNetwork;
            set
            {
                if (Equals(_selectedNetwork, value))
                    return;
                SetProperty(ref _selectedNetwork, value);
            }
        }

        public bool ReturnSelectedNetworkToPreviousPage
        {
            get => _returnSelectedNetworkToPreviousPage;
            set
            {
                if (_returnSelectedNetworkToPreviousPage == value)
                    return;
                SetProperty(ref _returnSelectedNetworkToPreviousPage, value);
            }
        }

        public bool ShowSettingsLink
        {
            get => _showSettingsLink;
            set
            {
                if (_showSettingsLink == value) return;
                SetProperty(ref _showSettingsLink, value);
            }
        }

        /// <summary>
        /// Each key is optional. A missing key leaves the field at its previous value, or at the
        /// constructor default for _pageType.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            if (parameters.ContainsKey("pageType"))
            {
                _pageType = parameters.GetValue<AddEditApplianceBlePageType>("pageType");
            }

            if (parameters.ContainsKey("addApplianceRequest"))
            {
                _addApplianceRequest = parameters.GetValue<AddApplianceRequest>("addApplianceRequest");
            }

            if (parameters.ContainsKey("appliance"))
            {
                _appliance = parameters.GetValue<DirectAppliance>("appliance");
            }
        }

        /// <summary>
        /// Because this is async void, exceptions cannot reach the caller. They are caught and
        /// logged here, and CanNavigate stays false until the forward navigation or scan start
        /// completes.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                IsRefreshing = false;
                CanNavigate = false;

                // The presence of applianceNetworkSettings takes the forward path, and no scan or
                // subscription happens on this visit.
                if (parameters.ContainsKey("applianceNetworkSettings"))
                {
                    var applianceNetworkSettings =
                        parameters.GetValue<ApplianceNetworkSettings>("applianceNetworkSettings");

                    NavigationParameters param;

                    // Only the context that matches the page type is attached: add flows pass the
                    // request, and other flows pass the existing appliance.
                    if (_pageType == AddEditApplianceBlePageType.AddAppliance)
                    {
                        param = new NavigationParameters()
                        {
                            {"applianceNetworkSettings", applianceNetworkSettings},
                            {"pageType", _pageType},
                            {"addApplianceRequest", _addApplianceRequest}
                        };
                    }
                    else
                    {
                        param = new NavigationParameters()
                        {
                            {"applianceNetworkSettings", applianceNetworkSettings},
                            {"pageType", _pageType},
                            {"appliance", _appliance}
                        };
                    }

                    await NavigationService.NavigateAsync("ConnectingToWiFiPage", param);
                }
                else
                {
                    // Subscribing before the scan starts means a result message sent as soon as
                    // the scan begins still reaches UpdateWifiNetworks.
                    SubscribeToMessages();
                    await GetNetworks();
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
            finally
            {
                CanNavigate = true;
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            // Clearing IsRefreshing and unsubscribing means a scan that finishes after leaving the
            // page no longer updates this view model. The next GetNetworks call is also not
            // blocked by a stale refreshing flag.
            IsRefreshing = false;
            UnsubscribeFromMessages();
        }

        /// <summary>
        /// Re-subscribes first, because OnNavigatedFrom may have removed the handler. The
        /// IsRegisteredForEvents flag makes the call a no-op when it is already registered.
        /// </summary>
        public async void ExecuteRefreshCommand(object obj)
        {
            Logger.LogEvent("User has pressed the refresh wifi networks button.");

            try
            {
                SubscribeToMessages();
                await GetNetworks();
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        private void ExecuteOpenWiFiSettingsCommand(object obj)
        {
            Logger.LogEvent("User has pressed the open wifi settings button");

            // Only opens the device Wi-Fi settings when no other navigation is in progress. The
            // flag is restored in finally even if the dependency service call throws.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var wifiNetworkReceiver = DependencyService.Get<IWifiNetworkReceiver>();
                    wifiNetworkReceiver.OpenWiFiSettings();
                }
                catch (Exception exception)
                {
                    Logger.LogException(exception);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteBackCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the back button. Close BLE connection: {!ReturnSelectedNetworkToPreviousPage}.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {

                    // The closeBLEConnection flag is passed as true on every back navigation from
                    // this page.
                    var param = new NavigationParameters()
                    {
                        {"closeBLEConnection", true}
                    };

                    Logger.LogEvent("Navigating back from WifiListViewModel.");
                    await NavigationService.GoBackAsync(param);
                }
                catch (Exception exception)
                {
                    Logger.LogException(exception);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// obj is the tapped item, cast to WifiInformation and stored in SelectedNetwork before
        /// validation.
        /// </summary>
        private async void ExecuteNetworkSelectedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    SelectedNetwork = obj as WifiInformation;
                    Logger.LogEvent($"User has selected a network.");

                    // Networks on an unsupported frequency stop here with a dialog and never reach
                    // the settings dialog.
                    if (!SelectedNetwork.IsFrequencySupported)
                    {
                        Logger.LogEvent("Unsupported frequency attempted");
                        CanNavigate = true;
                        await ShowSimpleDialogMessage(_dialogMessages.UnsupportedWifiFrequency);
                        return;
                    }

                    // SSID limit depends on firmware: 32 characters when BleCache reports MTU
                    // requests are allowed, otherwise 20. For example, a 25-character SSID passes
                    // with the 32 limit but is rejected with the 20 limit.
                    var ssidMaxLength = BleCache.FirmwareVersionAllowsMTURequest ? 32 : 20;

                    // The length check applies only when running on Android. On iOS any SSID
                    // length goes through to the settings dialog.
                    if (SelectedNetwork.WifiSsid.Length > ssidMaxLength && Device.RuntimePlatform == "Android")
                    {
                        Logger.LogEvent("Wifi name too long.");
                        await ShowSimpleDialogMessage(_dialogMessages.WiFiNameTooLong);
                    }
                    else
                    {
                        // Only the SSID is passed on; the dialog collects the remaining network
                        // settings.
                        var param = new NavigationParameters()
                        {
                            {"wifiSSID", SelectedNetwork.WifiSsid}
                        };

                        await NavigationService.NavigateAsync("DialogWiFiNetworkSettings", param);
                    }
                }
                catch (Exception exception)
                {
                    Logger.LogException(exception);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteSkipToManualEnterCommand(object obj)
        {
            Logger.LogEvent("User has pressed the skip to manual enter button.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Opens the same settings dialog as a list selection, but with allowSSIDEntry
                    // set so the SSID is typed in instead of chosen.
                    var param = new NavigationParameters()
                    {
                        {"allowSSIDEntry", true}
                    };

                    await NavigationService.NavigateAsync("DialogWiFiNetworkSettings", param);
                }
                catch (Exception exception)
                {
                    Logger.LogException(exception);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Starts a scan but does not return results; they arrive later through the
        /// WifiNetworksMessage subscription. The IsRefreshing guard turns overlapping calls into
        /// no-ops until UpdateWifiNetworks or OnNavigatedFrom clears it. Any exception, including a
        /// scan that fails to start, is caught here and only its message is logged, so callers
        /// never see a failure.
        /// </summary>
        private async Task GetNetworks()
        {
            Logger.LogEvent("Executing GetNetworks.");

            try
            {
                if (!IsRefreshing)
                {
                    IsRefreshing = true;

                    if (Device.RuntimePlatform == "iOS")
                    {
                        // On iOS, waits one second before reading the Wi-Fi state and starting the
                        // scan.
                        await Task.Delay(1000);
                    }

                    UpdateSubtitle();

                    var wifiNetworkReceiver = DependencyService.Get<IWifiNetworkReceiver>();

                    if (!wifiNetworkReceiver.StartWifiNetworkScan())
                    {
                        // Cleared before throwing because no result message will follow to clear
                        // it, and leaving it set would block every later refresh.
                        IsRefreshing = false;
                        throw new ResultOutOfRangeException(
                            "Could not start scanning for wifi networks - result was false");
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.LogEvent($"{exception.Message}");
            }
        }

        /// <summary>
        /// Reads the current Wi-Fi switch state into IsWiFiEnabled. On iOS the text, colour and
        /// settings link are the same whatever that state is. On Android the subtitle and colour
        /// switch on it: the list prompt in grey when on, the disabled text in the second colour
        /// when off. ShowSettingsLink is only ever set on the iOS branch.
        /// </summary>
        private void UpdateSubtitle()
        {
            Logger.LogEvent("Executing UpdateSubtitle.");

            IsWiFiEnabled = DependencyService.Get<IWifiNetworkReceiver>().IsWiFiSwitchedOn();

            if (Device.RuntimePlatform == "iOS")
            {
                Subtitle = LanguageResources.WiFiIsDisablediOS;
                SubtitleColor = "#FF70717D";
                ShowSettingsLink = true;
            }
            else
            {
                Subtitle = IsWiFiEnabled ? LanguageResources.PleaseSelectAWifiNetworkFromTheList : LanguageResources.WiFiIsDisabledAndroid;
                SubtitleColor = IsWiFiEnabled ? "#FF70717D" : "#FFC81C5D";
            }
        }

        private void SubscribeToMessages()
        {
            try
            {
                if (!IsRegisteredForEvents)
                {
                    // Registers this instance as subscriber under the WifiNetworksMessage key,
                    // with UpdateWifiNetworks as the handler.
                    MessagingCenter.Subscribe<WifiNetworksMessage>(this, "WifiNetworksMessage",
                        UpdateWifiNetworks);

                    IsRegisteredForEvents = true;
                }
            }
            catch (Exception exception)
            {
                Logger.LogException(exception);
            }
        }

        private void UnsubscribeFromMessages()
        {
            try
            {
                // Runs unconditionally and then clears the flag, so the next SubscribeToMessages
                // registers the handler again.
                MessagingCenter.Unsubscribe<WifiNetworksMessage>(this, "WifiNetworksMessage");

                IsRegisteredForEvents = false;
            }
            catch (Exception exception)
            {
                Logger.LogException(exception);
            }
        }

        /// <summary>
        /// Replaces the list with each message's contents. For example, three networks give
        /// ShowWiFiList true and a count of three. A null list gives an empty collection and hides
        /// the list. An empty list also hides it.
        /// </summary>
        private void UpdateWifiNetworks(WifiNetworksMessage sender)
        {
            Logger.LogEvent("Executing UpdateWifiNetworks.");

            try
            {
                if (sender.WifiNetworks != null)
                {
                    ShowWiFiList = sender.WifiNetworks.Any();
                    WiFiNetworks = new ObservableCollection<WifiInformation>(sender.WifiNetworks);
                }
                else
                {
                    ShowWiFiList = false;
                    WiFiNetworks = new ObservableCollection<WifiInformation>();
                }

                Logger.LogEvent($"Wifi networks updated successfully. Number of wifi networks: {WiFiNetworks?.Count}.");
            }
            catch (Exception exception)
            {
                Logger.LogException(exception);
            }
            finally
            {
                // Clearing here ends the refresh that GetNetworks started, so the next refresh can
                // begin a scan, even if building the list threw.
                IsRefreshing = false;
            }
        }
    }
}
