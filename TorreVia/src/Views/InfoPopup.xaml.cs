/*
 * A popup page shown without a navigation bar, whose back button runs the bound view model's close
 * command.
 */
using Rg.Plugins.Popup.Animations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoPopup : Controls.CustomPopupPage
    {
        public InfoPopup()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            // Any other binding context skips the command.
            if (BindingContext is ViewModels.InfoPopupViewModel page)
            {
                page.CloseCommand.Execute(null);
            }
            // False marks the press unhandled, so default back handling still runs.
            return false;
        }
    }
}
