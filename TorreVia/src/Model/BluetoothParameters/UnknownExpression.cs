/*
 * Stands in for an expression with no characteristic, service or size that is neither readable,
 * writable nor included in periodic reads. It ignores incoming bytes and serializes to an empty
 * array.
 */
using System;

namespace TorreVia.Model.BluetoothParameters
{
    public class UnknownExpression : BluetoothParameter
    {
        public UnknownExpression() : base(null, null, null, 0, isReadable: false, isWritable: false, includeInPeriodicRead: false)
        {
        }

        public override void SetObjectFromBytes(byte[] data)
        {
        }

        public override byte[] GetBytesFromObject()
        {
            return Array.Empty<byte>();
        }
    }
}
