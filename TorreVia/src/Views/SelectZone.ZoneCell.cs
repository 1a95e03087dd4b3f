/*
 * Builds a list-row template for choosing a zone, bound to an item that exposes Name and
 * IsSelected. Each row is a two-column grid: a fixed 64-unit column holds a check mark shown only
 * when selected, and a star column holds the name, whose colour follows selection. The grid alone
 * carries the screen-reader name and help text, switched by two triggers on IsSelected.
 */
using TorreVia.Common.Utils;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    public partial class SelectZone : ContentPage
    {
        /// <summary>
        /// Returns a new cell on each call, so it can serve as a list's item template.
        /// </summary>
        internal static ViewCell CreateZoneCell()
        {
            var cell = new ViewCell();

            var grid = new Grid
            {
                Padding = new Thickness(0, 16, 0, 16),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(64) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };
            // The whole row is one accessible element named after the item, so a screen reader
            // focuses it as a unit.
            AutomationProperties.SetIsInAccessibleTree(grid, true);
            grid.SetBinding(AutomationProperties.NameProperty, new Binding("Name"));

            // Announces the translated "Selected" text while the item is selected; the second
            // trigger supplies the hint for the unselected state.
            grid.Triggers.Add(new DataTrigger(typeof(Grid))
            {
                Binding = new Binding("IsSelected"),
                Value = "True",
                Setters =
                {
                    new Setter
                    {
                        // ProvideValue is called directly with a null service provider, so the
                        // text is fetched once when the cell is built.
                        Property = AutomationProperties.HelpTextProperty,
                        Value = ((IMarkupExtension)new TranslateExtension { Text = "Selected" }).ProvideValue(null)
                    }
                }
            });
            grid.Triggers.Add(new DataTrigger(typeof(Grid))
            {
                Binding = new Binding("IsSelected"),
                Value = "False",
                Setters =
                {
                    new Setter
                    {
                        Property = AutomationProperties.HelpTextProperty,
                        Value = ((IMarkupExtension)new TranslateScreenReaderExtension { Text = "DoubleTapToSelect" }).ProvideValue(null)
                    }
                }
            });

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
            // The check mark only appears while IsSelected is true.
            checkImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSelected"));

            var imageGrid = new Grid
            {
                HeightRequest = 24,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(0),
                Children =
                {
                    checkImage
                }
            };
            // imageGrid sets no column, so it sits in column 0 by default.
            grid.Children.Add(imageGrid);

            var lbl = new Label
            {
                FontSize = 16,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(lbl, 1);
            // The label is hidden from the accessible tree so the name is read only once, through
            // the grid.
            AutomationProperties.SetIsInAccessibleTree(lbl, false);
            lbl.SetBinding(Label.TextProperty, new Binding("Name"));
            // The converter must already be registered in the application resources when the cell
            // is built.
            lbl.SetBinding(Label.TextColorProperty, new Binding("IsSelected", converter: (IValueConverter)Application.Current.Resources["BoolToColorConverter"]));
            grid.Children.Add(lbl);

            cell.View = grid;
            return cell;
        }
    }
}
