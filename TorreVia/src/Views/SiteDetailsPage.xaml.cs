/*
 * Code-behind for a XAML page that hides its navigation bar and routes the hardware back button to
 * the bound view model's back command.
 */
using TorreVia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteDetailsPage : ContentPage
    {
        public SiteDetailsPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is SiteDetailsPageViewModel viewModel)
            {
                viewModel.NavigateBackToHubSettingsCommand.Execute(null);
            }
            // Returning true marks the press as handled, so the page is not popped by default,
            // even when no matching view model is bound.
            return true;
        }
    }
}
