/*
 * Extends the tabbed page with three bindable values: a flag for unread notifications, a
 * notification count, and the index of the tab that carries a notification icon. Each one binds
 * two-way by default. Each CLR setter returns early when the value is unchanged, stores the new
 * value with SetValue, and raises a change for its own name through the caller-name attribute.
 */
using System.Runtime.CompilerServices;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace TorreVia.Controls
{
    public class BottomTabbedPage : TabbedPage
    {
        public static readonly BindableProperty HasUnreadNotificationsProperty =
            BindableProperty.Create(nameof(HasUnreadNotifications), typeof(bool), typeof(bool), default(bool),BindingMode.TwoWay);

        public bool HasUnreadNotifications
        {
            get => (bool)GetValue(HasUnreadNotificationsProperty);
            set
            {
                // Bindings and direct SetValue calls do not go through this setter, so the early
                // return and the extra OnPropertyChanged apply only to assignments made in code.
                if (HasUnreadNotifications == value) return;
                SetValue(HasUnreadNotificationsProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty NotificationCountProperty =
            BindableProperty.Create(nameof(NotificationCount), typeof(int), typeof(int), default(int),BindingMode.TwoWay);

        public int NotificationCount
        {
            get => (int)GetValue(NotificationCountProperty);
            set
            {
                if (NotificationCount == value) return;
                SetValue(NotificationCountProperty, value);
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// The default is -1, which no zero-based tab index can take, while the other two
        /// properties default to false and 0.
        /// </summary>
        public static readonly BindableProperty TabIndexForNotificationIconProperty =
            BindableProperty.Create(nameof(TabIndexForNotificationIcon), typeof(int), typeof(int), -1,BindingMode.TwoWay);

        public int TabIndexForNotificationIcon
        {
            get => (int)GetValue(TabIndexForNotificationIconProperty);
            set
            {
                if (TabIndexForNotificationIcon == value) return;
                SetValue(TabIndexForNotificationIconProperty, value);
                OnPropertyChanged();
            }
        }
    }
}
