using TorreVia.Common.Constants;
using TorreVia.ViewModels;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    /// <summary>
    /// The bottom tabs: sites, schedules and settings. Settings carries the unread-notification
    /// badge, fed by the UnreadNotificationCountMessage the app sends.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : Controls.BottomTabbedPage, INavigationAware
    {
        public MainPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            MessagingCenter.Subscribe<UnreadNotificationCountMessage>(this, nameof(UnreadNotificationCountMessage), message =>
            {
                NotificationCount = message.UnreadNotifications;
                HasUnreadNotifications = message.UnreadNotifications > 0;
            });
        }

        bool _navigatedTo;

        /// <summary>
        /// A tab the user selects is a new visit to that tab: its view model loads in OnNavigatedTo.
        /// </summary>
        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();
            if (_navigatedTo && CurrentPage?.BindingContext is INavigationAware tab)
                tab.OnNavigatedTo(new NavigationParameters { { NavigationParameterConstants.NavigationMode, NavigationMode.New } });
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Opened from a notification (loadNotifications), the settings tab goes on to the
        /// notifications page.
        /// </summary>
        public void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("loadNotifications") && Children[2].BindingContext is SettingsPageViewModel vm)
            {
                CurrentPage = Children[2];
                vm.NavigateToNotificationsCommand.Execute(null);
            }
            _navigatedTo = true;
        }
    }
}
