/*
 * A Xamarin.Forms page that hides its navigation bar once, when built, and asks a platform service
 * to show the status bar each time it appears.
 */
using TorreVia.Common.DependancyService;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginSignup : ContentPage
    {
        public LoginSignup()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnAppearing()
        {
            // This runs on every appearance, not just the first, because OnAppearing fires
            // whenever the page comes back into view.
            DependencyService.Get<IStatusBarStyleManager>().ShowStatusBar();
            base.OnAppearing();
        }
    }
}
