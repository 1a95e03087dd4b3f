/*
 * Page with its navigation bar hidden, whose hardware back press runs the view model's
 * NavigateBackToSettingsCommand instead of the default page pop.
 */
using TorreVia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrivacyAndTermsPage : ContentPage
    {
        public PrivacyAndTermsPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is PrivacyAndTermsPageViewModel vm)
            {
                vm.NavigateBackToSettingsCommand.Execute(null);
            }
            // True marks the press handled, even with another binding context.
            return true;
        }
    }
}
