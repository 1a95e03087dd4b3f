/*
 * Appliance check outcomes: invalid, valid, already linked elsewhere, or missing from IoT Hub.
 */
namespace TorreVia.Common.Constants
{
    public enum ApplianceValidationResultCodes
    {
        Invalid,
        Valid,
        LinkedToAZoneInCurrentSite,
        LinkedToAZoneInOneOfUsersOtherSites,
        LinkedToAnotherUsersSite,
        NotRegisteredInIoTHub
    }
}
