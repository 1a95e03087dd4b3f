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
	public partial class UsersPage : ContentPage
	{
	}
}
