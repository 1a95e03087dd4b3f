/*
 * Displays a page that hides its navigation bar and ignores the hardware back button.
 */
using TorreVia.Common.Converters;
using TorreVia.Common.Utils;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetScheduleSuccess : ContentPage
    {
        public SetScheduleSuccess()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the page stays on the navigation
            // stack.
            return true;
        }
    }
}
