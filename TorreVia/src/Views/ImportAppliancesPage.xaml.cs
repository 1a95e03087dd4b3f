/*
 * Page that hides its navigation bar and sends the hardware back button to the bound view model's
 * command for going back to the zone.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImportAppliancesPage : ContentPage
    {
        public ImportAppliancesPage() : base()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is ViewModels.ImportAppliancesViewModel viewModel)
            {
                viewModel.NavigateBackToZoneCommand.Execute(null);
            }

            // Returning true marks the press as handled, so the default pop never runs, even when
            // no matching view model is bound.
            return true;
        }
    }
}
