/*
 * Code-behind for a dialog page that hides the navigation bar and sends the hardware back button
 * to its view model's cancel command.
 */
using TorreVia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogSchedulePeriodTime
    {
        public DialogSchedulePeriodTime()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is DialogSchedulePeriodTimeViewModel vm)
            {
                vm.CancelCommand.Execute(null);
            }

            // Returning true consumes the press, so the page stays open even without that view
            // model.
            return true;
        }
    }
}
