/*
 * Keeps the static gateway address as a string for characteristic 5005 of service 5000, with a
 * declared size of 4 bytes, readable and writable without a write response. Received bytes are
 * decoded by ByteArrayHelper.ReadIp, and the string is encoded for writing by
 * GetByteArrayForIPAddress, with the result copied into a new array.
 */
using System;
using System.Linq;
using TorreVia.Model;
using MobileControls.Common.Utils;

namespace TorreVia.Model.BluetoothParameters
{
    public class StaticGatewayParameter : BluetoothParameter
    {
        private string _staticGateway;

        public StaticGatewayParameter() : base(
            GattCharacteristicsUuid: "00005005-0000-1000-8000-00805F9B34FB", "5005",
            GattCharService: "00005000-0000-1000-8000-00805F9B34FB", 4,
            isReadable: true,
            isWritable: true,
            isWriteWithResponse: false)
        {
        }

        public string StaticGateway
        {
            get => _staticGateway;
            set
            {
                if (string.Equals(_staticGateway, value, StringComparison.Ordinal)) return;
                SetProperty(ref _staticGateway, value);
            }
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            // A null array leaves the previous gateway value untouched.
            if (data != null)
            {
                StaticGateway = ByteArrayHelper.ReadIp(data);
            }
        }


        public override byte[] GetBytesFromObject()
        {
            var heartRateBytes = ByteArrayHelper.GetByteArrayForIPAddress(StaticGateway);
            var buffer = heartRateBytes.ToArray();
            return buffer;
        }
    }
}
