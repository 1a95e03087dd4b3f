using Rg.Plugins.Popup.Pages;

using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    public partial class DialogUser : TorreVia.Controls.CustomPopupPage
    {
    }
}
