/*
 * Builds the Wi-Fi selection page in code: it registers converters as page resources, then
 * assembles a header, subtitle with settings link, network list and manual-entry button, binding
 * each to view-model properties and commands by name. Style and converter lookups go through
 * StaticResource.
 */
using TorreVia.Common.Behaviors;
using TorreVia.Common.Converters;
using TorreVia.Common.Effects;
using TorreVia.Common.Utils;
using FFImageLoading.Forms;
using MobileControls.Common.Converters;
using Syncfusion.SfBusyIndicator.XForms;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    public partial class WifiList : ContentPage
    {
        private WifiList Page;
        private CachedImage icoRefresh;
        private SfBusyIndicator busyindicator1;

        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                { "NegateBooleanConverter", new NegateBooleanConverter() },
                { "BooleanToOpacityConverter", new BooleanToOpacityConverter() },
                {
                    "WifiFrequencyConverter", new WifiFrequencyConverter
                    {
                        FrequencyTwoG = Translate("Frequency2_4"),
                        FrequencyFiveG = Translate("Frequency5_0")
                    }
                },
                { "BoolToSemiOpacityConverter", new BooleanToOpacityConverter { FalseOpacity = 0.5f } },
                { "SignalStrengthConverter", new SignalStrengthConverter() }
            };

            this.SetBinding(IsVisibleProperty, "PageIsActive");
            BackgroundColor = (Color)StaticResource("backgroundColor");

            // Header with back button, title and refresh button
            var backImage = new CachedImage
            {
                Source = "back_24px",
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            var backTap = new TapGestureRecognizer();
            backTap.SetBinding(TapGestureRecognizer.CommandProperty, "BackCommand");

            var backFrame = new Frame
            {
                Style = (Style)StaticResource("iconEffectsFrame"),
                CornerRadius = 32f,
                Content = backImage
            };
            AutomationProperties.SetIsInAccessibleTree(backFrame, true);
            backFrame.SetValue(AutomationProperties.NameProperty, TranslateScreenReader("BackButton"));
            backFrame.SetValue(AutomationProperties.HelpTextProperty, TranslateScreenReader("DoubleTapToActivate"));
            backFrame.GestureRecognizers.Add(backTap);

            var titleLabel = new Label
            {
                Text = Translate("SelectYourWiFi"),
                Style = (Style)StaticResource("darkColorPageTitle"),
                HorizontalOptions = LayoutOptions.Start
            };
            AutomationProperties.SetIsInAccessibleTree(titleLabel, true);
            Grid.SetColumn(titleLabel, 1);

            icoRefresh = new CachedImage
            {
                Source = "refresh_24px",
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            var refreshTap = new TapGestureRecognizer();
            refreshTap.SetBinding(TapGestureRecognizer.CommandProperty, "RefreshCommand");

            var refreshFrame = new Frame
            {
                Style = (Style)StaticResource("iconEffectsFrame"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = 32f,
                Content = icoRefresh
            };
            AutomationProperties.SetIsInAccessibleTree(refreshFrame, true);
            refreshFrame.SetValue(AutomationProperties.NameProperty, TranslateScreenReader("RefreshButton"));
            refreshFrame.SetValue(AutomationProperties.HelpTextProperty, TranslateScreenReader("DoubleTapToActivate"));
            Grid.SetColumn(refreshFrame, 2);
            refreshFrame.SetBinding(OpacityProperty, new Binding("IsRefreshing",
                converter: (IValueConverter)StaticResource("BooleanToOpacityConverter"),
                converterParameter: "True"));
            refreshFrame.GestureRecognizers.Add(refreshTap);

            busyindicator1 = new SfBusyIndicator
            {
                ViewBoxHeight = 18,
                ViewBoxWidth = 18,
                TextColor = Color.FromHex("#282831"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            AutomationProperties.SetIsInAccessibleTree(busyindicator1, false);
            Grid.SetColumn(busyindicator1, 2);
            busyindicator1.SetBinding(SfBusyIndicator.IsBusyProperty, "IsRefreshing");
            busyindicator1.SetBinding(OpacityProperty, new Binding("IsRefreshing",
                converter: (IValueConverter)StaticResource("BooleanToOpacityConverter"),
                converterParameter: "False"));

            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    busyindicator1.AnimationType = AnimationTypes.SingleCircle;
                    break;
                case Device.Android:
                    busyindicator1.AnimationType = AnimationTypes.SlicedCircle;
                    break;
            }

            var headerGrid = new Grid
            {
                Padding = new Thickness(0),
                RowDefinitions =
                {
                    new RowDefinition { Height = 64 }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 64 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 64 }
                }
            };
            headerGrid.Children.Add(backFrame);
            headerGrid.Children.Add(titleLabel);
            headerGrid.Children.Add(refreshFrame);
            headerGrid.Children.Add(busyindicator1);

            // Subtitle and link to the Wi-Fi settings
            var subtitleLabel = new Label
            {
                Style = (Style)StaticResource("lightColorLabel"),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                TextType = TextType.Html
            };
            AutomationProperties.SetIsInAccessibleTree(subtitleLabel, true);
            subtitleLabel.SetBinding(Label.TextProperty, "Subtitle");
            subtitleLabel.SetBinding(Label.TextColorProperty, "SubtitleColor");

            var settingsTap = new TapGestureRecognizer();
            settingsTap.SetBinding(TapGestureRecognizer.CommandProperty, "OpenWiFiSettingsCommand");

            var settingsLabel = new Label
            {
                Text = Translate("OpenWiFiSettings"),
                HeightRequest = 55,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Style)StaticResource("boldColouredHyperlink")
            };
            settingsLabel.SetBinding(IsVisibleProperty, "ShowSettingsLink");
            AutomationProperties.SetIsInAccessibleTree(settingsLabel, true);
            settingsLabel.SetValue(AutomationProperties.HelpTextProperty, TranslateScreenReader("DoubleTapToActivate"));
            settingsLabel.GestureRecognizers.Add(settingsTap);

            var subtitleStack = new StackLayout { Padding = new Thickness(0) };
            subtitleStack.Children.Add(subtitleLabel);
            subtitleStack.Children.Add(settingsLabel);

            var subtitleContainer = new StackLayout { Padding = new Thickness(20, 20, 20, 32) };
            subtitleContainer.Children.Add(subtitleStack);

            // List of nearby networks
            var nearbyLabel = new Label
            {
                Text = Translate("NearbyNetworks"),
                TextColor = Color.FromHex("#253241"),
                FontAttributes = FontAttributes.Bold,
                Style = (Style)StaticResource("lightColorLabel"),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(20, 0, 0, 20)
            };
            AutomationProperties.SetIsInAccessibleTree(nearbyLabel, true);
            nearbyLabel.SetBinding(IsVisibleProperty, "ShowWiFiList");

            var networkList = new ListView
            {
                HasUnevenRows = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                SeparatorColor = Color.FromHex("#ECECEC"),
                BackgroundColor = Color.FromHex("#F2F2F6"),
                Footer = new Label(),
                ItemTemplate = new DataTemplate(new ItemTemplateLoader { root = this }.LoadDataTemplate)
            };
            AutomationProperties.SetIsInAccessibleTree(networkList, false);
            networkList.SetBinding(ListView.SelectedItemProperty, "SelectedNetwork", BindingMode.TwoWay);
            networkList.SetBinding(IsVisibleProperty, "IsWiFiEnabled");
            networkList.SetBinding(ListView.ItemsSourceProperty, "WiFiNetworks");
            networkList.SetBinding(ItemTappedAttached.CommandProperty, "NetworkSelectedCommand");

            var listGrid = new Grid
            {
                Padding = new Thickness(0),
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            listGrid.Children.Add(networkList);

            // Button for entering a network manually
            var manualLabel = new Label
            {
                Text = Translate("ManuallyConnectToANetwork"),
                HorizontalOptions = LayoutOptions.Start,
                Style = (Style)StaticResource("roundedSolidPinkButtonLabel")
            };
            AutomationProperties.SetIsInAccessibleTree(manualLabel, false);

            var manualContent = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            manualContent.Children.Add(manualLabel);

            var manualButton = new SfButton
            {
                WidthRequest = 280,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Style = (Style)StaticResource("roundedSolidPinkButton"),
                Content = manualContent
            };
            AutomationProperties.SetIsInAccessibleTree(manualButton, true);
            manualButton.SetValue(AutomationProperties.NameProperty, Translate("ManuallyConnectToANetwork"));
            manualButton.SetValue(AutomationProperties.HelpTextProperty, TranslateScreenReader("DoubleTapToActivate"));
            manualButton.SetBinding(SfButton.CommandProperty, "SkipToManualEnterCommand");

            var buttonStack = new StackLayout
            {
                WidthRequest = 280,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0)
            };
            buttonStack.Children.Add(manualButton);

            var rootStack = new StackLayout
            {
                Style = (Style)StaticResource("fullHeightNoSpacing")
            };
            rootStack.Effects.Add(new SafeAreaPaddingEffect());
            rootStack.Effects.Add(new SafeAreaPaddingBottomEffect());
            rootStack.Children.Add(headerGrid);
            rootStack.Children.Add(subtitleContainer);
            rootStack.Children.Add(nearbyLabel);
            rootStack.Children.Add(listGrid);
            rootStack.Children.Add(buttonStack);

            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("Page", this);
            nameScope.RegisterName("icoRefresh", icoRefresh);
            nameScope.RegisterName("busyindicator1", busyindicator1);
            Page = this;

            Content = rootStack;
        }

        private object StaticResource(string key)
        {
            // Page resources are checked first so the converters registered above are found; other
            // keys fall back to the application dictionary, whose indexer throws on a missing key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            return Application.Current.Resources[key];
        }

        private static string Translate(string key)
        {
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private static object TranslateScreenReader(string key)
        {
            return ((IMarkupExtension)new TranslateScreenReaderExtension { Text = key }).ProvideValue(null);
        }
    }
}
