/*
 * Choice between picking from MyZones (0) or creating a zone (1).
 */
namespace TorreVia.Common.Constants
{
    public enum ESelectOrCreateZone
    {
        MyZones,
        CreateZone
    }
}
