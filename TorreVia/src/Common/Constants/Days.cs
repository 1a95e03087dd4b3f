/*
 * Weekdays numbered Monday 0 to Sunday 6, unlike System.DayOfWeek, where Sunday is 0.
 */
namespace TorreVia.Common.Constants
{
    public enum Days
    {
        Monday,
        Tuesday,
        Wednesday,
        Thursday,
        Friday,
        Saturday,
        Sunday
    }
}
