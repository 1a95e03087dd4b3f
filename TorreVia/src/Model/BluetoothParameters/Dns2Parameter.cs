/*
 * Keeps the DNS2 address as a string for characteristic 5007 of service 5000, with a declared size
 * of 4 bytes, readable and writable without a write response. Received bytes become text through
 * ByteArrayHelper.ReadIp, and the text is encoded back with GetByteArrayForIPAddress before
 * writing.
 */
using System;
using System.Linq;
using TorreVia.Model;
using MobileControls.Common.Utils;

namespace TorreVia.Model.BluetoothParameters
{
    public class Dns2Parameter : BluetoothParameter
    {
        private string _dns2;

        public Dns2Parameter() : base(
            GattCharacteristicsUuid: "00005007-0000-1000-8000-00805F9B34FB", "5007",
            GattCharService: "00005000-0000-1000-8000-00805F9B34FB", 4,
            isReadable: true,
            isWritable: true,
            isWriteWithResponse: false)
        {
        }

        public string DNS2
        {
            get => _dns2;
            set
            {
                if (string.Equals(_dns2, value, StringComparison.Ordinal)) return;
                SetProperty(ref _dns2, value);
            }
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            // A null array is ignored, so the previous address stays in place.
            if (data != null)
            {
                DNS2 = ByteArrayHelper.ReadIp(data);
            }
        }


        public override byte[] GetBytesFromObject()
        {
            var heartRateBytes = ByteArrayHelper.GetByteArrayForIPAddress(DNS2);
            var buffer = heartRateBytes.ToArray();
            return buffer;
        }
    }
}
