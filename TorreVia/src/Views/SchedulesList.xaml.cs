/*
 * Code-behind for a schedules page shown without a navigation bar. The constructor builds the XAML
 * and hides the pull-to-refresh shadow. Prism's Initialize then links the bound
 * SchedulesListViewModel to the page, so the view model can hide or show the parent MainPage and
 * start or stop the refresh indicator through delegates.
 */
using TorreVia.Common;
using TorreVia.Common.Utils;
using TorreVia.ViewModels;
using Prism.Navigation;
using System;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SchedulesList : ContentPage, IInitialize
    {
        // The elements the page built in SchedulesList.InitializeComponent names.
        SchedulesList Page;
        Syncfusion.SfPullToRefresh.XForms.SfPullToRefresh pullToRefresh;
        ListView lstSchedules;
        ContentView vwNoSchedules;

        public SchedulesList()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            try
            {
                // this is to remove the shadow of pullToRefresh
                PropertyInfo pInfo = pullToRefresh.GetType().GetProperty(
                                            "HasShadow",
                                            BindingFlags.NonPublic |
                                            BindingFlags.Instance);

                // If the control has no such non-public property, GetProperty returns null and
                // this call throws; the empty catch lets the page load either way.
                pInfo.SetValue(pullToRefresh, false);
            }
            catch { }
        }

        public void Initialize(INavigationParameters parameters)
        {
            // In order to control HasNavigationBar in MainPage,
            // This event subscriped 
            var viewModel = BindingContext as SchedulesListViewModel;
            // Without a SchedulesListViewModel as BindingContext, none of the event or refresh
            // hooks below are connected.
            if(viewModel != null)
            {
                viewModel.HideMainPageEvent += SchedulesList_HideMainPageEvent;
                viewModel.StartRefreshingAction = ExecuteStartRefreshing;
                viewModel.StopRefreshingAction = ExecuteStopRefreshing;
            }
        }

        private void SchedulesList_HideMainPageEvent(object sender, EventArgs e)
        {
            // This cast throws if the event is raised with any other EventArgs type.
            var args = (HideMainPageEventArgs)e;
            var parentPage = Parent as MainPage;
            if (parentPage != null)
            {
                // This runs only when the direct parent is a MainPage; HideMainPage true hides it
                // and false shows it.
                parentPage.IsVisible = !args.HideMainPage;
            }
        }

        void Dummy_Tapped(object sender, EventArgs e)
        { }

        /// <summary>
        /// Each call builds a new view instance from the template.
        /// </summary>
        object CreateGroupHeader() => CreateGroupHeaderTemplate().CreateContent();

        void ExecuteStartRefreshing()
        {
            try
            {
                if (pullToRefresh != null)
                {
                    // Errors from the control are swallowed, so the view model's refresh call
                    // never throws back to it.
                    pullToRefresh.StartRefreshing();
                }
            }
            catch { }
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
            { }
        }
    }
}
