/*
 * Kinds of connect-to-appliance dialog, from Ble bonding to reusing an existing SSID.
 */
namespace TorreVia.Common.Constants
{
    public enum ConnectToApplianceDialogType
    {
        BLEBonding,
        BLEWriteCharacteristics,
        BLEBondAndRead,
        AddNewAppliance,
        ExistingSSID
    };
}
