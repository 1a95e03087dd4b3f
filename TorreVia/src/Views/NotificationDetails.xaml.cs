/*
 * Builds a page from its compiled XAML markup and hides the navigation bar while it is shown.
 */
using TorreVia.Common.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationDetails : ContentPage
    {
        public NotificationDetails()
        {
            InitializeComponent();
            // Takes effect only when this page is hosted inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
