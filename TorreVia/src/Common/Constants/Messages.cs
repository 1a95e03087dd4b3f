using System.Collections.Generic;
using TorreVia.Model;

namespace TorreVia.Common.Constants
{
    // The payloads sent through MessagingCenter under the keys in MessageCenterTypes.

    public class UnreadNotificationCountMessage
    {
        public int UnreadNotifications { get; set; }
    }

    public class OpenNotificationMessage
    {
    }

    public class NotificationReceivedMessage
    {
    }

    public class PushNotificationRegistrationMessage
    {
        public string PNSHandel { get; set; }
    }

    /// <summary>
    /// The networks the phone found; null when the scan gave no result.
    /// </summary>
    public class WifiNetworksMessage
    {
        public List<WifiInformation> WifiNetworks { get; set; }
    }

    public class ShowHideEnvironmentMessage
    {
        public bool ShowEnvironmentOverlay { get; set; }
    }
}
