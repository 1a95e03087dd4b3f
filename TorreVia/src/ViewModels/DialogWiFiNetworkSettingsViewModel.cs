/*
 * Backs a dialog where the user sets up an appliance's WiFi network: SSID, proxy, static IP and
 * advanced options, all held in one ApplianceNetworkSettings object that the page edits.
 * Initialize reads navigation parameters to decide whether the SSID may be typed and to pre-fill
 * it. It also picks the SSID length cap from the cached firmware capability. Section taps go
 * through ExpandSectionCommand, which invokes the matching Action property and then refreshes the
 * Proxy and Static IP summary labels. Next validates the fields and, on success, returns the
 * settings to the previous page as a navigation parameter, while Back returns with nothing; every
 * command checks and clears CanNavigate so a second tap is ignored while one is running.
 */
using System;
using System.Windows.Input;
using TorreVia.BLE;
using TorreVia.Common.Constants;
using TorreVia.Model;
using TorreVia.Resx;
using MobileControls.Common.Utils;
using Prism.Navigation;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    public class DialogWiFiNetworkSettingsViewModel : BaseViewModel
    {
        #region Fields

        private readonly DialogMessages _dialogMessages;

        #endregion
        
        #region Constructors

        public DialogWiFiNetworkSettingsViewModel(
            INavigationService navigationService,
            DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;

            NextCommand = new Command(ExecuteNextCommand);
            ExpandSectionCommand = new Command(ExecuteExpandSectionCommand);
            BackCommand = new Command(ExecuteBackCommandAsync);
        }

        #endregion
        
        #region Properties

        public ICommand NextCommand { get; set; }
        public ICommand BackCommand { get; set; }
        public ICommand ExpandSectionCommand { get; set; }
        /// <summary>
        /// Hooks invoked by ExpandSectionCommand when a section title is tapped; they are called
        /// with ?. so any left unset is simply skipped.
        /// </summary>
        public Action ProxyTitleTappedAction { get; set; }
        public Action StaticIPTitleTappedAction { get; set; }
        public Action AdvancedOptionsTappedAction { get; set; }

        // Backings
        private bool _allowSSIDEntry = false;
        /// <summary>
        /// Created up front so Initialize can write SSID into it without a null check, and so the
        /// bindings and UpdateStaticProxyDisplay have an object to read.
        /// </summary>
        private ApplianceNetworkSettings _applianceNetworkSettings = new ApplianceNetworkSettings();
        private bool _isAdvancedOptionsVisible = false;
        private bool _isProxyVisible = false;
        private bool _isStaticIPVisible;
        /// <summary>
        /// These starting texts match what UpdateStaticProxyDisplay yields when every proxy and
        /// static IP field is blank.
        /// </summary>
        private string _proxyLabelText = LanguageResources.None;
        private string _staticIPLabelText = LanguageResources.Auto;
        /// <summary>
        /// Default SSID cap; Initialize overwrites it before the user can type.
        /// </summary>
        private int _maxLength = 32;
        public ApplianceNetworkSettings ApplianceNetworkSettings
        {
            get => _applianceNetworkSettings;
            set => SetProperty(ref _applianceNetworkSettings, value);
        }
        
        public bool IsAdvancedOptionsVisible
        {
            get => _isAdvancedOptionsVisible;
            set => SetProperty(ref _isAdvancedOptionsVisible, value);
        }
        
        public bool IsProxyVisible
        {
            get => _isProxyVisible;
            set => SetProperty(ref _isProxyVisible, value);
        }
        
        public bool IsStaticIPVisible
        {
            get => _isStaticIPVisible;
            set => SetProperty(ref _isStaticIPVisible, value);
        }
        
        public string ProxyLabelText
        {
            get => _proxyLabelText;
            set => SetProperty(ref _proxyLabelText, value);
        }
        
        public string StaticIPLabelText
        {
            get => _staticIPLabelText;
            set => SetProperty(ref _staticIPLabelText, value);
        }

        public bool AllowSSIDEntry
        {
            get => _allowSSIDEntry;
            set => SetProperty(ref _allowSSIDEntry, value);
        }
        
        public int MaxLength
        {
            get => _maxLength;
            set => SetProperty(ref _maxLength, value);
        }

        #endregion
        
        #region Functions

        public override void Initialize(INavigationParameters parameters)
        {
            try
            {
                base.Initialize(parameters);

                // Firmware that allows the MTU request gets a 32-character limit; otherwise the
                // cap drops to 20.
                MaxLength = BleCache.FirmwareVersionAllowsMTURequest ? 32 : 20;
                
                // This is the SSID of the AP mode network which can only be populated for the new network request.
                // For existing networks SSID is readonly and will have already been set when building the page.
                if (parameters.ContainsKey("allowSSIDEntry"))
                {
                    AllowSSIDEntry = parameters.GetValue<bool>("allowSSIDEntry");
                }

                // When no wifiSSID parameter is passed, SSID keeps whatever the settings object
                // already holds.
                if (parameters.ContainsKey("wifiSSID"))
                {
                    var ssid = parameters.GetValue<string>("wifiSSID");
                    ApplianceNetworkSettings.SSID = ssid;
                }
            }
            catch (Exception ex)
            {
                // A failure while reading parameters is only logged, so the dialog still opens
                // with whatever values were set before the exception.
                Logger.LogException(ex);
            }
        }

        #endregion

        #region Commands

        private async void ExecuteBackCommandAsync(object obj)
        {
            if (CanNavigate)
            {
                // Cleared before the await so repeated taps during navigation fall through the if;
                // the finally restores it even when GoBackAsync throws.
                CanNavigate = false;

                try
                {
                    Logger.LogEvent("User has pressed the back button - going back.");
                    await base.NavigationService.GoBackAsync();
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private void ExecuteExpandSectionCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    try
                    {
                        // The command parameter is matched by its ToString text. Anything other
                        // than the three known names invokes no Action but still refreshes the
                        // labels. A null parameter throws here and is logged by the catch below.
                        if (obj.ToString() == "Proxy")
                        {
                            Logger.LogEvent("User has pressed on expand/collapse proxy settings.");
                            ProxyTitleTappedAction?.Invoke();
                        }
                        else if (obj.ToString() == "StaticIP")
                        {
                            Logger.LogEvent("User has pressed on expand/collapse StaticIP settings.");
                            StaticIPTitleTappedAction?.Invoke();
                        }
                        else if (obj.ToString() == "AdvancedOptions")
                        {
                            Logger.LogEvent("User has pressed on expand/collapse AdvancedOptions settings.");
                            AdvancedOptionsTappedAction?.Invoke();
                        }

                        // Runs after every tap so the collapsed-section summaries reflect whatever
                        // the user has typed in the fields.
                        UpdateStaticProxyDisplay();
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex);
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Sets two summary labels from the current settings; the double negation means a label
        /// shows its default only when every one of its fields is null or whitespace. For example,
        /// filling only DnsServer1 gives StaticIP and None, while all blank gives Auto and None.
        /// </summary>
        private void UpdateStaticProxyDisplay()
        {
            Logger.LogEvent("Executing UpdateStaticProxyDisplay.");
            // Static IP
            StaticIPLabelText =
                !(!string.IsNullOrWhiteSpace(ApplianceNetworkSettings.StaticIP)
                || !string.IsNullOrWhiteSpace(ApplianceNetworkSettings.StaticIPGateway)
                || !string.IsNullOrWhiteSpace(ApplianceNetworkSettings.StaticIPSubnet)
                || !string.IsNullOrWhiteSpace(ApplianceNetworkSettings.DnsServer1)
                || !string.IsNullOrWhiteSpace(ApplianceNetworkSettings.DnsServer2))
                    ? LanguageResources.Auto
                    : LanguageResources.StaticIP;

            // Proxy
            ProxyLabelText =
                !(!string.IsNullOrWhiteSpace(ApplianceNetworkSettings.ProxyAddress)
                || !string.IsNullOrWhiteSpace(ApplianceNetworkSettings.ProxyPort)
                || !string.IsNullOrWhiteSpace(ApplianceNetworkSettings.ProxyUsername)
                || !string.IsNullOrWhiteSpace(ApplianceNetworkSettings.ProxyPassword))
                    ? LanguageResources.None
                    : LanguageResources.ManualProxy;
        }

        private async void ExecuteNextCommand(object obj)
        {
            Logger.LogEvent("User has pressed the next button.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // ValidateFields must pass first; a failed validation leaves the dialog open
                    // with no message from this method.
                    if (ValidateFields())
                    {
                        // On Android an SSID over 20 characters is refused with the
                        // WiFiNameTooLong dialog, whatever MaxLength is. For example, a
                        // 25-character name passes on other platforms but stops here on Android.
                        if (ApplianceNetworkSettings.SSID.Length > 20 && Device.RuntimePlatform == "Android")
                        {
                            Logger.LogEvent("SSID is too long");
                            await ShowSimpleDialogMessage(_dialogMessages.WiFiNameTooLong);
                        }
                        // Validation OK
                        else
                        {
                            var param = new NavigationParameters();
                            // The previous page receives the whole settings object under this key,
                            // which is how the entered values leave the dialog.
                            param.Add("applianceNetworkSettings", ApplianceNetworkSettings);
                            await base.NavigationService.GoBackAsync(param);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from validation, the dialog or navigation are logged, and the
                    // dialog stays open.
                    Logger.LogException(ex);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        #endregion

        #region Methods
        private bool ValidateFields()
        {
            Logger.LogEvent("Executing ValidateFields.");

            var ssidValidationOK = false;
            var staticAndProxyOk = false;

            // The SSID validator runs only when typing is allowed and the SSID is null or empty.
            // In every other case, including a read-only SSID passed in, the SSID counts as valid.
            if (AllowSSIDEntry && string.IsNullOrEmpty(ApplianceNetworkSettings.SSID))
            {
                ssidValidationOK = ApplianceNetworkSettings.ValidateProperty("SSID");
            }
            else
            {
                ssidValidationOK = true;   // This will not be validated as it is a readonly value
            }

            // The && chain stops at the first property that fails, so properties after it are not
            // validated in this call. For example, a bad ProxyPort means the StaticIP check never
            // runs.
            staticAndProxyOk = ApplianceNetworkSettings.ValidateProperty("ProxyAddress")
                               && ApplianceNetworkSettings.ValidateProperty("ProxyPort")
                               && ApplianceNetworkSettings.ValidateProperty("StaticIP")
                               && ApplianceNetworkSettings.ValidateProperty("StaticIPGateway")
                               && ApplianceNetworkSettings.ValidateProperty("StaticIPSubnet")
                               && ApplianceNetworkSettings.ValidateProperty("DnsServer1")
                               && ApplianceNetworkSettings.ValidateProperty("DnsServer2");

            Logger.LogEvent($"Validation completed. Is SSID Ok: {ssidValidationOK}. Is proxy and Static OK: {staticAndProxyOk}.");

            // Both groups must pass for Next to proceed.
            return ssidValidationOK && staticAndProxyOk;
        }

        #endregion
    }
}
