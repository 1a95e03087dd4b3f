namespace TorreVia.Common.Constants
{
    /// <summary>
    /// Choices from the schedule options: import, copy, copy a daily plan, set zones, or reset a
    /// daily plan.
    /// </summary>
    public enum ScheduleOptionsContextResultCodes
    {
        ImportScheduleFrom,
        CopyScheduleTo,
        CopyDailyPlan,
        SetScheduleForZones,
        ResetDailyPlan
    }

}
