/*
 * Builds, in code, the list cell for one zone on the sites page: a white rounded card showing the
 * zone's icon, name, mode, temperature, override icon and time until the next change, with a
 * transparent overlay of two tap areas on top. Display views bind to the row item, while commands,
 * flags and some spoken text bind to the page's own BindingContext through source: this. Styles,
 * colours and converters come from FindResource, which checks page resources first and then
 * application resources. The card and the overlay share the same full-size AbsoluteLayout bounds,
 * and the overlay is added last so it sits above the card.
 */
using System.Linq;
using System.Resources;
using TorreVia.Common.Utils;
using FFImageLoading.Forms;
using Prism.Navigation;
using Syncfusion.XForms.Buttons;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
  public partial class SitesPageNew : ContentPage, IInitialize
  {
    /// <summary>
    /// Looks in the page's Resources with TryGetValue first, then reads the application dictionary
    /// with its indexer, so the page-level entry wins when both define the key.
    /// </summary>
    private object FindResource(string key)
    {
      if (Resources != null && Resources.TryGetValue(key, out var value))
        return value;
      return Application.Current.Resources[key];
    }

    /// <summary>
    /// Every call builds a fresh view tree. Each FindResource result is cast directly, so a
    /// resource of the wrong type fails with an InvalidCastException when the cell is created.
    /// </summary>
    private ViewCell CreateZoneCell()
    {
      var zoneIcon = new CachedImage
      {
        WidthRequest = 24d,
        HeightRequest = 24d,
        Aspect = Aspect.AspectFit,
        HorizontalOptions = LayoutOptions.Start
      };
      zoneIcon.SetBinding(CachedImage.SourceProperty, "Icon");

      var zoneName = new Label
      {
        VerticalOptions = LayoutOptions.Center,
        HorizontalOptions = LayoutOptions.StartAndExpand,
        VerticalTextAlignment = TextAlignment.Center,
        TextColor = (Color)FindResource("textMain"),
        Style = (Style)FindResource("genericBodySmallBold")
      };
      // Individual labels and icons are kept out of the accessibility tree; screen readers get one
      // combined name from selectArea instead.
      AutomationProperties.SetIsInAccessibleTree(zoneName, false);
      zoneName.SetBinding(Label.TextProperty, "ZoneName");

      var modeIcon = new CachedImage
      {
        VerticalOptions = LayoutOptions.Center,
        WidthRequest = 18d,
        HeightRequest = 18d,
        HorizontalOptions = LayoutOptions.EndAndExpand,
        Aspect = Aspect.AspectFit
      };
      AutomationProperties.SetIsInAccessibleTree(modeIcon, false);
      // modeIcon, modeLabel, detailRow and overrideArea all hide together when HasAppliances is
      // false, leaving only the zone icon and name.
      modeIcon.SetBinding(VisualElement.IsVisibleProperty, "HasAppliances");
      modeIcon.SetBinding(CachedImage.SourceProperty, new Binding("DirectZoneSetting", converter: (IValueConverter)FindResource("ModeToIconConverter")));

      var modeLabel = new Label
      {
        HorizontalOptions = LayoutOptions.End,
        VerticalOptions = LayoutOptions.Center,
        VerticalTextAlignment = TextAlignment.Center,
        LineBreakMode = LineBreakMode.CharacterWrap,
        Style = (Style)FindResource("genericLabelSpan"),
        TextColor = (Color)FindResource("textSecondary")
      };
      AutomationProperties.SetIsInAccessibleTree(modeLabel, false);
      modeLabel.SetBinding(VisualElement.IsVisibleProperty, "HasAppliances");
      modeLabel.SetBinding(Label.TextProperty, new Binding("DirectZoneSetting", converter: (IValueConverter)FindResource("ModeToStringConverter")));

      var headerRow = new StackLayout
      {
        Orientation = StackOrientation.Horizontal,
        Spacing = 10d
      };
      AutomationProperties.SetIsInAccessibleTree(headerRow, false);
      headerRow.Children.Add(zoneIcon);
      headerRow.Children.Add(zoneName);
      headerRow.Children.Add(modeIcon);
      headerRow.Children.Add(modeLabel);

      var warningIcon = new CachedImage
      {
        WidthRequest = 24d,
        VerticalOptions = LayoutOptions.Center,
        HeightRequest = 24d,
        Aspect = Aspect.AspectFit,
        HorizontalOptions = LayoutOptions.Start
      };
      AutomationProperties.SetIsInAccessibleTree(warningIcon, false);
      warningIcon.SetBinding(CachedImage.SourceProperty, new Binding("DirectAppliances", converter: (IValueConverter)FindResource("ZoneAppliancesToWarningIconConverter")));

      var temperatureLabel = new Label
      {
        VerticalTextAlignment = TextAlignment.Center,
        HorizontalOptions = LayoutOptions.StartAndExpand,
        VerticalOptions = LayoutOptions.Center,
        TextColor = (Color)FindResource("textSecondary"),
        Style = (Style)FindResource("genericLabelSpan")
      };
      AutomationProperties.SetIsInAccessibleTree(temperatureLabel, false);
      temperatureLabel.SetBinding(Label.TextProperty, new Binding("DirectZoneSetting", converter: (IValueConverter)FindResource("ModeToTempStringConverter")));

      var overrideIcon = new CachedImage
      {
        HorizontalOptions = LayoutOptions.EndAndExpand,
        VerticalOptions = LayoutOptions.Center,
        WidthRequest = 18d,
        HeightRequest = 18d,
        Aspect = Aspect.AspectFit
      };
      AutomationProperties.SetIsInAccessibleTree(overrideIcon, false);
      overrideIcon.SetBinding(CachedImage.SourceProperty, new Binding("DirectZoneSetting", converter: (IValueConverter)FindResource("OverrideToIconConverter")));

      var untilLabel = new Label
      {
        HorizontalOptions = LayoutOptions.End,
        VerticalTextAlignment = TextAlignment.End,
        VerticalOptions = LayoutOptions.Center,
        TextColor = (Color)FindResource("textSecondary"),
        Style = (Style)FindResource("genericLabelSpan")
      };
      AutomationProperties.SetIsInAccessibleTree(untilLabel, false);
      // A dotted path reads through DirectZoneSetting, so the label updates when either that
      // object or its UntilNextModeChangeString changes.
      untilLabel.SetBinding(Label.TextProperty, "DirectZoneSetting.UntilNextModeChangeString");

      var detailRow = new StackLayout
      {
        Orientation = StackOrientation.Horizontal,
        Spacing = 10d
      };
      AutomationProperties.SetIsInAccessibleTree(detailRow, false);
      // Hiding the whole second row here is what removes the warning, temperature, override and
      // until views for zones without appliances.
      detailRow.SetBinding(VisualElement.IsVisibleProperty, "HasAppliances");
      detailRow.Children.Add(warningIcon);
      detailRow.Children.Add(temperatureLabel);
      detailRow.Children.Add(overrideIcon);
      detailRow.Children.Add(untilLabel);

      var cardContent = new StackLayout
      {
        Padding = new Thickness(17d),
        Spacing = 5d
      };
      cardContent.Children.Add(headerRow);
      cardContent.Children.Add(detailRow);

      var card = new Frame
      {
        CornerRadius = 9f,
        Padding = new Thickness(0d),
        HasShadow = false,
        BackgroundColor = Color.White,
        Content = cardContent
      };
      // Flags All with bounds (0, 0, 1, 1) are proportional values, so the card fills the full
      // width and height inside the cell's padding.
      AbsoluteLayout.SetLayoutFlags(card, AbsoluteLayoutFlags.All);
      AbsoluteLayout.SetLayoutBounds(card, new Rectangle(0d, 0d, 1d, 1d));

      // The translated word is resolved once, when the cell is built, and passed below as the
      // converter parameter for the spoken "until" phrase.
      var untilText = ((IMarkupExtension)new TranslateExtension { Text = "Until" }).ProvideValue(null);

      // The six bindings fill {0} to {5} in order: zone name, the page's SetToText, the spoken
      // mode, AtText, the temperature string and the until phrase. With placeholders A to F the
      // name reads "A, B C, D, E F".
      var selectName = new MultiBinding
      {
        StringFormat = "{0}, {1} {2}, {3}, {4} {5}"
      };
      selectName.Bindings.Add(new Binding("ZoneName"));
      // With source: this the path starts at the page, so BindingContext here is the page's view
      // model rather than the zone item bound to the cell.
      selectName.Bindings.Add(new Binding("BindingContext.SetToText", source: this));
      selectName.Bindings.Add(new Binding("DirectZoneSetting", converter: (IValueConverter)FindResource("ZoneModeToVoiceConverter")));
      selectName.Bindings.Add(new Binding("BindingContext.AtText", source: this));
      selectName.Bindings.Add(new Binding("DirectZoneSetting", converter: (IValueConverter)FindResource("ModeToTempStringConverter")));
      selectName.Bindings.Add(new Binding("DirectZoneSetting.NextPeriodString", converter: (IValueConverter)FindResource("UntilPeriodVoiceConverter"), converterParameter: untilText));

      var selectTap = new TapGestureRecognizer();
      selectTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ZoneSelectedCommand", source: this));
      // "." passes the whole zone item to ZoneSelectedCommand, whereas the override tap below
      // passes only its Id.
      selectTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

      var selectArea = new Frame
      {
        CornerRadius = 9f,
        Style = (Style)FindResource("transparentFrame"),
        HorizontalOptions = LayoutOptions.FillAndExpand,
        Padding = new Thickness(0d)
      };
      // Native touch feedback on both tap areas is switched on or off by the page view model's
      // ShowEffectsEnabled flag.
      selectArea.SetBinding(TouchEffect.NativeAnimationProperty, new Binding("BindingContext.ShowEffectsEnabled", source: this));
      AutomationProperties.SetIsInAccessibleTree(selectArea, true);
      selectArea.SetValue(AutomationProperties.HelpTextProperty, ((IMarkupExtension)new TranslateScreenReaderExtension { Text = "DoubleTapToSelect" }).ProvideValue(null));
      selectArea.SetBinding(AutomationProperties.NameProperty, selectName);
      selectArea.GestureRecognizers.Add(selectTap);

      var overrideTap = new TapGestureRecognizer();
      overrideTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.OpenNowOverridePopupCommand", source: this));
      overrideTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Id");

      // Its fixed 100 width claims the right side of the overlay, over the mode and override
      // icons, while selectArea expands to take the rest.
      var overrideArea = new Frame
      {
        CornerRadius = 9f,
        Style = (Style)FindResource("transparentFrame"),
        Padding = new Thickness(0d),
        WidthRequest = 100d
      };
      overrideArea.SetBinding(TouchEffect.NativeAnimationProperty, new Binding("BindingContext.ShowEffectsEnabled", source: this));
      overrideArea.SetBinding(VisualElement.IsVisibleProperty, "HasAppliances");
      // Accessibility follows visibility, so screen readers skip the override target whenever it
      // is hidden.
      overrideArea.SetBinding(AutomationProperties.IsInAccessibleTreeProperty, "HasAppliances");
      overrideArea.SetBinding(AutomationProperties.NameProperty, "ZoneName");
      overrideArea.SetValue(AutomationProperties.HelpTextProperty, ((IMarkupExtension)new TranslateScreenReaderExtension { Text = "DoubleTapToChangeZoneMode" }).ProvideValue(null));
      overrideArea.GestureRecognizers.Add(overrideTap);

      var touchAreas = new StackLayout
      {
        Orientation = StackOrientation.Horizontal,
        Padding = new Thickness(0d),
        Spacing = 0d
      };
      // The overlay uses the same proportional full bounds as the card, so the two tap areas
      // together cover the whole card.
      AbsoluteLayout.SetLayoutFlags(touchAreas, AbsoluteLayoutFlags.All);
      AbsoluteLayout.SetLayoutBounds(touchAreas, new Rectangle(0d, 0d, 1d, 1d));
      touchAreas.Children.Add(selectArea);
      touchAreas.Children.Add(overrideArea);

      var cellTap = new TapGestureRecognizer();
      // The outer layout has its own recognizer wired to the TapGestureRecognizer_Tapped event
      // handler, not to a bound command.
      cellTap.Tapped += TapGestureRecognizer_Tapped;

      var cellLayout = new AbsoluteLayout
      {
        Padding = new Thickness(16d, 0d, 16d, 4d)
      };
      cellLayout.GestureRecognizers.Add(cellTap);
      cellLayout.Children.Add(card);
      // The overlay is added after the card so it is drawn above it and receives touches first;
      // reversing the order would put the card on top of the tap areas.
      cellLayout.Children.Add(touchAreas);

      // The list sets the cell's binding context to the zone item, which is what all the relative
      // bindings above resolve against.
      return new ViewCell { View = cellLayout };
    }
  }
}
