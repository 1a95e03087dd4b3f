/*
 * Code-behind for a time zone list page: it hides the navigation bar, scrolls the list to each
 * item the view model reports as selected, and sends the back button to the view model's close
 * command.
 */
using TorreVia.Common.Behaviors;
using TorreVia.Model;
using TorreVia.ViewModels;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimeZonePicker : ContentPage, IInitialize
    {
        public TimeZonePicker ()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
        }

        public void Initialize(INavigationParameters parameters)
        {
            // Without a TimeZonePickerViewModel as binding context, no scroll callback is
            // attached.
            var vm = BindingContext as TimeZonePickerViewModel;
            if (vm != null)
                vm.OnSelected = obj =>
                {
                    if (obj != null)
                    {
                        lstTimeZones.ScrollTo(obj, ScrollToPosition.Center, false);
                    }
                };
        }

        protected override bool OnBackButtonPressed()
        {
            var vm = BindingContext as TimeZonePickerViewModel;
            if (vm != null)
                vm.CloseCommand.Execute(null);

            // Returning true suppresses default back navigation, leaving closing to CloseCommand.
            return true;
        }
    }
}
