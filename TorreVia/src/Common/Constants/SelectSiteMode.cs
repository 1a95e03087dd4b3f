namespace TorreVia.Common.Constants
{
    /// <summary>
    /// Purpose of a site selection: users, schedules, the overview, or applying or copying a
    /// schedule.
    /// </summary>
    public enum SelectSiteMode
    {
        User,
        Schedule,
        SiteOverview,
        ApplyScheduleTo,
        CopyScheduleTo
    }

}
