/*
 * Keeps the SSID string for characteristic 5001 of service 5000, declared as 32 bytes, readable
 * and writable without a write response. ByteArrayHelper.ReadString turns received bytes into the
 * SSID, and GetBytes turns the stored SSID back into bytes, copied into a new array for writing.
 */
using System;
using System.Linq;
using TorreVia.Model;
using MobileControls.Common.Utils;

namespace TorreVia.Model.BluetoothParameters
{
    public class SsidParameter : BluetoothParameter
    {
        private string _ssid;

        public SsidParameter() : base(
            GattCharacteristicsUuid: "00005001-0000-1000-8000-00805F9B34FB", "5001",
            GattCharService: "00005000-0000-1000-8000-00805F9B34FB", 32,
            isReadable: true,
            isWritable: true,
            isWriteWithResponse: false)
        {
        }

        public string SSID
        {
            get => _ssid;
            set
            {
                if (string.Equals(_ssid, value, StringComparison.Ordinal)) return;
                SetProperty(ref _ssid, value);
            }
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            if (data != null)
            {
                // Null input is ignored, so the current SSID is kept rather than cleared.
                SSID = ByteArrayHelper.ReadString(data);
            }
        }


        public override byte[] GetBytesFromObject()
        {
            var heartRateBytes = ByteArrayHelper.GetBytes(SSID);
            var buffer = heartRateBytes.ToArray();
            return buffer;
        }
    }
}
