/*
 * Settings page that hides the navigation bar and hands the hardware back button to the bound view
 * model's BackCommand instead of default navigation.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TorreVia.ViewModels;

namespace TorreVia.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteSettingsPage : ContentPage {

        public SiteSettingsPage() {

            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed() {

            SiteSettingsPageViewModel viewModel = BindingContext as SiteSettingsPageViewModel;

            if (viewModel != null)
                viewModel.BackCommand.Execute(null);

            // Returning true marks the press as handled, so the page is never popped
            // automatically, even when BindingContext is null or another type.
            return true;
        }
    }
}
