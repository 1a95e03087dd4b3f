/*
 * Page that loads its compiled XAML, hides the navigation bar and ignores hardware back presses.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddApplianceName : ContentPage
    {
        public AddApplianceName()
        {
            InitializeComponent();

            //Hide navigation bar
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the page is not popped.
            return true;
        }
    }
}
