/*
 * Temperature units; Celsius is 0, so it is the default value.
 */
namespace TorreVia.Common.Constants
{
    public enum TemperatureUnitType
    {
        Celsius,
        Fahrenheit
    }
}
