/*
 * Connection states of a Ble device; Disconnected is 0, the default value.
 */
namespace TorreVia.Common.Constants
{
    public enum BleDeviceState
    {
        Disconnected,
        Connecting,
        Connected
    }
}
