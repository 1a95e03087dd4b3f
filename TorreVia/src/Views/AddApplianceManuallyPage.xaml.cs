/*
 * Page for manual appliance entry that lets its view model drive the back button and input focus.
 * When shown, it hands the view model two callbacks that focus the PIN and appliance ID fields;
 * back presses go to the view model's back command instead of the default navigation.
 */
using System;
using TorreVia.ViewModels;
using MobileControls.Common.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddApplianceManuallyPage
    {
        public AddApplianceManuallyPage()
        {
            InitializeComponent();

            // Hides the navigation bar on this page.
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is AddApplianceVerifyViewModel viewModel)
            {
                viewModel.BackCommand.Execute(null);
            }

            // Returning true consumes the back press, even when the binding context is not the
            // expected view model.
            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (BindingContext is AddApplianceVerifyViewModel viewModel)
            {
                // Assigned on every appearance.
                viewModel.FocusPinAction = ExecuteFocusPin;
                viewModel.FocusIdAction = ExecuteFocusId;
            }
        }

        private void ExecuteFocusPin()
        {
            try
            {
                txtPin.Focus();
            }
            catch (Exception ex)
            {
                // Focus failures are logged rather than rethrown.
                Logger.LogException(ex);
            }

        }

        private void ExecuteFocusId()
        {
            try
            {
                txtApplianceId.Focus();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

        }
    }
}
