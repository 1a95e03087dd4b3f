/*
 * Keeps the proxy username string for characteristic 5010 of service 5000, declared as 32 bytes
 * and readable and writable without a write response, unlike the two password characteristics,
 * which are not readable. Text is decoded with ByteArrayHelper.ReadString and encoded with
 * GetBytes.
 */
using System;
using System.Linq;
using TorreVia.Model;
using MobileControls.Common.Utils;

namespace TorreVia.Model.BluetoothParameters
{
    public class ProxyUsernameParameter : BluetoothParameter
    {
        private string _proxyUsername;

        public ProxyUsernameParameter() : base(
            GattCharacteristicsUuid: "00005010-0000-1000-8000-00805F9B34FB", "5010",
            GattCharService: "00005000-0000-1000-8000-00805F9B34FB", 32,
            isReadable: true,
            isWritable: true,
            isWriteWithResponse: false)
        {
        }

        public string ProxyUsername
        {
            get => _proxyUsername;
            set
            {
                // Ordinal, case-sensitive comparison decides whether SetProperty runs.
                if (string.Equals(_proxyUsername, value, StringComparison.Ordinal)) return;
                SetProperty(ref _proxyUsername, value);
            }
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            if (data != null)
            {
                ProxyUsername = ByteArrayHelper.ReadString(data);
            }
        }


        public override byte[] GetBytesFromObject()
        {
            var heartRateBytes = ByteArrayHelper.GetBytes(ProxyUsername);
            var buffer = heartRateBytes.ToArray();
            return buffer;
        }
    }
}
