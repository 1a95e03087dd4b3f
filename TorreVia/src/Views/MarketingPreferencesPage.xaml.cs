using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorreVia.ViewModels;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MarketingPreferencesPage : ContentPage
    {
        public MarketingPreferencesPage()
        {
            InitializeComponent();
            // The XAML draws its own back button bound to BackCommand, replacing the hidden bar.
            NavigationPage.SetHasNavigationBar(this, false);
        }

        /// <summary>
        /// Pressing the back button
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // this is a page within a NavigationPage
            // get hold of the ViewModel and call its BackCommand
            var viewModel = BindingContext as MarketingPreferencePageViewModel;
            // With no MarketingPreferencePageViewModel as BindingContext nothing runs, yet true is
            // still returned, so hardware back does nothing.
            viewModel?.BackCommand.Execute(null);

            // do NOT pass the message on to anything else
            return true;
        }
    }
}
