/*
 * Popup page that hosts a Syncfusion picker bound to a DialogSFPickerViewModel. When the page
 * appears, it gives the view model a callback that copies the view model's selected index into the
 * picker. The back button runs the view model's cancel command. Each selection change after the
 * first announces the new item's display name when the view model's accessibility flag is set.
 */
using Rg.Plugins.Popup.Pages;
using TorreVia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogSFPicker : Controls.CustomPopupPage
    {
        /// <summary>
        /// Makes the first SelectionChanged event go unannounced; it stays true for the page's
        /// lifetime.
        /// </summary>
        bool hasInitiated = false;
        public DialogSFPicker()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (BindingContext is DialogSFPickerViewModel vm)
            {
                // Replaced on every appearance, so the view model only holds this page's callback.
                vm.SelectedIndexChangedAction = ExecuteSelectedIndexChangedAction;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is DialogSFPickerViewModel vm)
                vm.CancelCommand.Execute(null);
            // Returning true consumes the back press, so cancelling is left to the view model's
            // command.
            return true;
        }

        private void ExecuteSelectedIndexChangedAction()
        {
            try
            {
                if (BindingContext is DialogSFPickerViewModel context)
                {
                    // The picker is a UI control, so the index is assigned on the main thread.
                    // Exceptions are swallowed.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            picker.SelectedIndex = context.SelectedListItemIndex;
                        }
                        catch { }
                    });
                }
            }
            catch { }
        }

        private void picker_SelectionChanged(object sender, Syncfusion.SfPicker.XForms.SelectionChangedEventArgs e)
        {
            var selectedItem = (Model.ListItem)e.NewValue;
            var vm = BindingContext as DialogSFPickerViewModel;

            if (!hasInitiated)
            {
                hasInitiated = true;
            }
            else if (vm.IsAccessbilityEnabled)
            {
                // This throws if the binding context is not a DialogSFPickerViewModel, because vm
                // is null.
                DependencyService.Get<Common.DependancyService.IAccessibilityExtensions>().SendAccessibilityText(selectedItem.DisplayName);
            }
        }
    }
}
