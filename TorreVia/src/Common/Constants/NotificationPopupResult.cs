namespace TorreVia.Common.Constants
{
    /// <summary>
    /// What the notification popup returns: accept or reject an invite, or delete.
    /// </summary>
    public enum NotificationPopupResult
    {
        AcceptInvite,
        RejectInvite,
        Delete
    }

}
