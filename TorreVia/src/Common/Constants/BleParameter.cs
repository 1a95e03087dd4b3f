/*
 * Ble identifiers for the software version, command, disconnect and network settings, written once
 * as full 128-bit UUID strings and once as short ids. Most full UUIDs use the Bluetooth base UUID
 * ending -0000-1000-8000-00805F9B34FB, where the 16-bit id sits in the first group. So
 * 00005001-0000-1000-8000-00805F9B34FB pairs with short id 5001. An entry changed in one class
 * must be changed in the other to keep that pairing.
 */
namespace TorreVia.Common.Constants
{
    public static class BleParameter
    {
        /// <summary>
        /// The text is upper case, so a case-sensitive string comparison against lower-case UUID
        /// text finds no match.
        /// </summary>
        public const string SwVersion = "00002001-0000-1000-8000-00805F9B34FB";
        /// <summary>
        /// Command uses its own 128-bit UUID rather than the base one, so it has no 16-bit short
        /// form. Like Disconnect, it has no BleParameterShortId entry.
        /// </summary>
        public const string Command = "00060001-F8CE-11E4-ABF4-0002A5D5C51C";
        public const string Disconnect = "0000700F-0000-1000-8000-00805F9B34FB";
        public const string SSID = "00005001-0000-1000-8000-00805F9B34FB";
        public const string Password = "00005002-0000-1000-8000-00805F9B34FB";
        public const string StaticIP = "00005003-0000-1000-8000-00805F9B34FB";
        public const string StaticNetmask = "00005004-0000-1000-8000-00805F9B34FB";
        public const string StaticGateway = "00005005-0000-1000-8000-00805F9B34FB";
        public const string DNS1 = "00005006-0000-1000-8000-00805F9B34FB"; //Static DNS_1
        public const string DNS2 = "00005007-0000-1000-8000-00805F9B34FB"; //Static DNS_2
        public const string ProxyServer = "00005008-0000-1000-8000-00805F9B34FB";
        public const string ProxyPort = "00005009-0000-1000-8000-00805F9B34FB";
        public const string ProxyUsername = "00005010-0000-1000-8000-00805F9B34FB";
        public const string ProxyPassword = "00005011-0000-1000-8000-00805F9B34FB";
        public const string ConnectionStatus = "00005012-0000-1000-8000-00805F9B34FB";
        public const string ConnectionStatusString = "00005013-0000-1000-8000-00805F9B34FB";
        public const string ConnectionType = "00005014-0000-1000-8000-00805F9B34FB";
        public const string DHCPStaticIp = "00005015-0000-1000-8000-00805F9B34FB";
        public const string DHCPManualProxy = "00005016-0000-1000-8000-00805F9B34FB";
    }

    /// <summary>
    /// Holds seventeen entries: SwVersion plus the sixteen settings 5001 to 5016. It omits Command
    /// and Disconnect.
    /// </summary>
    public static class BleParameterShortId
    {
        public const string SwVersion = "2001";
        public const string SSID = "5001";
        public const string Password = "5002";
        public const string StaticIP = "5003";
        public const string StaticNetmask = "5004";
        public const string StaticGateway = "5005";
        public const string DNS1 = "5006"; //Static DNS_1
        public const string DNS2 = "5007"; //Static DNS_2
        public const string ProxyServer = "5008";
        public const string ProxyPort = "5009";
        public const string ProxyUsername = "5010";
        public const string ProxyPassword = "5011";
        public const string ConnectionStatus = "5012";
        public const string ConnectionStatusString = "5013";
        public const string ConnectionType = "5014";
        public const string DHCPStaticIp = "5015";
        public const string DHCPManualProxy = "5016";
    }
}
