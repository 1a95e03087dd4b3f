/*
 * Ble bond states returned by IBluetoothExtension.GetBondState; None is 0.
 */
namespace TorreVia.Common.Constants
{
    public enum EBondState
    {
        None,
        Bonding,
        Bonded,
    }
}
