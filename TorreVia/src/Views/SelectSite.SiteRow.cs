/*
 * Builds the visual row for one site in a selectable list, entirely in code. The row is a ViewCell
 * whose horizontal layout holds a white tappable card (connection-state icon, name, zone count,
 * optional email) and a round settings button. Bindings without a source resolve against the row's
 * item, while those with the element named "page" as source reach the page's own BindingContext.
 * Styles, colours and converters come from Resource, which checks root's resources before the
 * application's, and screen-reader strings come from Translate.
 */
using System;
using TorreVia.Common.Utils;
using FFImageLoading.Forms;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace TorreVia.Views
{
    public partial class SelectSite : ContentPage
    {
        private sealed partial class SiteRow
        {
            /// <summary>
            /// Each call builds a fresh cell tree, so no views are shared between rows; returning
            /// object matches the Func&lt;object&gt; shape a DataTemplate can take as a factory.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Looked up once and reused as the Source of every page-level binding below; their
                // paths start with "BindingContext." because the source is the element itself, not
                // its view model.
                object page = root.FindByName("page");

                var cell = new ViewCell();

                var outerLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0.0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(16.0, 0.0, 0.0, 8.0)
                };
                // The outer layout gets its own tap handler, root.Dummy_Tapped, separate from the
                // card and settings commands.
                var dummyTap = new TapGestureRecognizer();
                dummyTap.Tapped += new EventHandler(root.Dummy_Tapped);
                outerLayout.GestureRecognizers.Add(dummyTap);

                var siteFrame = new Frame
                {
                    Padding = new Thickness(25.0, 10.0, 25.0, 10.0),
                    CornerRadius = 9f,
                    HasShadow = false,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.White
                };
                // Native touch animation on the card follows the page's ShowEffectsEnabled flag,
                // so a change there updates every row.
                siteFrame.SetBinding(TouchEffect.NativeAnimationProperty, new Binding("BindingContext.ShowEffectsEnabled", source: page));
                // The card, not its children, is the accessible element: it carries the help text
                // and the combined spoken name built below.
                siteFrame.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                siteFrame.SetValue(AutomationProperties.HelpTextProperty, Translate("DoubleTapToSelect"));
                // Joins three parts with spaces; if they yield A, B and C, the spoken name reads
                // "A B C".
                var siteDescription = new MultiBinding { StringFormat = "{0} {1} {2}" };
                siteDescription.Bindings.Add(new Binding("Name"));
                siteDescription.Bindings.Add(new Binding("NumberOfZones", converter: (IValueConverter)Resource("NumberOfZonesToStringConverter")));
                siteDescription.Bindings.Add(new Binding("OwnedByLabel"));
                siteFrame.SetBinding(AutomationProperties.NameProperty, siteDescription);
                var siteTap = new TapGestureRecognizer();
                // The command lives on the page's view model, and the "." binding passes the row's
                // item itself as the parameter.
                siteTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SiteSelectedCommand", source: page));
                siteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                siteFrame.GestureRecognizers.Add(siteTap);

                var siteRow = new StackLayout
                {
                    Spacing = 25.0,
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(0)
                };
                // The inner layout and each child below are hidden from the accessibility tree so
                // a screen reader announces only the card's combined name.
                siteRow.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);

                var stateImage = new CachedImage
                {
                    WidthRequest = 24.0,
                    HorizontalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center
                };
                stateImage.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
                // The converter picks the icon from ConnectionState in the normal case.
                stateImage.SetBinding(CachedImage.SourceProperty, new Binding("ConnectionState", converter: (IValueConverter)Resource("SiteConnectionStateImageConverter")));
                // While ConnectionState matches "-2", this trigger overrides the converter's image
                // with the fixed site_24px icon and applies the page's GrayTint transformations;
                // when the match ends, the trigger's setters are undone and the converter's image
                // returns.
                var disconnectedTrigger = new DataTrigger(typeof(CachedImage))
                {
                    Binding = new Binding("ConnectionState"),
                    Value = "-2"
                };
                disconnectedTrigger.Setters.Add(new Setter
                {
                    Property = CachedImage.SourceProperty,
                    Value = new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("site_24px")
                });
                disconnectedTrigger.Setters.Add(new Setter
                {
                    Property = CachedImage.TransformationsProperty,
                    Value = new Binding("BindingContext.GrayTint", source: page)
                });
                stateImage.Triggers.Add(disconnectedTrigger);
                siteRow.Children.Add(stateImage);

                var detailsLayout = new StackLayout();

                var nameLabel = new Label();
                nameLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
                // AutomationIds give stable handles for these labels even though they are out of
                // the accessibility tree.
                nameLabel.AutomationId = "lblSiteName";
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                nameLabel.Style = (Style)Resource("genericBodyBold");
                // Set after Style, this local TextColor takes precedence over any colour the style
                // defines.
                nameLabel.TextColor = (Color)Resource("textMain");
                nameLabel.Margin = new Thickness(0, 0, 0, 2);
                detailsLayout.Children.Add(nameLabel);

                var zonesRow = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0, 0, 0, 0)
                };

                var zoneIcon = new CachedImage
                {
                    WidthRequest = 18.0,
                    HeightRequest = 18.0,
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center
                };
                zoneIcon.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
                zoneIcon.SetValue(CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("zone_18px"));
                zonesRow.Children.Add(zoneIcon);

                var zonesLabel = new Label();
                zonesLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
                zonesLabel.AutomationId = "lblNumberOfZones";
                // Same converter as the spoken name, so visible and announced zone text agree.
                zonesLabel.SetBinding(Label.TextProperty, new Binding("NumberOfZones", converter: (IValueConverter)Resource("NumberOfZonesToStringConverter")));
                zonesLabel.VerticalOptions = LayoutOptions.Center;
                zonesLabel.Style = (Style)Resource("genericLabelSpan");
                zonesLabel.TextColor = (Color)Resource("textSecondary");
                zonesRow.Children.Add(zonesLabel);
                detailsLayout.Children.Add(zonesRow);

                var emailLabel = new Label();
                emailLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
                emailLabel.AutomationId = "lblPrimaryEmail";
                // The email line shows only while the item's IsPrimaryEmailDisplayed is true; its
                // text is bound regardless.
                emailLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPrimaryEmailDisplayed"));
                emailLabel.VerticalOptions = LayoutOptions.Center;
                emailLabel.Style = (Style)Resource("genericLabelSpan");
                emailLabel.TextColor = (Color)Resource("textSecondary");
                emailLabel.SetBinding(Label.TextProperty, new Binding("PrimaryUserEmail"));
                detailsLayout.Children.Add(emailLabel);

                siteRow.Children.Add(detailsLayout);
                siteFrame.Content = siteRow;
                outerLayout.Children.Add(siteFrame);

                // A 60 by 60 frame with corner radius 30, half its side, draws as a circle.
                var settingsFrame = new Frame
                {
                    HeightRequest = 60.0,
                    WidthRequest = 60.0,
                    HorizontalOptions = LayoutOptions.End,
                    HasShadow = false,
                    BackgroundColor = Color.Transparent,
                    OutlineColor = Color.Transparent,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                    CornerRadius = 30f
                };
                settingsFrame.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                settingsFrame.SetValue(AutomationProperties.NameProperty, Translate("OpenSettings"));
                settingsFrame.SetValue(AutomationProperties.HelpTextProperty, Translate("DoubleTapToActivate"));
                // Visibility follows the page-wide ShowSettingsButtons flag, so every row's button
                // shows or hides together.
                settingsFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.ShowSettingsButtons", source: page));

                // Both triggers compare ShowEffectsEnabled against strings; with a boolean flag
                // only one matches at a time.
                var effectsOnTrigger = new DataTrigger(typeof(Frame))
                {
                    Binding = new Binding("BindingContext.ShowEffectsEnabled", source: page),
                    Value = "True"
                };
                // When effects are on, a press fades to 0.6 opacity, scales to 0.7 and shows a
                // white background with cubic easing.
                effectsOnTrigger.Setters.Add(new Setter { Property = TouchEffect.PressedOpacityProperty, Value = 0.6 });
                effectsOnTrigger.Setters.Add(new Setter { Property = TouchEffect.AnimationEasingProperty, Value = Easing.CubicInOut });
                effectsOnTrigger.Setters.Add(new Setter { Property = TouchEffect.PressedBackgroundColorProperty, Value = Color.White });
                effectsOnTrigger.Setters.Add(new Setter { Property = TouchEffect.PressedScaleProperty, Value = 0.7 });
                settingsFrame.Triggers.Add(effectsOnTrigger);

                var effectsOffTrigger = new DataTrigger(typeof(Frame))
                {
                    Binding = new Binding("BindingContext.ShowEffectsEnabled", source: page),
                    Value = "False"
                };
                // When effects are off, the frame's initial look is restated and native animation
                // is turned off, matching the card's bound flag.
                effectsOffTrigger.Setters.Add(new Setter { Property = Frame.HasShadowProperty, Value = false });
                effectsOffTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
                effectsOffTrigger.Setters.Add(new Setter { Property = Frame.OutlineColorProperty, Value = Color.Transparent });
                effectsOffTrigger.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(0) });
                effectsOffTrigger.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0) });
                effectsOffTrigger.Setters.Add(new Setter { Property = TouchEffect.NativeAnimationProperty, Value = false });
                settingsFrame.Triggers.Add(effectsOffTrigger);

                var settingsTap = new TapGestureRecognizer();
                // Mirrors the card's tap, sending the row's item to the page's
                // OpenSiteSettingsCommand instead.
                settingsTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.OpenSiteSettingsCommand", source: page));
                settingsTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                settingsFrame.GestureRecognizers.Add(settingsTap);

                var moreImage = new CachedImage
                {
                    WidthRequest = 24.0,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                moreImage.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
                moreImage.SetValue(CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("more_vert_24px"));
                settingsFrame.Content = moreImage;
                outerLayout.Children.Add(settingsFrame);

                // The cell gets its view only after the whole tree is assembled.
                cell.View = outerLayout;
                return cell;
            }

            /// <summary>
            /// Looks in root's resources first, so a page-level entry wins over an application-wide
            /// one with the same key; a key missing from both makes the application dictionary's
            /// indexer throw KeyNotFoundException.
            /// </summary>
            private object Resource(string key)
            {
                if (root.Resources != null && root.Resources.TryGetValue(key, out var value))
                    return value;
                return Application.Current.Resources[key];
            }

            /// <summary>
            /// Builds the translation markup extension with the key and asks it for its value
            /// directly, with a null service provider, outside any XAML parse; the result is stored
            /// as-is in the automation properties.
            /// </summary>
            private static object Translate(string key)
            {
                return ((IMarkupExtension)new TranslateScreenReaderExtension { Text = key }).ProvideValue(null);
            }
        }
    }
}
