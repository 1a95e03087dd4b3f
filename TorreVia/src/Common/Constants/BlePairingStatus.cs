/*
 * Pairing states of a Ble device; Unavailiable is 0, the default value.
 */
namespace TorreVia.Common.Constants
{
    public enum BlePairingStatus
    {
        Unavailiable,
        NotPaired,
        Paired
    }
}
