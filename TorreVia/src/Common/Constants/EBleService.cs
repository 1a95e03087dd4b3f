/*
 * Holds the full UUID string of the network connection Ble service.
 */
namespace TorreVia.Common.Constants
{
    public static class EBleService
    {
        public const string ServiceNetworkConnection = "00005000-0000-1000-8000-00805F9B34FB";
    }
}
