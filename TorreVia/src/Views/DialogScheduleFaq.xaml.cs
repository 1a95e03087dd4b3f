/*
 * A popup page that hides the navigation bar, uses system padding only on Android, and sends the
 * back button to its view model's close-help command.
 */
using TorreVia.Controls;
using TorreVia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogScheduleFaq : CustomPopupPage
    {
        public DialogScheduleFaq()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            if (Device.RuntimePlatform == "Android")
            {
                this.HasSystemPadding = true;
            }
            else
            {
                this.HasSystemPadding = false;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            var ProdScheduleViewModels = this.BindingContext as DialogScheduleFaqViewModel;
            if (ProdScheduleViewModels != null)
            {
                ProdScheduleViewModels.CloseHelpCommand.Execute(null);
            }
            // Returning true marks the back press as handled, so the page is not popped by
            // default. If the binding context is not a DialogScheduleFaqViewModel, the back press
            // does nothing.
            return true;
        }

    }
}
