/*
 * Tells the Ble appliance page whether it adds an appliance or edits one.
 */
namespace TorreVia.Common.Constants
{
    public enum AddEditApplianceBlePageType
    {
        AddAppliance,
        EditAppliance
    }
}
