using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConnectingToWiFiPage : ContentPage
    {
        public ConnectingToWiFiPage()
        {
            // Must run before the page is pushed onto a NavigationPage for the hidden navigation
            // bar to apply.
            InitializeComponent();
            // no toolbar items is set, so lets make the navbar invisible
            NavigationPage.SetHasNavigationBar(this, false);
        }
        #region Protected Methods (1)
        /// <summary>
        /// Returning true marks the hardware back press as handled, so the user cannot leave the
        /// page while the connection steps run.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
        #endregion
    }
}
