/*
 * Code-behind for a page whose constructor sets the zone list template and hides the navigation
 * bar, while Initialize lets the view model start and stop the pull-to-refresh spinner and toggle
 * the parent MainPage's visibility.
 */
using System;

using TorreVia.Common.Utils;
using TorreVia.ViewModels;

using Prism.Navigation;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SitesPageNew : ContentPage, IInitialize
    {
        public SitesPageNew()
        {
            InitializeComponent();
            lstZones.ItemTemplate = new DataTemplate(CreateZoneCell);

            NavigationPage.SetHasNavigationBar(this, false);

            try
            {
                // Sets a non-public HasShadow property by reflection; if it is absent, GetProperty
                // returns null, SetValue throws, and the empty catch lets construction continue.
                var propertyInfo = pullToRefresh.GetType().GetProperty("HasShadow", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                propertyInfo.SetValue(pullToRefresh, false);
            }
            catch
            {
            }
        }

        public void Initialize(INavigationParameters parameters)
        {
            // BindingContext must already hold the view model here, or nothing is wired and the
            // refresh actions stay unset.
            SitesPageNewViewModel vm = BindingContext as SitesPageNewViewModel;
            if (vm != null)
            {
                vm.HideMainPageEvent += SitesPageNew_HideMainPageEvent;

                vm.StartRefreshingAction = new Action(ExecuteStartRefreshing);
                vm.StopRefreshingAction = new Action(ExecuteStopRefreshing);
            }
        }

        void ExecuteStartRefreshing()
        {
            try
            {
                if (pullToRefresh != null)
                {
                    pullToRefresh.StartRefreshing();
                }
            }
            catch
            {
                // eat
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
                // eat
            }
        }

        void SitesPageNew_HideMainPageEvent(object sender, EventArgs e)
        {
            // This direct cast throws if the event carries any other EventArgs type.
            HideMainPageEventArgs hmpea = (HideMainPageEventArgs)e;

            MainPage mPage = Parent as MainPage;
            if (mPage != null)
            {
                // HideMainPage true hides the parent, and only a direct MainPage parent is
                // affected.
                mPage.IsVisible = !hmpea.HideMainPage;
            }
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
        }
    }
}
