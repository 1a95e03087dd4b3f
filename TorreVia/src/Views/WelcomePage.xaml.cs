/*
 * Page with no navigation bar; a hardware back press runs NextCommand on its view model, so back
 * acts like going forward.
 */
using TorreVia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WelcomePage : ContentPage
    {
        public WelcomePage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is WelcomePageViewModel vm)
            {
                vm.NextCommand.Execute(null);
            }
            // True consumes the press, even without that view model.
            return true;
        }
    }
}
