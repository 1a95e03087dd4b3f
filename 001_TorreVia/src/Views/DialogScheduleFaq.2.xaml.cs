using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DialogScheduleFaq : TorreVia.Controls.CustomPopupPage
	{
		/// <summary>
		/// Popup layout, including the gauge, is declared in the XAML markup.
		/// </summary>
		public DialogScheduleFaq()
		{
			// Builds the XAML-declared content; controls are null before this call.
			InitializeComponent();
		}
	}
}
