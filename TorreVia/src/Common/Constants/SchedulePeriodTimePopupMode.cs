namespace TorreVia.Common.Constants
{
    /// <summary>
    /// Whether the schedule period time popup adds a period (0) or edits one (1).
    /// </summary>
    public enum SchedulePeriodTimePopupMode
    {
        Add,
        Edit
    }
}
