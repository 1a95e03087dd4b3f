/*
 * Code-behind that hides the navigation bar and consumes hardware back presses, so the page is
 * left only through its view model's commands.
 */
using TorreVia.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddSiteSuccess : ContentPage
    {
        public AddSiteSuccess()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
