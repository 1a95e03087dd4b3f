using TorreVia.Controls;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogScheduleOptions : CustomPopupPage, IInitialize
    {
        public DialogScheduleOptions()
        {
            InitializeComponent();

            // Runs after InitializeComponent so the loaded layout exists before the close button
            // is appended.
            appendCloseButton();
        }
    }
}
