/*
 * Page with its navigation bar hidden, whose hardware back press runs the view model's
 * BackButtonCommand instead of the default page pop.
 */
using TorreVia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplianceSettingsPage : ContentPage
    {
        public ApplianceSettingsPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is ApplianceSettingsPageViewModel vm)
            {
                vm.BackButtonCommand.Execute(null);
            }
            // True marks the press handled, even when no such view model is bound.
            return true;
        }
    }
}
