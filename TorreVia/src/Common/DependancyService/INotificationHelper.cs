/*
 * Platform contract to register or unregister push notifications and to set the notification
 * count.
 */
namespace TorreVia.Common.DependancyService
{
    public interface INotificationHelper
    {
        void RegisterForPushNotifications();
        void UnregisterForPushNotifications();
        void UpdateNotificationCount(int number);
    }
}
