/*
 * Platform contract for the device time zone as a string and whether it uses 24-hour time.
 */
namespace TorreVia.Common.DependancyService
{
	public interface ITimezone
	{
        string GetTimeZone();
        bool Is24Hour();
    }
}
