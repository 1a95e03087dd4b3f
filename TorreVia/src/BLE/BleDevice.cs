using System.Collections.Generic;
using Plugin.BLE.Abstractions.Contracts;

namespace TorreVia.BLE
{
    /// <summary>
    /// The appliance BleService is paired with, and the characteristics found on it.
    /// </summary>
    public class BleDevice
    {
        public string ApplianceId { get; set; }
        public IDevice TargetBleDevice { get; set; }
        public List<ICharacteristic> Characteristics { get; set; }
    }
}
