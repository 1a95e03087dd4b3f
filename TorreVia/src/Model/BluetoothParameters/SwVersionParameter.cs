/*
 * Reads the software version from characteristic 2001 of service 5000, declared as 3 bytes and
 * readable but not writable.
 */
using System;

namespace TorreVia.Model.BluetoothParameters
{
    public class SwVersionParameter : BluetoothParameter
    {
        public SwVersionParameter() : base(
            GattCharacteristicsUuid: "00002001-0000-1000-8000-00805F9B34FB", "2001",
            GattCharService: "00005000-0000-1000-8000-00805F9B34FB", 3,
               isReadable: true,
               isWritable: false,
               isWriteWithResponse: false)
        {
        }

        private Version versionNumber;
        public Version VersionNumber
        {
            get => versionNumber;
            set
            {
                // Version's == operator compares values, so reading an equal version again skips
                // SetProperty.
                if (versionNumber == value) return;
                SetProperty(ref versionNumber, value);
            }
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            // Arrays of any other length than ParameterSize are ignored, leaving the previous
            // version in place.
            if (data != null && data.Length == this.ParameterSize)
            {
                // The first byte is not used: the second and third bytes become major and minor,
                // so bytes 01 02 05 give version 2.5.
                VersionNumber = new Version(data[1], data[2]);
            }
        }

        public override byte[] GetBytesFromObject()
        {
            // Writing is not supported, which matches isWritable being false in the constructor.
            throw new NotSupportedException();
        }
    }
}
