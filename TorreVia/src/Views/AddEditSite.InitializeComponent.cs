/*
 * Builds the site-naming page in code. It has a header with close, title and help buttons,
 * instructions, a validated name entry, a quick tip and a next/update button. All bindings resolve
 * against the page's binding context. IsEditMode drives texts through paired data triggers, and
 * errors on SiteDetails drive colors.
 */
using TorreVia.Common.Effects;
using TorreVia.Common.Utils;
using FFImageLoading.Forms;
using MobileControls.Common.Converters;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TextInputLayout;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    public partial class AddEditSite : ContentPage
    {
        /// <summary>
        /// Converters go into Resources first so that later lookups and bindings can use them.
        /// </summary>
        private void InitializeComponent()
        {
            var negateBooleanConverter = new NegateBooleanConverter();
            var placeholderColorConverter = new ErrorToColorConverter
            {
                ValidColor = Color.FromHex("#4D4E4C"),
                InvalidColor = Color.FromHex("#C52527")
            };
            var titleColorConverter = new ErrorToColorConverter
            {
                ValidColor = Color.FromHex("#72246C"),
                InvalidColor = Color.FromHex("#C52527")
            };
            var boolToColorConverter = new BooleanToColorConverter
            {
                TrueColor = Color.FromHex("#72246C"),
                FalseColor = Color.FromHex("#253241")
            };

            Resources = new ResourceDictionary
            {
                { "NegateBooleanConverter", negateBooleanConverter },
                { "FirstErrorToPlaceholderColorConverter", placeholderColorConverter },
                { "FirstErrorToTitleColorConverter", titleColorConverter },
                { "BoolToColorConverter", boolToColorConverter }
            };

            SetBinding(IsVisibleProperty, new Binding("PageIsActive"));
            BackgroundColor = (Color)LookupResource("backgroundColor");

            // Header: close button, title and help button
            var closeTap = new TapGestureRecognizer();
            closeTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("CloseCommand"));
            var closeFrame = new Frame
            {
                Style = (Style)LookupResource("iconEffectsFrame"),
                Content = new CachedImage
                {
                    Aspect = Aspect.AspectFit,
                    Source = "clear_24px",
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                }
            };
            AutomationProperties.SetIsInAccessibleTree(closeFrame, true);
            AutomationProperties.SetName(closeFrame, (string)TranslateScreenReader("CloseButton"));
            AutomationProperties.SetHelpText(closeFrame, (string)Translate("DoubleTapToActivate"));
            Grid.SetColumn(closeFrame, 0);
            closeFrame.GestureRecognizers.Add(closeTap);

            var titleLabel = new Label
            {
                Style = (Style)LookupResource("darkColorPageTitle"),
                HorizontalOptions = LayoutOptions.Center
            };
            AutomationProperties.SetIsInAccessibleTree(titleLabel, true);
            Grid.SetColumn(titleLabel, 1);
            titleLabel.Triggers.Add(EditModeTrigger(typeof(Label), "true", Label.TextProperty, Translate("ChangeSiteName")));
            titleLabel.Triggers.Add(EditModeTrigger(typeof(Label), "false", Label.TextProperty, Translate("ChooseName")));

            var helpTap = new TapGestureRecognizer();
            helpTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ShowInfocardsCommand"));
            var helpFrame = new Frame
            {
                Style = (Style)LookupResource("iconEffectsFrame"),
                Content = new CachedImage
                {
                    Source = "contact_support_24px",
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                }
            };
            AutomationProperties.SetIsInAccessibleTree(helpFrame, true);
            helpFrame.SetBinding(IsVisibleProperty, new Binding("IsSelectingTimeZone", converter: negateBooleanConverter));
            AutomationProperties.SetName(helpFrame, (string)TranslateScreenReader("HelpButton"));
            AutomationProperties.SetHelpText(helpFrame, (string)Translate("DoubleTapToActivate"));
            Grid.SetColumn(helpFrame, 2);
            helpFrame.GestureRecognizers.Add(helpTap);

            grdHeader = new Grid
            {
                Padding = 0,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = 60 }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 60 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 60 }
                }
            };
            grdHeader.Children.Add(closeFrame);
            grdHeader.Children.Add(titleLabel);
            grdHeader.Children.Add(helpFrame);

            // Instructions
            var instructionsLabel = new Label
            {
                Text = (string)Translate("NameYourSiteInstructions"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Style)LookupResource("newLightColorLabel"),
                LineBreakMode = LineBreakMode.WordWrap
            };
            AutomationProperties.SetIsInAccessibleTree(instructionsLabel, true);
            var instructionsLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(15, 0, 15, 0),
                Children = { instructionsLabel }
            };

            // Site name field
            var siteNameLabel = new Label
            {
                Style = (Style)LookupResource("smallColoredLabel"),
                Text = (string)Translate("SiteName")
            };
            siteNameLabel.SetBinding(Label.TextColorProperty, new Binding("SiteDetails.Errors[Name]", converter: titleColorConverter));
            AutomationProperties.SetIsInAccessibleTree(siteNameLabel, true);
            var siteNameLabelLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Start,
                Children = { siteNameLabel }
            };

            txtSiteName = new Entry
            {
                Placeholder = (string)Translate("SiteName"),
                Style = (Style)LookupResource("nonRoundedEntry"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontSize = 14,
                MaxLength = 20
            };
            txtSiteName.SetBinding(Entry.TextProperty, new Binding("SiteDetails.Name"));
            txtSiteName.TextChanged += TxtSiteName_TextChanged;
            txtSiteName.SetBinding(Entry.PlaceholderColorProperty, new Binding("SiteDetails.Errors[Name]", converter: placeholderColorConverter));

            var siteNameInputLayout = new SfTextInputLayout
            {
                FocusedColor = Color.FromHex("#72246C"),
                UnfocusedColor = Color.FromHex("#72246C"),
                ContainerBackgroundColor = Color.Transparent,
                ErrorColor = Color.FromHex("#C52527"),
                InputViewPadding = 0
            };
            siteNameInputLayout.SetBinding(SfTextInputLayout.HasErrorProperty, new Binding("SiteDetails.Errors[Name]"));
            siteNameInputLayout.InputView = txtSiteName;
            var siteNameInputContainer = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Children = { siteNameInputLayout }
            };

            // Quick tip, shown only when adding a site
            var quickTipLabel = new Label
            {
                Text = (string)Translate("SiteNameQuickTip"),
                Style = (Style)LookupResource("lightColorLabel"),
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start
            };
            AutomationProperties.SetIsInAccessibleTree(quickTipLabel, false);
            var quickTipFrame = new Frame
            {
                BackgroundColor = Color.FromHex("#4A5AED"),
                HasShadow = false,
                Padding = 11,
                CornerRadius = 14,
                WidthRequest = 320,
                Content = quickTipLabel
            };
            AutomationProperties.SetIsInAccessibleTree(quickTipFrame, true);
            AutomationProperties.SetName(quickTipFrame, (string)Translate("SiteNameQuickTip"));
            var quickTipLayout = new StackLayout
            {
                Padding = new Thickness(0, 35, 0, 20),
                VerticalOptions = LayoutOptions.Start,
                Children = { quickTipFrame }
            };
            quickTipLayout.SetBinding(IsVisibleProperty, new Binding("IsEditMode", converter: negateBooleanConverter));

            var formLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 5,
                Padding = 0,
                Margin = new Thickness(0, 48, 0, 0),
                Children = { siteNameLabelLayout, siteNameInputContainer, quickTipLayout }
            };

            var bodyLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(28, 0, 28, 0),
                Spacing = 0,
                Children = { instructionsLayout, formLayout }
            };

            // Next / update button
            var doneImage = new Image
            {
                Source = "done_w_24px",
                HorizontalOptions = LayoutOptions.End
            };
            AutomationProperties.SetIsInAccessibleTree(doneImage, false);
            doneImage.SetBinding(IsVisibleProperty, new Binding("IsEditMode"));

            var buttonLabel = new Label
            {
                Style = (Style)LookupResource("roundedSolidPinkButtonLabel")
            };
            AutomationProperties.SetIsInAccessibleTree(buttonLabel, false);
            buttonLabel.Triggers.Add(EditModeTrigger(typeof(Label), "true", Label.TextProperty, Translate("Update")));
            buttonLabel.Triggers.Add(EditModeTrigger(typeof(Label), "false", Label.TextProperty, Translate("Next")));

            var nextButton = new SfButton
            {
                WidthRequest = 280,
                Style = (Style)LookupResource("roundedSolidPinkButton"),
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Children = { doneImage, buttonLabel }
                }
            };
            AutomationProperties.SetIsInAccessibleTree(nextButton, true);
            AutomationProperties.SetHelpText(nextButton, (string)TranslateScreenReader("DoubleTapToActivate"));
            nextButton.SetBinding(SfButton.CommandProperty, new Binding("NextCommand"));
            nextButton.SetBinding(InputTransparentProperty, new Binding("CanNavigate", converter: negateBooleanConverter));
            nextButton.Triggers.Add(EditModeTrigger(typeof(SfButton), "true", AutomationProperties.NameProperty, Translate("Update")));
            nextButton.Triggers.Add(EditModeTrigger(typeof(SfButton), "false", AutomationProperties.NameProperty, Translate("Next")));

            var buttonLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { nextButton }
            };

            var scrollContent = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 40, 0, 0),
                Spacing = 0,
                Children = { bodyLayout, buttonLayout }
            };

            var contentView = new ContentView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Padding = 0,
                    Margin = 0,
                    Children =
                    {
                        new ScrollView
                        {
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Content = scrollContent
                        }
                    }
                }
            };

            var root = new StackLayout
            {
                Style = (Style)LookupResource("fullHeightNoSpacing")
            };
            root.Effects.Add(new SafeAreaPaddingEffect());
            root.Effects.Add(new SafeAreaPaddingBottomEffect());
            root.Children.Add(grdHeader);
            root.Children.Add(contentView);

            Content = root;
        }

        private object LookupResource(string key)
        {
            // Page-level resources take priority over application-wide ones with the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        private static object Translate(string key)
        {
            // Runs the translation markup extension directly, as XAML would, to get the localized
            // text for the key.
            return ((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private static object TranslateScreenReader(string key)
        {
            return ((IMarkupExtension)new TranslateScreenReaderExtension { Text = key }).ProvideValue(null);
        }

        /// <summary>
        /// Callers add one trigger for "true" and one for "false", so the property is set in both
        /// edit and add mode.
        /// </summary>
        private static DataTrigger EditModeTrigger(Type targetType, string value, BindableProperty property, object propertyValue)
        {
            var trigger = new DataTrigger(targetType)
            {
                Binding = new Binding("IsEditMode"),
                Value = value
            };
            trigger.Setters.Add(new Setter { Property = property, Value = propertyValue });
            return trigger;
        }
    }
}
