/*
 * Override target modes: Away 0, Eco 1, Comfort 2, Shutdown 3. Casting one to ApplianceMode does
 * not map it, since there Away 0 would become Timer.
 */
namespace TorreVia.Common.Constants
{
    public enum OverrideMode
    {
        Away,
        Eco,
        Comfort,
        Shutdown
    }

}
