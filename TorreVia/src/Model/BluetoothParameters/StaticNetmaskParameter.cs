/*
 * Keeps the static netmask as a string for characteristic 5004 of service 5000, with a declared
 * size of 4 bytes, readable and writable without a write response. It uses the same IP conversions
 * as the address parameters: ByteArrayHelper.ReadIp when reading and GetByteArrayForIPAddress when
 * writing, with the result copied into a new array.
 */
using System;
using System.Linq;
using TorreVia.Model;
using MobileControls.Common.Utils;

namespace TorreVia.Model.BluetoothParameters
{
    public class StaticNetmaskParameter : BluetoothParameter
    {
        private string _staticNetmask;

        public StaticNetmaskParameter() : base(
            GattCharacteristicsUuid: "00005004-0000-1000-8000-00805F9B34FB", "5004",
            GattCharService: "00005000-0000-1000-8000-00805F9B34FB", 4,
            isReadable: true,
            isWritable: true,
            isWriteWithResponse: false)
        {
        }

        public string StaticNetmask
        {
            get => _staticNetmask;
            set
            {
                if (string.Equals(_staticNetmask, value, StringComparison.Ordinal)) return;
                SetProperty(ref _staticNetmask, value);
            }
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            // A null array is skipped, so the previous netmask remains.
            if (data != null)
            {
                StaticNetmask = ByteArrayHelper.ReadIp(data);
            }
        }


        public override byte[] GetBytesFromObject()
        {
            var heartRateBytes = ByteArrayHelper.GetByteArrayForIPAddress(StaticNetmask);
            var buffer = heartRateBytes.ToArray();
            return buffer;
        }
    }
}
