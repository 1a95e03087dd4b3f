/*
 * Message names that senders and subscribers must match exactly; the string value, not the member
 * name, is what gets compared.
 */
namespace TorreVia.Common.Constants
{
    public static class MessageCenterTypes
    {
        public const string WifiNetworksMessage = "WifiNetworksMessage";
        public const string PushNotificationHandleReceivedMessage = "PNSHandelRecieved";
        public const string NotificationReceivedMessage = "NotificationRecieved";
        public const string UnreadNotificationCountMessage = "UnreadNotificationCountMessage";
        /// <summary>
        /// Sends "ShowHideEnvironmentMessage", with a suffix the member name lacks.
        /// </summary>
        public const string ShowHideEnvironment = "ShowHideEnvironmentMessage";
        public const string OpenNotificationMessage = "OpenNotificationMessage";
    }
}
