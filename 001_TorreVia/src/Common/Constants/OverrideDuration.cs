namespace TorreVia.Common.Constants
{
    public enum OverrideDuration
    {
        Continuous,
        UntilNextScheduleChange,
        UntilDate
    }
}
