/*
 * Builds a Xamarin.Forms page from its compiled XAML, with no navigation bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorreVia.Common.Effects;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ZoneListPage : ContentPage
    {
        public ZoneListPage()
        {
            InitializeComponent();
            // Takes effect only when this page sits inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
