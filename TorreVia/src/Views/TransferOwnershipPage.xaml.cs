/*
 * Shows a page without a navigation bar whose pull-to-refresh control the view model drives: when
 * a TransferOwnershipPageViewModel becomes the binding context, the page gives it callbacks that
 * start and end the refresh animation. Exceptions from the control are caught and ignored.
 */
using TorreVia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfPullToRefresh.XForms;
namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransferOwnershipPage : ContentPage
    {
        public TransferOwnershipPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            try
            {
                // GetProperty returns null if no such non-public property exists, so SetValue
                // throws; the empty catch absorbs that, and the page still builds.
                var hasShadow = pullToRefresh.GetType().GetProperty("HasShadow", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                hasShadow.SetValue(pullToRefresh, false);
            }
            catch { }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var vm = this.BindingContext as TransferOwnershipPageViewModel;
            if (vm != null)
            {
                // This runs on every binding context change, so each new view model gets callbacks
                // into this page.
                vm.StartRefreshingAction = ExecuteStartRefreshing;
                vm.StopRefreshingAction = ExecuteStopRefreshing;
            }
        }

        private void ExecuteStartRefreshing()
        {
            try
            {
                if (pullToRefresh != null)
                {
                    pullToRefresh.StartRefreshing();
                }
            }
            catch {}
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

    }
}
