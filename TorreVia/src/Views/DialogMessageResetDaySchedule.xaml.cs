/*
 * Popup dialog page without a navigation bar, whose hardware back button sends "False" to its view
 * model's ButtonTappedCommand, the same path a tapped button uses.
 */
using TorreVia.Controls;
using TorreVia.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogMessageResetDaySchedule : CustomPopupPage
    {
        public DialogMessageResetDaySchedule()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            // With any other binding context, nothing runs.
            if (BindingContext is ViewModels.DialogMessageResetDayScheduleViewModel viewModelMessageDialog)
                viewModelMessageDialog.ButtonTappedCommand.Execute("False");

            // Returning true marks the press as handled, so the default back navigation never
            // closes the popup.
            return true;
        }
    }
}
