/*
 * Maps characteristic 5014 of service 5000 to a single connection type byte, readable and writable
 * without a write response. Reading keeps just the first received byte, and writing encodes that
 * byte through ByteArrayHelper.GetBytes.
 */
using System.Linq;
using TorreVia.Model;
using MobileControls.Common.Utils;

namespace TorreVia.Model.BluetoothParameters
{
    public class ConnectionTypeParameter : BluetoothParameter
    {
        private byte _connectionType;

        public ConnectionTypeParameter() : base(
            GattCharacteristicsUuid: "00005014-0000-1000-8000-00805F9B34FB", "5014",
            GattCharService: "00005000-0000-1000-8000-00805F9B34FB", 1,
            isReadable: true,
            isWritable: true,
            isWriteWithResponse: false)
        {
        }

        public byte ConnectionType
        {
            get => _connectionType;
            set
            {
                if (_connectionType == value) return;
                SetProperty(ref _connectionType, value);
            }
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            if (data != null)
            {
                // A non-null but empty array makes this index throw IndexOutOfRangeException, and
                // bytes after the first are ignored.
                ConnectionType = data[0];
            }
        }


        public override byte[] GetBytesFromObject()
        {
            var heartRateBytes = ByteArrayHelper.GetBytes(ConnectionType);
            var buffer = heartRateBytes.ToArray();
            return buffer;
        }
    }
}
