/*
 * Shows the notification list under a pull-to-refresh control and routes hardware back presses to
 * the view model's BackCommand. When a NotificationsPageViewModel becomes the binding context, it
 * is handed two delegates so it can show and hide the refresh indicator without holding the
 * control. Each row's swipe view sets a shared _swiping flag when a touch starts and clears it
 * when the touch ends. The Pulling handler refuses any pull while that flag is set, so a swipe on
 * a row cannot also start a refresh.
 */
using TorreVia.ViewModels;
using System;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationsPage : ContentPage
    {
        /// <summary>
        /// This is true between a row's TouchStarted and TouchEnded, and only PullToRefresh_Pulling
        /// reads it.
        /// </summary>
        bool _swiping = false;

        // The elements the page built in NotificationsPage.InitializeComponent names.
        NotificationsPage page;
        Frame optionsButton;
        Frame sortingButton;
        Syncfusion.SfPullToRefresh.XForms.SfPullToRefresh pullToRefresh;
        StackLayout lstNotifications;
        ContentView vwNoNotifications;
		public NotificationsPage()
		{
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            try
            {
                // This looks up a non-public instance property by name. If it does not exist,
                // GetProperty returns null and SetValue throws; the empty catch absorbs that, so
                // the page is still built.
                var boxViewGesture = pullToRefresh.GetType().GetProperty("HasShadow", BindingFlags.Instance | BindingFlags.NonPublic);
                boxViewGesture.SetValue(pullToRefresh, false);

            }
            catch
            {

            }
        }

        /// <summary>
        /// The press is routed to BackCommand, and returning true marks it as handled. This happens
        /// even when the context is not the view model, so the default back action never runs here.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is NotificationsPageViewModel viewModel)
            {
                viewModel.BackCommand.Execute(null);
            }

            return true;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A context of any other type leaves the actions set earlier in place, still pointing
            // at this page.
            if (BindingContext is NotificationsPageViewModel viewModel)
            {
                viewModel.StartRefreshingAction = ExecuteStartRefreshing;
                viewModel.StopRefreshingAction = ExecuteStopRefreshing;
            }
        }

        void ExecuteStartRefreshing()
        {
            // The null check and the empty catch make a refresh request a no-op when the control
            // is absent or throws.
            try
            {
                if (pullToRefresh != null)
                {
                    pullToRefresh.StartRefreshing();
                }
            }
            catch
            {

            }
        }

        void ExecuteStopRefreshing()
        {
            try
            {
                if (pullToRefresh != null)
                {
                    pullToRefresh.EndRefreshing();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Setting Cancel and resetting Progress to 0 halts the pull and its indicator while a
        /// swipe is in progress. When no swipe is in progress, the pull proceeds unchanged.
        /// </summary>
        void PullToRefresh_Pulling(object sender, Syncfusion.SfPullToRefresh.XForms.PullingEventArgs e)
        {
            if (_swiping)
            {
                e.Cancel = true;
                e.Progress = 0;
            }
        }

        void SwipeActionContextMenuView_TouchStarted(ContextMenu.BaseContextMenuView obj)
        {
            _swiping = true;
        }

        void SwipeActionContextMenuView_TouchEnded(ContextMenu.BaseContextMenuView obj)
        {
            _swiping = false;
        }

        /// <summary>
        /// One notification row: its text and how long ago it came, bold while unread, tinted while
        /// selected; a tap hands the notification to the page's NotificationSelectedCommand, and a swipe
        /// reveals the delete area, whose tap hands it to DeleteNotificationCommand.
        /// </summary>
        sealed class aw
        {
            internal object[] parentValues;
            internal NotificationsPage root;

            /// <summary>
            /// The row's binding context is the notification item, so paths without a source bind
            /// to that item. The page root supplies the converters and styles, and it is the source
            /// of the bindings to its view model's commands and mode.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var title = new Label();
                title.SetBinding(Label.TextProperty, "ListDisplayedText");
                title.SetBinding(StyleProperty, new Binding("IsRead", converter: (IValueConverter)root.FindResource("NotificationReadStyleConverter")));
                var date = new Label { Style = (Style)root.FindResource("settingsLightColorLabel") };
                date.SetBinding(Label.TextProperty, new Binding("CreatedOn", converter: (IValueConverter)root.FindResource("DateTimeToTimeAgoConverter")));
                date.SetBinding(Label.TextColorProperty, new Binding("IsRead", converter: (IValueConverter)root.FindResource("NotificationReadDateColorConverter")));
                var row = new StackLayout { Padding = new Thickness(16, 12), Spacing = 2, Children = { title, date } };
                row.SetBinding(BackgroundColorProperty, new Binding("IsSelected", converter: (IValueConverter)root.FindResource("NotificationSelectedToColorConverter")));
                // What a screen reader says: the text and its age, except while selecting (the page's mode is
                // bound too, so the name follows it), and what a double tap does.
                row.SetBinding(AutomationProperties.NameProperty, new MultiBinding
                {
                    Bindings =
                    {
                        new Binding("ListDisplayedText"),
                        new Binding("CreatedOn", converter: (IValueConverter)root.FindResource("DateTimeToTimeAgoReaderConverter")),
                        new Binding("BindingContext.InDeleteMode", source: root)
                    },
                    Converter = (IMultiValueConverter)root.FindResource("DeleteModeTextConverter"),
                    ConverterParameter = root
                });
                // The help text is recomputed whenever IsSelected changes, and the converter
                // receives the page as its parameter.
                row.SetBinding(AutomationProperties.HelpTextProperty, new Binding("IsSelected",
                    converter: (IValueConverter)root.FindResource("DeleteModeHelpTextConverter"), converterParameter: root));
                var tap = new TapGestureRecognizer();
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.NotificationSelectedCommand", source: root));
                // The "." path passes the notification item itself, so NotificationSelectedCommand
                // receives the tapped notification.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                row.GestureRecognizers.Add(tap);

                // The swipe view wraps the row and becomes the template's root. Its swipe command
                // gets the delete command from the page's view model.
                var swipe = new ContextMenu.SwipeActionContextMenuView { View = row, ContextTemplate = CreateDeleteSwipeTemplate() };
                swipe.SetBinding(ContextMenu.SwipeActionContextMenuView.SwipeCommandProperty, new Binding("BindingContext.DeleteNotificationCommand", source: root));
                // Every row subscribes to the same two page handlers, so a touch on any row
                // toggles the single _swiping flag.
                swipe.TouchStarted += root.SwipeActionContextMenuView_TouchStarted;
                swipe.TouchEnded += root.SwipeActionContextMenuView_TouchEnded;
                return swipe;
            }
        }
    }
}
