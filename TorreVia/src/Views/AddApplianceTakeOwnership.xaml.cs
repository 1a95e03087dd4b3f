/*
 * Page whose XAML is compiled at build time; its constructor loads the markup and hides the
 * navigation bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddApplianceTakeOwnership : ContentPage
    {
        public AddApplianceTakeOwnership()
        {
            InitializeComponent();
            // Only has an effect while this page is shown inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
