/*
 * Sets up a schedule details page with no navigation bar, fills in the periods list's item
 * template in code, and passes hardware back presses to the view model.
 */
using TorreVia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScheduleDetailsPage : ContentPage
    {
        public ScheduleDetailsPage()
        {
            InitializeComponent();
            // Runs after InitializeComponent so that periodsLayout exists.
            BindableLayout.SetItemTemplate(periodsLayout, CreatePeriodTemplate());

            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is ScheduleDetailsPageViewModel scheduleDetailsVM)
            {
                scheduleDetailsVM.BackCommand.Execute(null);
            }

            // Returning true always blocks the default back navigation, even when the binding
            // context is not the view model.
            return true;
        }
    }
}
