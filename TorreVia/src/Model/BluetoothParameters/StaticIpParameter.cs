/*
 * Keeps the static IP address as a string for characteristic 5003 of service 5000, with a declared
 * size of 4 bytes, readable and writable without a write response. ByteArrayHelper.ReadIp produces
 * the string from received bytes, and GetByteArrayForIPAddress produces the bytes sent back,
 * copied into a new array.
 */
using System;
using System.Linq;
using TorreVia.Model;
using MobileControls.Common.Utils;

namespace TorreVia.Model.BluetoothParameters
{
    public class StaticIpParameter : BluetoothParameter
    {
        private string _staticIp;

        public StaticIpParameter() : base(
            GattCharacteristicsUuid: "00005003-0000-1000-8000-00805F9B34FB", "5003",
            GattCharService: "00005000-0000-1000-8000-00805F9B34FB", 4,
            isReadable: true,
            isWritable: true,
            isWriteWithResponse: false)
        {
        }

        public string StaticIp
        {
            get => _staticIp;
            set
            {
                if (string.Equals(_staticIp, value, StringComparison.Ordinal)) return;
                SetProperty(ref _staticIp, value);
            }
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            // Null input leaves the stored address as it was.
            if (data != null)
            {
                StaticIp = ByteArrayHelper.ReadIp(data);
            }
        }


        public override byte[] GetBytesFromObject()
        {
            var heartRateBytes = ByteArrayHelper.GetByteArrayForIPAddress(StaticIp);
            var buffer = heartRateBytes.ToArray();
            return buffer;
        }
    }
}
