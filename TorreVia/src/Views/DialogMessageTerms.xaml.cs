/*
 * Builds the popup that asks the user to accept terms, entirely in code. It has a title, a
 * paragraph that mixes plain text spans with tappable link spans, a list of the same links for
 * screen readers, and Cancel and I Agree labels that act as buttons. Each tappable element binds
 * its tap command by path to the BindingContext, so that context must expose those command
 * properties and IsAccessbilityEnabled. Text comes from the translate markup extensions, called
 * directly. Styles and colours are looked up in the page's own resources first and then in the
 * application's.
 */
using TorreVia.Common.Converters;
using TorreVia.Common.Utils;
using TorreVia.Controls;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
	public partial class DialogMessageTerms : CustomPopupPage
	{
		/// <summary>
		/// Color takes components from 0 to 1, so each 0–255 channel is divided by 255; for example
		/// 165/255 gives about 0.65 blue, and the last argument is full opacity.
		/// </summary>
		private static readonly Color LinkColor = new Color (112.0 / 255.0, 0, 165.0 / 255.0, 1.0);
		private static readonly Color AgreeColor = new Color (114.0 / 255.0, 36.0 / 255.0, 108.0 / 255.0, 1.0);

		private void InitializeComponent ()
		{
			var converter = new AccessibilityToTextColorConverter ();
			var resourceDictionary = new ResourceDictionary ();
			// This dictionary holds only the converter, so every style and colour key used below
			// falls through to Application.Current.Resources in FindStaticResource.
			Resources = resourceDictionary;
			resourceDictionary.Add ("AccessibilityToTextColorConverter", converter);
			// Tapping outside the frame does not dismiss the popup.
			SetValue (PopupPage.CloseWhenBackgroundIsClickedProperty, false);

			var animation = new ScaleAnimation {
				PositionIn = MoveAnimationOptions.Center,
				PositionOut = MoveAnimationOptions.Center,
				ScaleIn = 1.2,
				ScaleOut = 0.8,
				DurationIn = 400,
				DurationOut = 300,
				EasingIn = Easing.SinOut,
				EasingOut = Easing.SinIn,
				HasBackgroundAnimation = true
			};
			// The popup opens centred, scaling from 1.2 down to normal size over 400 ms, and
			// closes by scaling to 0.8 over 300 ms.
			SetValue (PopupPage.AnimationProperty, animation);

			var titleLabel = new Label {
				Text = Translate ("AcceptTerms"),
				HorizontalTextAlignment = TextAlignment.Center,
				Style = (Style)FindStaticResource ("genericTitleH2Bold"),
				TextColor = (Color)FindStaticResource ("textMain")
			};
			AutomationProperties.SetIsInAccessibleTree (titleLabel, true);

			var formattedString = new FormattedString ();
			// The spans are read in order as one sentence, with the link spans between the text
			// keys, so changing the order changes the visible sentence.
			formattedString.Spans.Add (CreateTextSpan ("ByUsingBrisaroWiFiYouAgreeToTheBrisaro"));
			formattedString.Spans.Add (CreateLinkSpan ("TermsAndConditionsUpperCase", "TermsAndConditionsCommand", converter));
			formattedString.Spans.Add (CreateTextSpan ("DeleteAccountConfirmation2"));
			formattedString.Spans.Add (CreateLinkSpan ("CookieStatement", "CookiePolicyCommand", converter));
			formattedString.Spans.Add (CreateTextSpan ("DeleteAccountConfirmation3"));
			formattedString.Spans.Add (CreateLinkSpan ("PrivacyStatement", "PrivacyPolicyCommand", converter));
			formattedString.Spans.Add (CreateTextSpan ("DeleteAccountConfirmation4"));

			var termsLabel = new Label {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				FormattedText = formattedString
			};

			var termsLayout = new StackLayout {
				Padding = new Thickness (0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			termsLayout.Children.Add (termsLabel);

			var screenReaderLayout = new StackLayout {
				Spacing = 10
			};
			// These separate labels appear only when the bound IsAccessbilityEnabled is true. They
			// let a screen reader focus and activate each link as its own element instead of
			// inside the paragraph.
			screenReaderLayout.SetBinding (VisualElement.IsVisibleProperty, "IsAccessbilityEnabled");
			screenReaderLayout.Children.Add (CreateScreenReaderLinkLabel ("ViewTermsAndConditions", "TermsAndConditionsCommand"));
			screenReaderLayout.Children.Add (CreateScreenReaderLinkLabel ("ViewCookieStatement", "CookiePolicyCommand"));
			screenReaderLayout.Children.Add (CreateScreenReaderLinkLabel ("ViewPrivacyStatement", "PrivacyPolicyCommand"));

			var contentLayout = new StackLayout {
				Spacing = 16,
				BackgroundColor = Color.White
			};
			contentLayout.Children.Add (titleLabel);
			contentLayout.Children.Add (termsLayout);
			contentLayout.Children.Add (screenReaderLayout);

			var grid = new Grid {
				InputTransparent = false,
				RowSpacing = 10,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness (20, 0, 20, 0),
				Margin = new Thickness (0)
			};
			// A single star row gives the content all of the grid's height.
			grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Star });
			grid.Children.Add (contentLayout);

			var cancelLabel = CreateButtonLabel ("Cancel", "CancelButtonCommand");
			// EndAndExpand lets Cancel take the spare width, which pushes both labels to the right
			// edge, with I Agree last.
			cancelLabel.HorizontalOptions = LayoutOptions.EndAndExpand;

			var agreeLabel = CreateButtonLabel ("IAgree", "AcceptButtonCommand");
			agreeLabel.HorizontalOptions = LayoutOptions.End;
			agreeLabel.FontAttributes = FontAttributes.Bold;
			agreeLabel.TextColor = AgreeColor;

			var buttonLayout = new StackLayout {
				Padding = new Thickness (0),
				Spacing = 0,
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			buttonLayout.Children.Add (cancelLabel);
			buttonLayout.Children.Add (agreeLabel);

			var frameLayout = new StackLayout {
				Spacing = 31,
				Padding = new Thickness (0, 30, 0, 0)
			};
			frameLayout.Children.Add (grid);
			frameLayout.Children.Add (buttonLayout);

			var frame = new Frame {
				BackgroundColor = Color.White,
				CornerRadius = 7f,
				HasShadow = false,
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Fill,
				Padding = new Thickness (0),
				Content = frameLayout
			};

			var rootLayout = new StackLayout {
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				WidthRequest = 331
			};
			rootLayout.Children.Add (frame);

			Content = rootLayout;
		}

		private Span CreateTextSpan (string textKey)
		{
			return new Span {
				Text = Translate (textKey),
				Style = (Style)FindStaticResource ("genericBodySmall"),
				TextColor = (Color)FindStaticResource ("textMain")
			};
		}

		private Span CreateLinkSpan (string textKey, string commandPath, IValueConverter converter)
		{
			var span = new Span {
				Text = Translate (textKey),
				FontAttributes = FontAttributes.Bold,
				Style = (Style)FindStaticResource ("genericBodySmall")
			};
			// Link colour follows IsAccessbilityEnabled through the converter, so it changes when
			// that flag changes. Plain text spans instead keep the fixed textMain colour.
			span.SetBinding (Span.TextColorProperty, new Binding ("IsAccessbilityEnabled", converter: converter));
			AutomationProperties.SetIsInAccessibleTree (span, true);
			span.SetValue (AutomationProperties.HelpTextProperty, TranslateForScreenReader ("DoubleTapToActivate"));

			var tapGestureRecognizer = new TapGestureRecognizer ();
			// The path is resolved against the popup's BindingContext. If the command property is
			// not there, tapping runs nothing.
			tapGestureRecognizer.SetBinding (TapGestureRecognizer.CommandProperty, commandPath);
			span.GestureRecognizers.Add (tapGestureRecognizer);
			return span;
		}

		private Label CreateScreenReaderLinkLabel (string textKey, string commandPath)
		{
			var label = new Label {
				Text = (string)TranslateForScreenReader (textKey),
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = LinkColor,
				FontAttributes = FontAttributes.Bold,
				Style = (Style)FindStaticResource ("genericBodySmall")
			};
			AutomationProperties.SetIsInAccessibleTree (label, true);
			label.SetValue (AutomationProperties.HelpTextProperty, TranslateForScreenReader ("DoubleTapToActivate"));

			var tapGestureRecognizer = new TapGestureRecognizer ();
			tapGestureRecognizer.SetBinding (TapGestureRecognizer.CommandProperty, commandPath);
			label.GestureRecognizers.Add (tapGestureRecognizer);
			return label;
		}

		/// <summary>
		/// Button labels take their look from the popupButtonLabel style. The caller then adjusts
		/// alignment, weight and colour.
		/// </summary>
		private Label CreateButtonLabel (string textKey, string commandPath)
		{
			var label = new Label {
				Text = Translate (textKey),
				Style = (Style)FindStaticResource ("popupButtonLabel")
			};
			AutomationProperties.SetIsInAccessibleTree (label, true);
			label.SetValue (AutomationProperties.HelpTextProperty, TranslateForScreenReader ("DoubleTapToActivate"));

			var tapGestureRecognizer = new TapGestureRecognizer ();
			tapGestureRecognizer.SetBinding (TapGestureRecognizer.CommandProperty, commandPath);
			label.GestureRecognizers.Add (tapGestureRecognizer);
			return label;
		}

		private static string Translate (string key)
		{
			// ProvideValue is called with a null service provider outside XAML parsing, and its
			// result is cast to the string the label needs.
			return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue (null);
		}

		private static object TranslateForScreenReader (string key)
		{
			return ((IMarkupExtension)new TranslateScreenReaderExtension { Text = key }).ProvideValue (null);
		}

		private object FindStaticResource (string key)
		{
			// The page's own dictionary is checked first with TryGetValue. The application
			// dictionary is then read through its indexer without a check, so a key missing from
			// both fails instead of returning null.
			if (Resources != null && Resources.TryGetValue (key, out var value))
				return value;
			return Application.Current.Resources[key];
		}
	}
}
