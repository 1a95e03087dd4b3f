using TorreVia.Controls;
using Xamarin.Forms;
namespace TorreVia.Views
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class DialogMessageTerms : CustomPopupPage
    {
        public DialogMessageTerms()
        {
            InitializeComponent();

            // Hides the navigation bar for this page.
            NavigationPage.SetHasNavigationBar(this, false);
        }

        /// <summary>
        /// Returning true marks the back press as handled, so the hardware back button never closes
        /// the popup; the user must answer through the dialog.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
