/*
 * Page with no navigation bar; a hardware back press runs NavigateBackToSettingsCommand on its
 * view model rather than popping the page.
 */
using TorreVia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoPage : ContentPage
    {
        public InfoPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is InfoPageViewModel vm)
            {
                vm.NavigateBackToSettingsCommand.Execute(null);
            }
            // True consumes the press, even when no such view model is bound.
            return true;
        }
    }
}
