/*
 * Why a Ble characteristic access failed: not discovered, failed read or failed write.
 */
namespace TorreVia.Common.Constants
{
    public enum EFailedBleReadWriteType
    {
        CharacteristicNotDiscovered,
        CharacteristicFailedRead,
        CharacteristicFailedWrite
    }
}
