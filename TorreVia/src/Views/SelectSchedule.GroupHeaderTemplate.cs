/*
 * Builds the row template for the schedule list's group headers. Each row is a fixed-height cell
 * showing the group's Key. Its style and color come from page resources first, then application
 * resources.
 */
using TorreVia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    public partial class SelectSchedule : ContentPage
    {
        private DataTemplate CreateGroupHeaderTemplate()
        {
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    Style = (Style)FindResource("genericBodySmallBold"),
                    TextColor = (Color)FindResource("textMain"),
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                AutomationProperties.SetIsInAccessibleTree(label, false);
                label.SetBinding(Label.TextProperty, "Key");

                var layout = new StackLayout
                {
                    Padding = new Thickness(16, 20, 16, 20),
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // The label is hidden from the accessibility tree while this layout is exposed and
                // named by the same Key, so a screen reader announces each header once, as one
                // element.
                AutomationProperties.SetIsInAccessibleTree(layout, true);
                layout.SetBinding(AutomationProperties.NameProperty, "Key");
                layout.Children.Add(label);

                return new ViewCell
                {
                    Height = 60,
                    View = layout
                };
            });
        }

        /// <summary>
        /// A key found in the page's own resources wins over the same key in the application's
        /// resources. Null is returned when neither dictionary holds it.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }

            return null;
        }
    }
}
