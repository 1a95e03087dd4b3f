/*
 * Builds a page from its compiled XAML layout and hides the navigation bar when it is shown.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectScheduleMulti : ContentPage
    {
        public SelectScheduleMulti()
        {
            InitializeComponent();
            // This only has an effect when the page is hosted in a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
