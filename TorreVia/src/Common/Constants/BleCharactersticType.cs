/*
 * Value formats for a Ble characteristic: unsigned integers, a UTF-8 string or a boolean.
 */
namespace TorreVia.Common.Constants
{
    public enum BleCharactersticType
    {
        Uint8,
        Uint32,
        Uint16,
        Utf8S32, //string max 32 char
        Boolean
    }
}
