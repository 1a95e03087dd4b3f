/*
 * Two result codes for adding an appliance; Invalid is 0, the default value.
 */
namespace TorreVia.Common.Constants
{
    public enum AddApplianceResultCodes
    {
        Invalid,
        ApplianceAddedSuccessfully
    }
}
