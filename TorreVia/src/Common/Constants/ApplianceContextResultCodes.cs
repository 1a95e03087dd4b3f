/*
 * Actions chosen for an appliance, from Rename (0) through ApplianceDetails (4).
 */
namespace TorreVia.Common.Constants
{
    public enum ApplianceContextResultCodes
    {
        Rename,
        MoveToAnotherZone,
        ChangeWiFiConnection,
        DeleteFromSite,
        ApplianceDetails
    }
}
