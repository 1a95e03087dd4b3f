/*
 * Ble adapter states; Unknown is pinned to 0, so it is the default value.
 */
namespace TorreVia.Common.Constants
{
    public enum BleAdapterStatus
    {
        Unknown = 0,
        Resetting,
        Unsupported,
        Unauthorized,
        PoweredOff,
        PoweredOn
    }
}
