/*
 * Builds the user list page: the constructor gives the grouped list its row and group-header
 * templates, hides the navigation bar and turns off the pull-to-refresh shadow. When a
 * UsersPageViewModel becomes the binding context, it gets two delegates so it can start and stop
 * the refresh indicator. The back button runs the view model's command instead of popping the
 * page.
 */
using TorreVia.ViewModels;
using System.Reflection;
using Syncfusion.SfPullToRefresh.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UsersPage : ContentPage
    {
        public UsersPage()
        {
            // Must run first, because it assigns lstUsers and pullToRefresh, which the lines below
            // use.
            InitializeComponent();
            // The user row is built by UserRow (UsersPage.UserRow).
            lstUsers.ItemTemplate = new DataTemplate(new UserRow { parentValues = new object[] { lstUsers, this } }.LoadDataTemplate);
            // Each site's users under a header with the site's name (LoadDataTemplate, UsersPage.xaml.g.cs).
            lstUsers.GroupHeaderTemplate = new DataTemplate(LoadDataTemplate);

            // Hide navigation bar
            NavigationPage.SetHasNavigationBar(this, false);

            // Disable the shadow
            try
            {
                // If the non-public property is absent, GetProperty returns null and SetValue
                // throws; the empty catch absorbs that so construction still completes.
                var shadowProperty = pullToRefresh.GetType().GetProperty("HasShadow", BindingFlags.NonPublic | BindingFlags.Instance);
                shadowProperty.SetValue(pullToRefresh, false);
            }
            catch { }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Only a UsersPageViewModel receives the refresh delegates; other binding contexts get
            // nothing.
            if (BindingContext is UsersPageViewModel viewModel)
            {
                viewModel.StartRefreshingAction = ExecuteStartRefreshing;
                viewModel.StopRefreshingAction = ExecuteStopRefreshing;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is UsersPageViewModel vm)
            {
                vm.NavigateBackToSettingsCommand.Execute(null);
            }
            // Returning true cancels the default back navigation, even when the context is not a
            // UsersPageViewModel.
            return true;
        }

        private void ExecuteStartRefreshing()
        {
            try
            {
                // Exceptions from the control are swallowed, so a refresh call from the view model
                // never throws back into it.
                if (pullToRefresh != null)
                {
                    pullToRefresh.StartRefreshing();
                }
            }
            catch { }
        }

        private void ExecuteStopRefreshing()
        {
            try
            {
                if (pullToRefresh != null)
                {
                    pullToRefresh.EndRefreshing();
                }
            }
            catch { }
        }

        private sealed partial class UserRow
        {
            /// <summary>
            /// Set in the constructor to the list and this page, in that order.
            /// </summary>
            internal object[] parentValues;
        }
    }
}
