namespace TorreVia.Common.Constants
{
    /// <summary>
    /// Choices from a schedule's context options: ViewEdit (0), SetToZones, CopyTo or Delete.
    /// </summary>
    public enum ScheduleContextResultCodes
    {
        ViewEdit,
        SetToZones,
        CopyTo,
        Delete
    }

}
