/*
 * Platform Wi-Fi contract: check or switch on Wi-Fi, open settings, or start a network scan.
 */
namespace TorreVia.Common.DependancyService
{
    public interface IWifiNetworkReceiver
    {
        bool IsWiFiSwitchedOn();
        void TurnOnWiFi();
		bool OpenWiFiSettings();
		bool StartWifiNetworkScan();
    }
}
