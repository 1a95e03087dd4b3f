/*
 * Builds in code the list cell for one Wi-Fi network: a grid with a signal icon, and either a
 * single SSID label or an SSID-plus-frequency stack, chosen by IsFrequencyDisplaySupported.
 * CreateItemLabel gives every text label the same style and opacity binding. FindResource supplies
 * the converters and styles, checking page resources before application resources. Each binding
 * path is resolved against the row's binding context.
 */
using FFImageLoading.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorreVia.Common;
using TorreVia.Common.Utils;
using TorreVia.ViewModels;

namespace TorreVia.Views
{
    public partial class WifiList : ContentPage
    {
        private ViewCell CreateWifiCell()
        {
            var grid = new Grid
            {
                Padding = new Thickness(0, 16, 0, 16),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };
            // The grid is the only element in the accessibility tree and is announced by its SSID;
            // the image and labels are hidden below so the row is not read out twice.
            AutomationProperties.SetIsInAccessibleTree(grid, true);
            grid.SetBinding(AutomationProperties.NameProperty, "WifiSsid");
            grid.SetValue(AutomationProperties.HelpTextProperty,
                ((IMarkupExtension)new TranslateScreenReaderExtension { Text = "DoubleTapToSelect" }).ProvideValue(null));

            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Column 0 holds no child, so it works as a 20-unit left indent. The icon sits in the
            // 40-unit column 1, and the text takes the remaining width.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var signalImage = new CachedImage
            {
                HorizontalOptions = LayoutOptions.Start,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center
            };
            AutomationProperties.SetIsInAccessibleTree(signalImage, false);
            Grid.SetColumn(signalImage, 1);
            signalImage.SetBinding(CachedImage.SourceProperty,
                new Binding("SignalStrength", converter: (IValueConverter)FindResource("SignalStrengthConverter")));
            grid.Children.Add(signalImage);

            var ssidLabel = CreateItemLabel();
            Grid.SetColumn(ssidLabel, 2);
            ssidLabel.SetBinding(Label.TextProperty, "WifiSsid");
            // This label and frequencyStack share column 2 and bind visibility to opposite values
            // of the same flag, so only one of them shows at a time.
            ssidLabel.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("IsFrequencyDisplaySupported", converter: (IValueConverter)FindResource("NegateBooleanConverter")));
            grid.Children.Add(ssidLabel);

            var frequencyStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(frequencyStack, 2);
            frequencyStack.SetBinding(VisualElement.IsVisibleProperty, "IsFrequencyDisplaySupported");

            var stackSsidLabel = CreateItemLabel();
            stackSsidLabel.SetBinding(Label.TextProperty, "WifiSsid");
            frequencyStack.Children.Add(stackSsidLabel);

            var frequencyLabel = CreateItemLabel();
            frequencyLabel.SetBinding(Label.TextProperty,
                new Binding("WifiFrequency", converter: (IValueConverter)FindResource("WifiFrequencyConverter")));
            frequencyStack.Children.Add(frequencyLabel);

            grid.Children.Add(frequencyStack);

            return new ViewCell { View = grid };
        }

        private Label CreateItemLabel()
        {
            var label = new Label
            {
                Style = (Style)FindResource("settingsDarkColorLabel"),
                VerticalOptions = LayoutOptions.Center
            };
            AutomationProperties.SetIsInAccessibleTree(label, false);
            // This binds to IsFrequencySupported, which is a different property from the
            // IsFrequencyDisplaySupported flag that switches the layouts. It dims every label in
            // the row.
            label.SetBinding(VisualElement.OpacityProperty,
                new Binding("IsFrequencySupported", converter: (IValueConverter)FindResource("BoolToSemiOpacityConverter")));
            return label;
        }

        /// <summary>
        /// If the key is in neither dictionary this returns null; the casts at the call sites still
        /// succeed, leaving a null converter or style.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
