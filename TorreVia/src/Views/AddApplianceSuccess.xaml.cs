using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddApplianceSuccess : ContentPage
    {
        public AddApplianceSuccess()
        {
            InitializeComponent();
            // Hides the navigation bar, which also removes its back arrow.
            NavigationPage.SetHasNavigationBar(this, false);
        }
        
        /// <summary>
        /// Returning true consumes the hardware back press, so this page can only be left through
        /// its own buttons.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // disable back button to avoid return the Adding Appliance Screen
            return true;
        }
    }
}
