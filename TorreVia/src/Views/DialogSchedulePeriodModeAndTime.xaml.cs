/*
 * Popup page whose back button is handed to its bound view model's cancel command instead of
 * closing the page directly; system padding is turned on only on Android.
 */
using TorreVia.Controls;
using TorreVia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogSchedulePeriodModeAndTime : CustomPopupPage
    {
        public DialogSchedulePeriodModeAndTime()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            if (Device.RuntimePlatform == Device.Android)
            {
                HasSystemPadding = true;
            }
            else
            {
                HasSystemPadding = false;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            var vm = BindingContext as DialogSchedulePeriodModeAndTimeViewModel;

            // If the binding context is not that view model, nothing runs.
            vm?.CancelCommand.Execute(null);

            // Returning true marks the back press as handled.
            return true;
        }
    }
}
