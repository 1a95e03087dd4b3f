/*
 * Builds a data template whose instances are a full-width red grid with a delete image pinned
 * right, inset 20 units.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
	public partial class NotificationsPage : ContentPage
	{
		private static DataTemplate CreateDeleteSwipeTemplate()
		{
			// The factory runs once per instance, so each created view gets its own grid and
			// image.
			return new DataTemplate(() =>
			{
				var deleteIcon = new Image
				{
					Source = "delete_w_24px",
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.Center,
					Aspect = Aspect.AspectFit
				};
				// Keeps screen readers from announcing the image.
				AutomationProperties.SetIsInAccessibleTree(deleteIcon, false);

				var deleteArea = new Grid
				{
					Margin = new Thickness(0),
					HorizontalOptions = LayoutOptions.Fill,
					BackgroundColor = Color.FromRgb(197, 37, 39),
					Padding = new Thickness(0, 0, 20, 0)
				};
				deleteArea.Children.Add(deleteIcon);

				return deleteArea;
			});
		}
	}
}
