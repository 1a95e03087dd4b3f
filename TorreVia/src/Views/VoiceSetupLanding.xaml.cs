/*
 * Xamarin.Forms page whose constructor builds its XAML-defined layout and then hides the
 * navigation bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VoiceSetupLanding : ContentPage
    {
        public VoiceSetupLanding()
        {
            InitializeComponent();
            // The hidden bar matters only when the page is pushed inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
