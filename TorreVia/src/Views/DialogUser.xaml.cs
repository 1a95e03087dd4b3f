/*
 * Popup page that hides the navigation bar and sends the back button to the bound view model's
 * cancel command instead of letting it close the page.
 */
using Xamarin.Forms;
using TorreVia.ViewModels;
using Xamarin.Forms.Xaml;
using TorreVia.Controls;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogUser : CustomPopupPage
    {
        public DialogUser ()
        {           
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);           
        }

        protected override bool OnBackButtonPressed()
        {
            var vm = BindingContext as DialogUserViewModel;
            // With any other binding context, the press does nothing.
            if (vm != null)
                vm.CancelCommand.Execute(null);
            
            // Returning true consumes the press, so the platform does not pop the page itself.
            return true;
        }
    }
}
