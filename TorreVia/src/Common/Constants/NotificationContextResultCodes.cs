namespace TorreVia.Common.Constants
{
    /// <summary>
    /// Choices the notification context options return, from Select (0) through ClearNotifications
    /// (3).
    /// </summary>
    public enum NotificationContextResultCodes
    {
        Select,
        SelectAll,
        MarkAsRead,
        ClearNotifications
    }

}
