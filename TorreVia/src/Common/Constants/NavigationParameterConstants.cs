/*
 * Holds the keys under which pages pass values to one another while navigating. A value only
 * arrives when the sender and the receiver use the same key. These are const fields, so their text
 * is copied into every assembly that uses them. Changing a value therefore needs those assemblies
 * rebuilt.
 */
namespace TorreVia.Common.Constants
{
    /// <summary>
    /// Keys of navigation parameters; each equals the literal the receiving view models read.
    /// </summary>
    public static class NavigationParameterConstants
    {
        public const string NavigationMode = "navigationMode";
        public const string SiteId = "siteId";
        public const string CurrentSiteId = "currentSiteId";
        public const string SelectedSchedule = "selectedSchedule";
        public const string CurrentScheduleId = "currentScheduleId";
        public const string SelectedAppliance = "selectedAppliance";
        /// <summary>
        /// Each key names one value in a parameter set. Adding a key here changes nothing until
        /// both the sender and the receiver use it.
        /// </summary>
        public const string SelectSiteMode = "selectSiteMode";
        public const string SelectZoneMode = "selectZoneMode";
        public const string SelectScheduleMode = "selectScheduleMode";
        public const string SiteInvitationResult = "siteInvitationResult";
        public const string FromSelectSite = "fromSelectSite";
        public const string CommonDialogConfig = "commonDialogConfig";
        public const string Config = "config";
        public const string CardsList = "cardsList";
        public const string ShowInfoCards = "showInfoCards";
        /// <summary>
        /// Unlike the other keys, this one starts with a capital letter. Renaming it must keep the
        /// exact literal that the receivers look up.
        /// </summary>
        public const string UpdateSchedules = "UpdateSchedules";
        public const string SchedulePeriodTimePopupMode = "schedulePeriodTimePopupMode";
        public const string SelectedSchedulePeriod = "selectedSchedulePeriod";
        public const string SelectedDay = "selectedDay";
        public const string ExistingTimesInSchedule = "existingTimesInSchedule";
        public const string IsFirstPeriod = "isFirstPeriod";
        public const string TimePickerType = "timePickerType";
        public const string SelectedTime = "selectedTime";
        public const string SetupHelpCard = "setupHelpCard";
        public const string AddEditSchedulePeriodPopupResult = "addEditSchedulePeriodPopupResult";
    }
}
