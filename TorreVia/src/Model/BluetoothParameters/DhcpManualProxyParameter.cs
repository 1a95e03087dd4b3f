/*
 * Holds the one-byte value carried by characteristic 5016 of service 5000, declared with a
 * parameter size of 1 and read and written without a write response. SetObjectFromBytes takes the
 * first byte of what arrives. GetBytesFromObject encodes the stored byte with
 * ByteArrayHelper.GetBytes and copies it into a new array for sending.
 */
using System.Linq;
using MobileControls.Common.Utils;

namespace TorreVia.Model.BluetoothParameters
{
    /// <summary>
    /// Expression Class related to DHCP Manual Proxy Setting
    /// </summary>
    public class DhcpManualProxyParameter : BluetoothParameter
    {
        private byte _dhcpManualProxy;

        public DhcpManualProxyParameter() : base(
            GattCharacteristicsUuid: "00005016-0000-1000-8000-00805F9B34FB", "5016",
            GattCharService: "00005000-0000-1000-8000-00805F9B34FB", parameterSize: 1,
            isReadable: true,
            isWritable: true,
            isWriteWithResponse: false)
        {
        }

        public byte DHCPManualProxy
        {

            get => _dhcpManualProxy;
            set
            {
                // Returning on an equal byte keeps SetProperty from running when the same value is
                // read again.
                if (_dhcpManualProxy == value) return;
                SetProperty(ref _dhcpManualProxy, value);
            }
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            if (data != null)
            {
                // Only index 0 is read, so an empty array throws here while null was filtered out
                // above.
                DHCPManualProxy = data[0];
            }
        }


        public override byte[] GetBytesFromObject()
        {
            var heartRateBytes = ByteArrayHelper.GetBytes(DHCPManualProxy);
            var buffer = heartRateBytes.ToArray();
            return buffer;
        }
    }
}
