using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
	public partial class DialogScheduleFaq : TorreVia.Controls.CustomPopupPage
	{
	}
}
