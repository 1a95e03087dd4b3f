/*
 * Popup dialog page that hides the navigation bar and sends the hardware back button to its view
 * model's button command as "Cancel", instead of the default back navigation.
 */
using TorreVia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class DialogEmailAddressInput : Controls.CustomPopupPage
    {
        public DialogEmailAddressInput()
        {
            InitializeComponent ();

            NavigationPage.SetHasNavigationBar(this, false);
        }
        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is DialogEmailAddressInputViewModel vm)
            {
                vm.ButtonTappedCommand.Execute("Cancel");
            }
            // Returning true consumes the back press even when the binding context isn't the
            // expected view model, so the default back handling never runs.
            return true;
        }
    }
}
