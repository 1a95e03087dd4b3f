using Microsoft.AppCenter.Crashes;
using System.ComponentModel.DataAnnotations;
using System.Windows.Input;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using TimeZoneConverter;
using TorreVia.Common.Converters;
using TorreVia.Common.Effects;
using TorreVia.Common.Utils;
using TorreVia.Views;
namespace TorreVia.Views {
	public partial class UsersPage : global::Xamarin.Forms.ContentPage {
		
		object LoadDataTemplate ()
		{
			var cell = new global::Xamarin.Forms.ViewCell {
				Height = 60
			};
			cell.SetValue (global::Xamarin.Forms.PlatformConfiguration.iOSSpecific.Cell.DefaultBackgroundColorProperty, (global::Xamarin.Forms.Color)FindResource ("MainBackgroundColour"));

			var layout = new global::Xamarin.Forms.StackLayout {
				Padding = new global::Xamarin.Forms.Thickness (16, 20, 16, 0),
				BackgroundColor = global::Xamarin.Forms.Color.Transparent,
				VerticalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand
			};
			layout.SetValue (global::Xamarin.Forms.AutomationProperties.IsInAccessibleTreeProperty, true);
			layout.SetBinding (global::Xamarin.Forms.AutomationProperties.NameProperty, "Key");

			var label = new global::Xamarin.Forms.Label {
				VerticalTextAlignment = global::Xamarin.Forms.TextAlignment.Center,
				VerticalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand
			};
			label.SetBinding (global::Xamarin.Forms.Label.TextProperty, "Key");
			label.SetValue (global::Xamarin.Forms.AutomationProperties.IsInAccessibleTreeProperty, false);
			label.Style = (global::Xamarin.Forms.Style)FindResource ("mediumBoldTitleLabel");

			layout.Children.Add (label);
			cell.View = layout;
			return cell;
		}
		
		object FindResource (string key)
		{
			if (Resources != null && Resources.TryGetValue (key, out var value))
				return value;
			return global::Xamarin.Forms.Application.Current.Resources [key];
		}
	}
}
