/*
 * Builds, in code, the row template for the zone list on the SelectZone page. Each row is a
 * two-column grid: a check image sits in a fixed 64-unit column and the zone name fills the star
 * column. Its accessible name, help text, check visibility and text colour all follow the bound
 * item's ZoneName and IsSelected. Help texts come from translate markup extensions evaluated
 * directly, and the colour converter is looked up by key, first in page resources, then in
 * application resources.
 */
using TorreVia.Common.Utils;
using FFImageLoading.Forms;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    /// <summary>
    /// SelectZone view.
    /// </summary>
    /// <seealso cref="Xamarin.Forms.ContentPage" />
    public partial class SelectZone : ContentPage, IInitialize
    {
        private DataTemplate CreateZoneItemTemplate()
        {
            // The factory lambda builds a fresh grid, triggers and bindings for each cell the list
            // creates.
            return new DataTemplate(() =>
            {
                var itemGrid = new Grid
                {
                    Padding = new Thickness(0, 16, 0, 16),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Transparent,
                    AutomationId = "listItem",
                    RowSpacing = 0
                };
                // The row grid itself is the accessible element and is announced by ZoneName.
                AutomationProperties.SetIsInAccessibleTree(itemGrid, true);
                itemGrid.SetBinding(AutomationProperties.NameProperty, "ZoneName");

                // These two triggers on IsSelected swap the help text, so a selected row announces
                // its "Selected" text and any other row announces its "DoubleTapToSelect" prompt.
                var selectedTrigger = new DataTrigger(typeof(Grid))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "True"
                };
                selectedTrigger.Setters.Add(new Setter
                {
                    Property = AutomationProperties.HelpTextProperty,
                    Value = ProvideMarkupValue(new TranslateExtension { Text = "Selected" })
                });
                itemGrid.Triggers.Add(selectedTrigger);

                var notSelectedTrigger = new DataTrigger(typeof(Grid))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "False"
                };
                notSelectedTrigger.Setters.Add(new Setter
                {
                    Property = AutomationProperties.HelpTextProperty,
                    Value = ProvideMarkupValue(new TranslateScreenReaderExtension { Text = "DoubleTapToSelect" })
                });
                itemGrid.Triggers.Add(notSelectedTrigger);

                itemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(64) });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // No column is set on this grid, so it lands in column 0 by default.
                var checkGrid = new Grid
                {
                    HeightRequest = 24,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Padding = new Thickness(0)
                };

                var checkImage = new CachedImage
                {
                    Source = "check_24px",
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.Center,
                    WidthRequest = 24,
                    HeightRequest = 24
                };
                Grid.SetColumn(checkImage, 0);
                // The check mark is visible only while the item's IsSelected is true.
                checkImage.SetBinding(VisualElement.IsVisibleProperty, "IsSelected");
                checkGrid.Children.Add(checkImage);
                itemGrid.Children.Add(checkGrid);

                var nameLabel = new Label
                {
                    FontSize = 16,
                    VerticalOptions = LayoutOptions.Center
                };
                // The label is kept out of the accessibility tree so the zone name, already the
                // grid's name, is not read twice.
                AutomationProperties.SetIsInAccessibleTree(nameLabel, false);
                Grid.SetColumn(nameLabel, 1);
                nameLabel.SetBinding(Label.TextProperty, "ZoneName");
                // If no converter is found under this key, FindConverter returns null and the
                // binding gets no converter.
                nameLabel.SetBinding(Label.TextColorProperty, "IsSelected", converter: FindConverter("BoolToColorConverter"));
                itemGrid.Children.Add(nameLabel);

                return new ViewCell { View = itemGrid };
            });
        }

        private static object ProvideMarkupValue(IMarkupExtension extension)
        {
            // Runs the extension once, with a null service provider, while the row is built, so
            // the help text is a fixed value rather than a binding.
            return extension.ProvideValue(null);
        }

        /// <summary>
        /// Page resources take priority. If the page holds the key but its value is not an
        /// IValueConverter, the result is null and application resources are not checked.
        /// </summary>
        private IValueConverter FindConverter(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value as IValueConverter;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value as IValueConverter;
            }

            return null;
        }
    }
}
