/*
 * Builds the row template for the zone list on this page: a grid with a 64-unit check-mark column
 * and a star-sized name column, bound to each item's Name and IsSelected. The IsSelected value
 * drives the check image's visibility, the name label's text color through a converter, and the
 * accessibility help text through two data triggers. Screen readers see the row as one element
 * named by Name, and its image and label are hidden from the accessible tree.
 */
using TorreVia.Common.Constants;
using TorreVia.Common.Utils;
using FFImageLoading.Forms;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    public partial class AddZone : ContentPage, IInitialize
    {
        /// <summary>
        /// Each call returns a new, independent cell, and its bindings resolve against the cell's
        /// BindingContext, so items are expected to expose Name and IsSelected.
        /// </summary>
        private ViewCell CreateZoneItemCell()
        {
            var itemGrid = new Grid
            {
                Padding = new Thickness(0, 16, 0, 16),
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(64) },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            // Together with hiding the image and label below, this makes the whole row a single
            // screen-reader stop that announces the bound Name.
            AutomationProperties.SetIsInAccessibleTree(itemGrid, true);
            itemGrid.SetBinding(AutomationProperties.NameProperty, "Name");

            // The two triggers swap the help text: selected rows announce the translated
            // "Selected" text, and unselected rows hint to double tap.
            var selectedTrigger = new DataTrigger(typeof(Grid))
            {
                Binding = new Binding("IsSelected"),
                Value = "True"
            };
            selectedTrigger.Setters.Add(new Setter
            {
                Property = AutomationProperties.HelpTextProperty,
                Value = ((IMarkupExtension)new TranslateExtension { Text = "Selected" }).ProvideValue(null)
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
                Value = ((IMarkupExtension)new TranslateScreenReaderExtension { Text = "DoubleTapToSelect" }).ProvideValue(null)
            });
            itemGrid.Triggers.Add(notSelectedTrigger);

            var checkContainer = new Grid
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
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 24,
                HeightRequest = 24
            };
            AutomationProperties.SetIsInAccessibleTree(checkImage, false);
            Grid.SetColumn(checkImage, 0);
            // The check mark shows only while IsSelected is true, but its container still reserves
            // its 24-unit height.
            checkImage.SetBinding(VisualElement.IsVisibleProperty, "IsSelected");
            checkContainer.Children.Add(checkImage);
            itemGrid.Children.Add(checkContainer);

            // The page's own resources are checked first, and the application dictionary only when
            // the page lacks the key. If neither has it, the variable stays null, the cast yields
            // null, and the color binding runs with no converter.
            if (!Resources.TryGetValue("BoolToColorConverter", out var boolToColorConverter))
            {
                Application.Current?.Resources.TryGetValue("BoolToColorConverter", out boolToColorConverter);
            }

            var nameLabel = new Label
            {
                FontSize = 16,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(nameLabel, 1);
            nameLabel.SetBinding(Label.TextProperty, "Name");
            AutomationProperties.SetIsInAccessibleTree(nameLabel, false);
            nameLabel.SetBinding(Label.TextColorProperty, new Binding("IsSelected", converter: boolToColorConverter as IValueConverter));
            itemGrid.Children.Add(nameLabel);

            return new ViewCell { View = itemGrid };
        }
    }
}
