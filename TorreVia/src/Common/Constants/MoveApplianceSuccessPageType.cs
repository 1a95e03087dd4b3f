/*
 * Which success page follows a move: one appliance, several, or appliances moved after a zone
 * deletion.
 */
namespace TorreVia.Common.Constants
{
    public enum MoveApplianceSuccessPageType
    {
        SingleAppliance,
        MultipleAppliances,
        ZoneDeletedAppliancesMoved
    }
}
