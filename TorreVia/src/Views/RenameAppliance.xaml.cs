/*
 * Shows a page without a navigation bar and sends the hardware back button to the bound view
 * model's close command instead of default navigation.
 */
using TorreVia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RenameAppliance : ContentPage
    {
        public RenameAppliance()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            RenameApplianceViewModel viewModel = BindingContext as RenameApplianceViewModel;
            if (viewModel != null)
            {
                viewModel.CloseCommand.Execute(null);
            }

            // Returning true consumes the back press, so the page closes only through
            // CloseCommand; with no matching view model, back does nothing.
            return true;
        }
    }
}
