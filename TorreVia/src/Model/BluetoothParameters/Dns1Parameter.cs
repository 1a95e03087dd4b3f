/*
 * Keeps the DNS1 address as a string for characteristic 5006 of service 5000, with a declared size
 * of 4 bytes, readable and writable without a write response. ByteArrayHelper.ReadIp turns
 * received bytes into the string, and GetByteArrayForIPAddress turns the string back into bytes,
 * copied into a new array for writing.
 */
using System;
using System.Linq;
using TorreVia.Model;
using MobileControls.Common.Utils;

namespace TorreVia.Model.BluetoothParameters
{
    public class Dns1Parameter : BluetoothParameter
    {
        private string _dns1;

        public Dns1Parameter() : base(
            GattCharacteristicsUuid: "00005006-0000-1000-8000-00805F9B34FB", "5006",
            GattCharService: "00005000-0000-1000-8000-00805F9B34FB", 4,
            isReadable: true,
            isWritable: true,
            isWriteWithResponse: false)
        {
        }

        public string DNS1
        {
            get => _dns1;
            set
            {
                if (string.Equals(_dns1, value, StringComparison.Ordinal)) return;
                SetProperty(ref _dns1, value);
            }
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            // Null input leaves the stored address unchanged rather than clearing it.
            if (data != null)
            {
                DNS1 = ByteArrayHelper.ReadIp(data);
            }
        }


        public override byte[] GetBytesFromObject()
        {
            var heartRateBytes = ByteArrayHelper.GetByteArrayForIPAddress(DNS1);
            var buffer = heartRateBytes.ToArray();
            return buffer;
        }
    }
}
