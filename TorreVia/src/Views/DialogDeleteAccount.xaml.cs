/*
 * Popup page that hides its navigation bar and passes the hardware back button to its view model
 * as a "Button1" tap.
 */
using TorreVia.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogDeleteAccount : CustomPopupPage
    {
        public DialogDeleteAccount()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            var viewModel = BindingContext as TorreVia.ViewModels.DialogDeleteAccountViewModel;
            viewModel?.ButtonTappedCommand.Execute("Button1");
            // Returning true marks the press as handled, so the default back navigation does not
            // run, even when the binding context is not that view model.
            return true;
        }
    }
}
