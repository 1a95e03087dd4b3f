namespace TorreVia.Common.Constants
{
    /// <summary>
    /// Why a schedule is picked: to import, to change a zone's schedule, to copy to others, or to
    /// add.
    /// </summary>
    public enum SelectScheduleMode
    {
        ImportSchedule,
        ChangeZoneSchedule,
        CopyScheduleToOtherSchedules,
        AddSchedule
    }
}
