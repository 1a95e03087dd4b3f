/*
 * Temperature to update; Heat shares 0 with Comfort, and Cool shares 1 with Eco.
 */
namespace TorreVia.Common.Constants
{
    public enum UpdateTemperatureMode
    {
        Comfort,
        Eco,
        Heat = Comfort,
        Cool = Eco
    }
}
