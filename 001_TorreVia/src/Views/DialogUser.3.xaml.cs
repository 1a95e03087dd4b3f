using Rg.Plugins.Popup.Pages;

using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogUser : TorreVia.Controls.CustomPopupPage
    {
    }
}
