/*
 * Keeps the proxy port as text while characteristic 5009 of service 5000 carries it in a declared
 * 2 bytes, readable and writable without a write response. Incoming bytes become a string through
 * ByteArrayHelper.UInt16StringFromBytes, and outgoing text goes through GetByteArrayForU16Int, so
 * the property holds a string even though the device value is a 16-bit number.
 */
using System;
using System.Linq;
using TorreVia.Model;
using MobileControls.Common.Utils;

namespace TorreVia.Model.BluetoothParameters
{
    public class ProxyPortParameter : BluetoothParameter
    {
        private string _proxyPort;

        public ProxyPortParameter() : base(
            GattCharacteristicsUuid: "00005009-0000-1000-8000-00805F9B34FB", "5009",
            GattCharService: "00005000-0000-1000-8000-00805F9B34FB", 2,
            isReadable: true,
            isWritable: true,
            isWriteWithResponse: false)
        {
        }

        public string ProxyPort
        {
            get => _proxyPort;
            set
            {
                // The comparison is on the text, so "80" and "080" count as different values.
                if (string.Equals(_proxyPort, value, StringComparison.Ordinal)) return;
                SetProperty(ref _proxyPort, value);
            }
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            if (data != null)
            {
                ProxyPort = ByteArrayHelper.UInt16StringFromBytes(data);
            }
        }


        public override byte[] GetBytesFromObject()
        {
            var heartRateBytes = ByteArrayHelper.GetByteArrayForU16Int(ProxyPort);
            var buffer = heartRateBytes.ToArray();
            return buffer;
        }
    }
}
