/*
 * Holds an appliance's Wi-Fi, static addressing, DNS and proxy values as string properties. Each
 * property is checked through data-annotation attributes. Every setter compares the new value with
 * the stored one, ordinally, and returns early when they match, so SetProperty only sees real
 * changes. Only SSID is required. The five address fields share one dotted-quad pattern, and the
 * proxy fields have checks of their own.
 */
using System;
using System.ComponentModel.DataAnnotations;
using MobileControls.Common.Validation;

namespace TorreVia.Model
{
    /// <summary>
    /// The Wi-Fi settings the user enters for an appliance; they are written to it over Bluetooth.
    /// The address and port checks accept an empty value, as these fields are optional.
    /// </summary>
    public class ApplianceNetworkSettings : ValidatableBase
    {
        private const string IpAddress = @"^((25[0-5]|2[0-4][0-9]|1?[0-9]?[0-9])\.){3}(25[0-5]|2[0-4][0-9]|1?[0-9]?[0-9])$";
        /// <summary>
        /// A single message shared by every field that uses the IpAddress pattern.
        /// </summary>
        private const string InvalidIpAddress = "This is not a valid IP address.";

        /// <summary>
        /// Backing fields for the properties below; each is written only through its property's
        /// SetProperty call.
        /// </summary>
        private string _ssid;
        private string _wifiPassword;
        private string _staticIP;
        private string _staticIPSubnet;
        private string _staticIPGateway;
        private string _dnsServer1;
        private string _dnsServer2;
        private string _proxyAddress;
        private string _proxyPort;
        private string _proxyUsername;
        private string _proxyPassword;

        /// <summary>
        /// Required is the only rule on the network name, so any non-empty text passes, including
        /// spaces.
        /// </summary>
        [Required]
        public string SSID
        {
            get => _ssid;
            set
            {
                // The comparison is ordinal and so case-sensitive: "Home" and "home" count as
                // different values and both reach SetProperty.
                if (string.Equals(_ssid, value, StringComparison.Ordinal)) return;
                SetProperty(ref _ssid, value);
            }
        }

        /// <summary>
        /// No attribute here, so the password is accepted as entered, whatever its length or
        /// content.
        /// </summary>
        public string WifiPassword
        {
            get => _wifiPassword;
            set
            {
                if (string.Equals(_wifiPassword, value, StringComparison.Ordinal)) return;
                SetProperty(ref _wifiPassword, value);
            }
        }

        [RegularExpression(IpAddress, ErrorMessage = InvalidIpAddress)]
        public string StaticIP
        {
            get => _staticIP;
            set
            {
                if (string.Equals(_staticIP, value, StringComparison.Ordinal)) return;
                SetProperty(ref _staticIP, value);
            }
        }

        [RegularExpression(IpAddress, ErrorMessage = InvalidIpAddress)]
        public string StaticIPSubnet
        {
            get => _staticIPSubnet;
            set
            {
                if (string.Equals(_staticIPSubnet, value, StringComparison.Ordinal)) return;
                SetProperty(ref _staticIPSubnet, value);
            }
        }

        [RegularExpression(IpAddress, ErrorMessage = InvalidIpAddress)]
        public string StaticIPGateway
        {
            get => _staticIPGateway;
            set
            {
                if (string.Equals(_staticIPGateway, value, StringComparison.Ordinal)) return;
                SetProperty(ref _staticIPGateway, value);
            }
        }

        [RegularExpression(IpAddress, ErrorMessage = InvalidIpAddress)]
        public string DnsServer1
        {
            get => _dnsServer1;
            set
            {
                if (string.Equals(_dnsServer1, value, StringComparison.Ordinal)) return;
                SetProperty(ref _dnsServer1, value);
            }
        }

        [RegularExpression(IpAddress, ErrorMessage = InvalidIpAddress)]
        public string DnsServer2
        {
            get => _dnsServer2;
            set
            {
                if (string.Equals(_dnsServer2, value, StringComparison.Ordinal)) return;
                SetProperty(ref _dnsServer2, value);
            }
        }

        /// <summary>
        /// Any text without whitespace passes, so both host names and addresses are accepted here.
        /// </summary>
        [RegularExpression(@"^[^\s]*$", ErrorMessage = "This field contains invalid characters.")]
        public string ProxyAddress
        {
            get => _proxyAddress;
            set
            {
                if (string.Equals(_proxyAddress, value, StringComparison.Ordinal)) return;
                SetProperty(ref _proxyAddress, value);
            }
        }

        /// <summary>
        /// Accepts one to five ASCII digits or nothing; only the digit count is checked, not the
        /// numeric value.
        /// </summary>
        [RegularExpression(@"^([0-9]{1,5})?$", ErrorMessage = "This is not a valid port.")]
        public string ProxyPort
        {
            get => _proxyPort;
            set
            {
                if (string.Equals(_proxyPort, value, StringComparison.Ordinal)) return;
                SetProperty(ref _proxyPort, value);
            }
        }

        /// <summary>
        /// Neither proxy credential has a validation attribute.
        /// </summary>
        public string ProxyUsername
        {
            get => _proxyUsername;
            set
            {
                if (string.Equals(_proxyUsername, value, StringComparison.Ordinal)) return;
                SetProperty(ref _proxyUsername, value);
            }
        }

        /// <summary>
        /// Stored and compared like the other fields, with no masking at this level.
        /// </summary>
        public string ProxyPassword
        {
            get => _proxyPassword;
            set
            {
                if (string.Equals(_proxyPassword, value, StringComparison.Ordinal)) return;
                SetProperty(ref _proxyPassword, value);
            }
        }
    }
}
