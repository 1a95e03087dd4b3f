/*
 * Backs a XAML-defined page that hides its navigation bar and ignores the hardware back button.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddEditApplianceBle : ContentPage
    {
        public AddEditApplianceBle()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the system back button does not pop
            // this page.
            return true;
        }
    }
}
