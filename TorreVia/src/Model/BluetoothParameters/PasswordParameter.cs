/*
 * Carries a password string for characteristic 5002 of service 5000, declared as 32 bytes and
 * marked writable but not readable, without a write response. The text is encoded with
 * ByteArrayHelper.GetBytes before sending. SetObjectFromBytes still decodes with ReadString
 * whenever it is handed a non-null array.
 */
using System;
using System.Linq;
using TorreVia.Model;
using MobileControls.Common.Utils;

namespace TorreVia.Model.BluetoothParameters
{
    public class PasswordParameter : BluetoothParameter
    {
        private string _password;

        public PasswordParameter() : base(
            GattCharacteristicsUuid: "00005002-0000-1000-8000-00805F9B34FB", "5002",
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
                // Ordinal equality is case-sensitive, so a change in letter case counts as a new
                // value and reaches SetProperty.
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
