/*
 * Popup page that hides the navigation bar and sends the back button to the bound view model's
 * cancel command.
 */
using TorreVia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContextDialog : Controls.CustomPopupPage
    {
        public ContextDialog()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is ContextDialogViewModel vm)
                vm.CancelCommand.Execute(null);

            // Returning true consumes the press, so the page never closes itself here.
            return true;
        }
    }
}
