/*
 * Keeps the proxy server address as a string for characteristic 5008 of service 5000, with a
 * declared size of 4 bytes, readable and writable without a write response. ByteArrayHelper.ReadIp
 * decodes received bytes into that string, and GetByteArrayForIPAddress encodes it back, copied
 * into a new array for writing.
 */
using System;
using System.Linq;
using TorreVia.Model;
using MobileControls.Common.Utils;

namespace TorreVia.Model.BluetoothParameters
{
    public class ProxyServerParameter : BluetoothParameter
    {
        private string _proxyServer;

        public ProxyServerParameter() : base(
            GattCharacteristicsUuid: "00005008-0000-1000-8000-00805F9B34FB", "5008",
            GattCharService: "00005000-0000-1000-8000-00805F9B34FB", 4,
            isReadable: true,
            isWritable: true,
            isWriteWithResponse: false)
        {
        }

        public string ProxyServer
        {
            get => _proxyServer;
            set
            {
                if (string.Equals(_proxyServer, value, StringComparison.Ordinal)) return;
                SetProperty(ref _proxyServer, value);
            }
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            // Null input is skipped, so the last decoded address remains.
            if (data != null)
            {
                ProxyServer = ByteArrayHelper.ReadIp(data);
            }
        }


        public override byte[] GetBytesFromObject()
        {
            var heartRateBytes = ByteArrayHelper.GetByteArrayForIPAddress(ProxyServer);
            var buffer = heartRateBytes.ToArray();
            return buffer;
        }
    }
}
