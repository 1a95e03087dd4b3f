/*
 * Outcomes an add-appliance dialog reports: validation error, success or connection failure.
 */
namespace TorreVia.Common.Constants
{
    public enum AddApplianceDialogResult
    {
        ValidationErrorOccurred,
        ApplianceAddedSuccessfully,
        ConnectionToApplianceError
    }
}
