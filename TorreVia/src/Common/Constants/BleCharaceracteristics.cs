/*
 * Integer positions for sixteen network settings, in the same order as the BleParameterShortId
 * entries.
 */
namespace TorreVia.Common.Constants
{
    public static class BleCharaceracteristics
    {
        /// <summary>
        /// Each value equals its BleParameterShortId number minus 5001: SSID 0 pairs with 5001,
        /// ConnectionStatus 11 with 5012, and DHCPManualProxy 15 with 5016.
        /// </summary>
        public const int SSID = 0;
        public const int Password = 1;
        public const int StaticIP = 2;
        public const int StaticNetmask = 3;
        public const int StaticGateway = 4;
        public const int StaticDNS_1 = 5;
        public const int StaticDNS_2 = 6;
        public const int ProxyServer = 7;
        public const int ProxyPort = 8;
        public const int ProxyUsername = 9;
        public const int ProxyPassword = 10;
        public const int ConnectionStatus = 11;
        public const int ConnectionStatusString = 12;
        public const int ConnectionType = 13;
        public const int DHCPStaticIP = 14;
        public const int DHCPManualProxy = 15;

    }
}
