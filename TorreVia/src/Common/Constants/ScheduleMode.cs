namespace TorreVia.Common.Constants
{
    /// <summary>
    /// Schedule period modes, with the same numbers as OverrideMode: Away 0, Eco 1, Comfort 2,
    /// Shutdown 3.
    /// </summary>
    public enum ScheduleMode
    {
        Away,
        Eco,
        Comfort,
        Shutdown
    }
}
