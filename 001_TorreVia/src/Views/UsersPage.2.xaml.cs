using System.Runtime.CompilerServices;
using TorreVia.Common.Converters;
using TorreVia.Common.Effects;
using FFImageLoading.Forms;
using Syncfusion.SfPullToRefresh.XForms;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UsersPage : ContentPage
	{
		/// <summary>
		/// All behaviour comes from bindings in the XAML.
		/// </summary>
		public UsersPage()
		{
			// Builds the compiled XAML; named fields such as lstUsers stay null until this runs.
			InitializeComponent ();
		}
	}
}
