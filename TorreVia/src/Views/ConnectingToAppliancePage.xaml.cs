/*
 * Shows a compiled-XAML page with no navigation bar that ignores the hardware back button, so
 * users can't navigate away.
 */
using TorreVia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConnectingToAppliancePage : ContentPage
    {
        public ConnectingToAppliancePage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        /// <summary>
        /// Returning true marks the Android back press as handled, so the page stays open.
        /// </summary>
        protected override bool OnBackButtonPressed() => true;

    }
}
