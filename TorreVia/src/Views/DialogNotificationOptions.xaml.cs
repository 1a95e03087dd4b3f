/*
 * Code-behind for a dialog page with no navigation bar, whose back button runs the view model's
 * close command.
 */
using TorreVia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogNotificationOptions
    {
        public DialogNotificationOptions()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is DialogNotificationOptionsViewModel vm)
            {
                vm.CloseCommand.Execute(null);
            }
            // Returning true marks the press as handled, so the page is never popped by default,
            // even without that view model.
            return true;
        }
    }
}
