namespace TorreVia.Common.Constants
{
    /// <summary>
    /// What a picker lists: countries, timezones, schedules or zone names.
    /// </summary>
    public enum PickerType
    {
        Country,
        Timezone,
        Schedules,
        ZoneName
    }
}
