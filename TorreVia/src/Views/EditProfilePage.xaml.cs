/*
 * Page with its navigation bar hidden, whose hardware back press runs the view model's
 * NavigateBackToSettingsCommand in place of the default pop.
 */
using TorreVia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditProfilePage : ContentPage
    {
        public EditProfilePage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is EditProfilePageViewModel vm)
            {
                vm.NavigateBackToSettingsCommand.Execute(null);
            }
            // True marks the press handled, even with another binding context.
            return true;
        }
    }
}
