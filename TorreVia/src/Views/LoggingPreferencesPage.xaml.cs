/*
 * Xamarin.Forms page code-behind that hides the navigation bar and hands hardware back presses to
 * its view model's back command.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TorreVia.ViewModels;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoggingPreferencesPage : ContentPage
    { 
        public LoggingPreferencesPage()
        {
            InitializeComponent();            
            NavigationPage.SetHasNavigationBar(this, false);        
        }
        
        protected override bool OnBackButtonPressed()
        {
            var vm = this.BindingContext as LoggingPreferencePageViewModel;
            vm?.BackCommand.Execute(null);
            
            // Returning true consumes the press, so the page stays open even when the binding
            // context isn't that view model.
            return true;
        }
    }
}
