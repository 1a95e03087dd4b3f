/*
 * Override lengths; Constant, Now and Timed are second names for 0, 1 and 2.
 */
namespace TorreVia.Common.Constants
{
    public enum OverrideDuration
    {
        Continuous,
        UntilNextScheduleChange,
        UntilDate,
        Constant = Continuous,
        Now = UntilNextScheduleChange,
        Timed = UntilDate
    }
}
