using TorreVia.Controls;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogMessageBottom : CustomPopupPage
    {
        public DialogMessageBottom()
        {
            InitializeComponent();
            // Hides the navigation bar if this page is pushed inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }

        /// <summary>
        /// Lets us not allow the user to return on the back button.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the popup stays open until a button or
            // background tap closes it.
            return true;
        }
    }
}
