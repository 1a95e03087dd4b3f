/*
 * Maps characteristic 5012 of service 5000 to an unsigned 16-bit connection status, with a
 * declared size of 2 bytes, readable and writable without a write response. Incoming bytes go
 * through ByteArrayHelper.ToLittleEndian and are read as a UInt16 from offset 0. Outgoing bytes
 * are the BitConverter bytes of the status, passed through the same helper and copied into a new
 * array.
 */
using System;
using System.Linq;
using TorreVia.Model;
using MobileControls.Common.Utils;

namespace TorreVia.Model.BluetoothParameters
{
    public class ConnectionStatusParameter : BluetoothParameter
    {
        private UInt16 _connectionStatus;

        public ConnectionStatusParameter() : base(
            GattCharacteristicsUuid: "00005012-0000-1000-8000-00805F9B34FB", "5012",
            GattCharService: "00005000-0000-1000-8000-00805F9B34FB", 2,
            isReadable: true,
            isWritable: true,
            isWriteWithResponse: false)
        {
        }

        public UInt16 ConnectionStatus
        {
            get => _connectionStatus;
            set
            {
                if (_connectionStatus == value) return;
                SetProperty(ref _connectionStatus, value);
            }
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            // Null input is ignored and the previous status stays in place.
            if (data != null)
            {
                // BitConverter.ToUInt16 needs at least two bytes from offset 0, and anything after
                // the first two is not read.
                ConnectionStatus = BitConverter.ToUInt16(ByteArrayHelper.ToLittleEndian(data), 0);
            }
        }


        public override byte[] GetBytesFromObject()
        {
            var heartRateBytes = ByteArrayHelper.ToLittleEndian(BitConverter.GetBytes(ConnectionStatus));
            var buffer = heartRateBytes.ToArray();
            return buffer;
        }
    }
}
