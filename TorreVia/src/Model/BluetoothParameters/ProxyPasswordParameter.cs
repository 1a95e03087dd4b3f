/*
 * Carries the proxy password string for characteristic 5011 of service 5000, declared as 32 bytes
 * and marked writable but not readable, without a write response. It shares the Password property
 * name with the Wi-Fi password class, so the two differ only by the characteristic each one
 * targets. Bytes are encoded and decoded through ByteArrayHelper.
 */
using System;
using System.Linq;
using TorreVia.Model;
using MobileControls.Common.Utils;

namespace TorreVia.Model.BluetoothParameters
{
    public class ProxyPasswordParameter : BluetoothParameter
    {
        private string _password;

        public ProxyPasswordParameter() : base(
            GattCharacteristicsUuid: "00005011-0000-1000-8000-00805F9B34FB", "5011",
            GattCharService: "00005000-0000-1000-8000-00805F9B34FB", 32,
            isReadable: false,
            isWritable: true,
            isWriteWithResponse: false)
        {
        }

        public string Password
        {
            get => _password;
            set
            {
                // Two nulls compare equal here, so clearing an already empty value does not call
                // SetProperty.
                if (string.Equals(_password, value, StringComparison.Ordinal)) return;
                SetProperty(ref _password, value);
            }
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            if (data != null)
            {
                Password = ByteArrayHelper.ReadString(data);
            }
        }


        public override byte[] GetBytesFromObject()
        {
            var heartRateBytes = ByteArrayHelper.GetBytes(Password);
            var buffer = heartRateBytes.ToArray();
            return buffer;
        }
    }
}
