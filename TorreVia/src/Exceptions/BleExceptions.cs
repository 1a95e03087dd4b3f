using System;

namespace TorreVia
{
    // Thrown by BleService and the Wi-Fi set-up over Bluetooth.

    /// <summary>
    /// No appliance is connected over Bluetooth.
    /// </summary>
    public class DeviceNotConnectedException : Exception
    {
        public DeviceNotConnectedException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The connected appliance's characteristics have not been found.
    /// </summary>
    public class CharacteristicsNotDiscovered : Exception
    {
        public CharacteristicsNotDiscovered(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The connected appliance showed no Bluetooth services.
    /// </summary>
    public class CouldNotDiscoverServicesException : Exception
    {
        public CouldNotDiscoverServicesException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// A characteristic of the appliance could not be read or written.
    /// </summary>
    public class ReadWriteCharacteristicException : Exception
    {
        public ReadWriteCharacteristicException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The appliance did not take a value written to it.
    /// </summary>
    public class CharacteristicFailedWriteException : Exception
    {
        public CharacteristicFailedWriteException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The phone's Bluetooth is off.
    /// </summary>
    public class BluetoothNotSwitchedOnException : Exception
    {
        public BluetoothNotSwitchedOnException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The appliance has forgotten its pairing with the phone.
    /// </summary>
    public class PeerRemovedBondException : Exception
    {
        public PeerRemovedBondException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The appliance did not answer the request for a larger MTU in time.
    /// </summary>
    public class MtuTimeoutException : Exception
    {
        public MtuTimeoutException(string message) : base(message)
        {
        }
    }
}
