using Xamarin.Forms;

namespace TorreVia.Views
{
    public partial class DialogMessageTerms : TorreVia.Controls.CustomPopupPage
    {
    }
}
