/*
 * Code-behind for a full-screen country list page: it hides the navigation bar and, when Prism
 * initializes the page, has the view model's selection callback scroll the list to the chosen
 * item. The hardware back button runs the view model's close command instead.
 */
using TorreVia.Model;
using TorreVia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prism.Navigation;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CountryPicker : ContentPage, IInitialize
    {
        public CountryPicker()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        public void Initialize(INavigationParameters parameters)
        {
            // If the binding context is another type, no callback is set and selection does not
            // scroll the list.
            var vm = BindingContext as CountryPickerViewModel;
            if(vm != null)
            {
                vm.OnSelected = (obj) =>
                {
                    if(obj != null)
                    {
                        lstCountry.ScrollTo(obj, ScrollToPosition.MakeVisible, false);
                    }
                };
            }
        }
        protected override bool OnBackButtonPressed()
        {
            var vm = BindingContext as CountryPickerViewModel;
            if(vm != null)
                vm.CloseCommand.Execute(null);

            // Returning true stops the default back navigation, even with no view model, so
            // closing depends only on CloseCommand.
            return true;
        }
    }
}
