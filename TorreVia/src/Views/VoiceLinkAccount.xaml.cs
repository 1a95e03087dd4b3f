/*
 * Code-behind for a XAML content page that loads its compiled markup and hides the navigation bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VoiceLinkAccount : ContentPage
    {
        public VoiceLinkAccount()
        {
            InitializeComponent();
            // This setting only matters when the page is hosted inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
