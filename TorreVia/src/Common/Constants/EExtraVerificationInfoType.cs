/*
 * Extra verification cases: WongApp, or a Gdid of the wrong kind, hub versus appliance.
 */
namespace TorreVia.Common.Constants
{
    public enum EExtraVerificationInfoType
    {
        WongApp,
        GdidIsHubWhenShouldBeAppliance,
        GdidIsApplianceWhenShouldBeHub
    }
}
