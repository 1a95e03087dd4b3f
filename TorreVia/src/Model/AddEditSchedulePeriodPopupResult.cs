using TorreVia.Common.Constants;

namespace TorreVia.Model
{
    /// <summary>
    /// Result of the schedule period popups: the time and mode chosen for a period of SelectedDay.
    /// </summary>
    public class AddEditSchedulePeriodPopupResult
    {
        public short TimeSelectedInMinutes { get; set; }
        public SchedulePeriodTimePopupMode SchedulePeriodTimePopupMode { get; set; }
        public DirectSchedulePeriod SelectedSchedulePeriod { get; set; }
        public ScheduleMode SelectedMode { get; set; }
        public short SelectedDay { get; set; }
    }
}
