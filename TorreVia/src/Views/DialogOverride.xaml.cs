/*
 * Code-behind for a popup page that hides the navigation bar, sends the hardware back button to
 * the bound view model's cancel command, and flashes a tapped label as touch feedback.
 */
using System;
using System.Threading.Tasks;
using TorreVia.Controls;
using TorreVia.ViewModels;
using Prism;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogOverride : CustomPopupPage
    {
        public DialogOverride()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }
        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is DialogOverrideViewModel model)
                model.CancelCommand.Execute(null);

            // Returning false marks the press as unhandled, so default back handling still runs
            // after the cancel.
            return false;
        }

        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (sender is Label label)
            {
                label.TextColor = (Color)Application.Current.Resources["secondaryActiveText"];
                // The highlight colour stays for 250 ms, then the label reverts to the
                // textSecondary resource colour.
                await Task.Delay(250);
                label.TextColor = (Color)Application.Current.Resources["textSecondary"];
            }

        }
    }
}
