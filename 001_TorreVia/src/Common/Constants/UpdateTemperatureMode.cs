namespace TorreVia.Common.Constants
{
    public enum UpdateTemperatureMode
    {
        Comfort,
        Eco
    }
}
