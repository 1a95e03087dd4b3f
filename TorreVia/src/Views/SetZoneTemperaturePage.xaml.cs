/*
 * Builds a page from its compiled XAML markup and hides the navigation bar when shown.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetZoneTemperaturePage
    {
        public SetZoneTemperaturePage()
        {
            InitializeComponent();

            // Only takes effect when this page is hosted inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
