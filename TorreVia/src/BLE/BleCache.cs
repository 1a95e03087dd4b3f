using Plugin.BLE.Abstractions.Contracts;

namespace TorreVia.BLE
{
    /// <summary>
    /// What the app keeps of the appliance it last reached over Bluetooth: the device, once its
    /// status could be read, and whether its firmware takes a larger MTU (which allows 32
    /// characters of network name rather than 20). Cleared on sign-out.
    /// </summary>
    public static class BleCache
    {
        public static IDevice TargetBLEDevice { get; set; }
        public static bool FirmwareVersionAllowsMTURequest { get; set; }
    }
}
