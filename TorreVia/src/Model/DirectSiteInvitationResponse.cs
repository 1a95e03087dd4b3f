using System;

namespace TorreVia.Model
{
    /// <summary>
    /// The user's answer to the invitation to the site SiteId that came as the notification
    /// NotificationId.
    /// </summary>
    public class DirectSiteInvitationResponse
    {
        public string NotificationId { get; set; }
        public Guid SiteId { get; set; }
        public bool Accepted { get; set; }
    }
}
