/*
 * Maps characteristic 5013 of service 5000 to a connection status held as text, declared as 32
 * bytes, readable and writable without a write response. ByteArrayHelper.ReadString turns received
 * bytes into the string. GetBytesFromObject passes the current string to ByteArrayHelper.GetBytes
 * and copies the result into a new array.
 */
using System;
using System.Linq;
using TorreVia.Model;
using MobileControls.Common.Utils;

namespace TorreVia.Model.BluetoothParameters
{
    public class ConnectionStatusStringParameter : BluetoothParameter
    {
        private string _connectionStatus;

        public ConnectionStatusStringParameter() : base(
            GattCharacteristicsUuid: "00005013-0000-1000-8000-00805F9B34FB", "5013",
            GattCharService: "00005000-0000-1000-8000-00805F9B34FB", 32,
            isReadable: true,
            isWritable: true,
            isWriteWithResponse: false)
        {
        }

        public string ConnectionStatus
        {
            get => _connectionStatus;
            set
            {
                // Ordinal comparison treats two nulls as equal and is case-sensitive, so only a
                // real change of text reaches SetProperty.
                if (string.Equals(_connectionStatus, value, StringComparison.Ordinal)) return;
                SetProperty(ref _connectionStatus, value);
            }
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            if (data != null)
            {
                ConnectionStatus = ByteArrayHelper.ReadString(data);
            }
        }


        public override byte[] GetBytesFromObject()
        {
            var heartRateBytes = ByteArrayHelper.GetBytes(ConnectionStatus);
            var buffer = heartRateBytes.ToArray();
            return buffer;
        }
    }
}
