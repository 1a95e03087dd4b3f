/*
 * Holds the one-byte value carried by characteristic 5015 of service 5000, with a size of 1,
 * readable and writable without a write response. The first received byte becomes DHCPStaticIp,
 * and the stored byte is encoded back through ByteArrayHelper.GetBytes when writing.
 */
using System.Linq;
using MobileControls.Common.Utils;

namespace TorreVia.Model.BluetoothParameters
{
    /// <summary>
    /// Expression Class related to DHCP Static IP Setting
    /// </summary>
    public class DhcpStaticIpParameter : BluetoothParameter
    {
        private byte _dhcpStaticIp;

        public DhcpStaticIpParameter() : base(
            GattCharacteristicsUuid: "00005015-0000-1000-8000-00805F9B34FB", "5015",
            GattCharService: "00005000-0000-1000-8000-00805F9B34FB", 1,
            isReadable: true,
            isWritable: true,
            isWriteWithResponse: false)
        {
        }

        public byte DHCPStaticIp
        {

            get => _dhcpStaticIp;
            set
            {
                // An equal byte returns before SetProperty, so repeated reads of the same value do
                // nothing.
                if (_dhcpStaticIp == value) return;
                SetProperty(ref _dhcpStaticIp, value);
            }
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            if (data != null)
            {
                // Only index 0 is read, so an empty array throws here while null was filtered out
                // above.
                DHCPStaticIp = data[0];
            }
        }


        public override byte[] GetBytesFromObject()
        {
            var heartRateBytes = ByteArrayHelper.GetBytes(DHCPStaticIp);
            var buffer = heartRateBytes.ToArray();
            return buffer;
        }
    }
}
