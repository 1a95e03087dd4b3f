using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestVoiceReadiness : ContentPage
    {
        public TestVoiceReadiness()
        {
            // Builds the XAML tree; named elements are null before this runs.
            InitializeComponent();
        }
    }
}
