/*
 * Code-behind for a dialog page that hides its navigation bar and sends the hardware back button
 * to the bound view model's close command.
 */
using TorreVia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogUserOptions
    {
        public DialogUserOptions()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            if (this.BindingContext is DialogUserOptionsViewModel dialogUserOptionsViewModel)
            {
                dialogUserOptionsViewModel.CloseCommand.Execute(null);
            }

            // Returning true marks the back press as handled, so the page is never popped here,
            // even when the binding context is another type.
            return true;
        }
    }
}
