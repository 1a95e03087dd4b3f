/*
 * Builds in code the row template for a list whose items are either sites or zones, and shows one
 * of two cards per row based on the item's IsSite flag. Flags on the item (IsError,
 * SiteHasAtLeast1Error, SiteHasNoZones) drive visibility, colours, icons and accessibility text
 * through bindings and converters. A row in error also shows input: an entry for a new site name,
 * or a tappable zone-name field that sends the row item to a command on the page's binding
 * context. Styles and converters are looked up by key, from the page's resources first and then
 * from the application's, and visible strings come from translation markup extensions called
 * directly.
 */
using Xamarin.Forms;
using TorreVia.Common;
using TorreVia.Common.Utils;
using FFImageLoading.Forms;
using Syncfusion.XForms.TextInputLayout;

namespace TorreVia.Views
{
    public partial class TestVoiceReadiness : ContentPage
    {
		/// <summary>
		/// The factory lambda builds a complete new control tree for each cell the list creates, so
		/// every row has its own controls, triggers, event subscription and name scope.
		/// </summary>
		public DataTemplate LoadDataTemplate()
		{
			return new DataTemplate(() =>
			{
				// Row 0 holds the separator line and row 1 holds the card, both sized to their
				// content with no spacing between them.
				Grid mainGrid = new Grid()
				{
					RowDefinitions =
					{
						new RowDefinition { Height = GridLength.Auto },
						new RowDefinition { Height = GridLength.Auto }
					},
					RowSpacing = 0
				};

				// Hidden by default, so only the trigger below can show it.
				BoxView separator = new BoxView()
				{
					BackgroundColor = Color.FromHex("#303134"),
					Opacity = 0.1,
					Margin = new Thickness(0, 10, 0, 0),
					IsVisible = false,
					HeightRequest = 1,
					MinimumHeightRequest = 1,
					VerticalOptions = LayoutOptions.End
				};
				Grid.SetRow(separator, 0);
				Grid.SetColumn(separator, 0);

				// Both conditions must match: the line is shown above a site row that is not the
				// first item, and never above zone rows.
				separator.Triggers.Add(new MultiTrigger(typeof(BoxView))
				{
					Conditions =
					{
						new BindingCondition
						{
							Binding = new Binding("IsFirst"),
							Value = "false",
						},
						new BindingCondition
						{
							Binding = new Binding("IsSite"),
							Value = "true",
						}
					},
					Setters =
					{
						new Setter
						{
							Property = IsVisibleProperty,
							Value = true
						}
					}
				});
				mainGrid.Children.Add(separator);

				// Sits in row 1 and hosts both the site group and the zone group in the same cell,
				// relying on their opposite visibility so that only one takes space.
				Grid contentGrid = new Grid()
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					BackgroundColor = (Color)GetResource("MainBackgroundColour"),
					Margin = new Thickness(0, 0, 0, 0),
					Padding = new Thickness(0),
					RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
					ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star } }
				};
				Grid.SetRow(contentGrid, 1);

				// Site group
				Grid groupGrid = new Grid()
				{
					Margin = new Thickness(16, 10, 16, 0),
					Padding = new Thickness(0)
				};
				// The zone group binds the same IsSite flag through NegateBooleanConverter, so a
				// row shows either the site card or the zone card.
				groupGrid.SetBinding(IsVisibleProperty, new Binding("IsSite"));

				Frame siteFrame = new Frame()
				{
					BackgroundColor = (Color)GetResource("MainBackgroundColour"),
					CornerRadius = 6,
					HasShadow = false,
					Padding = new Thickness(0)
				};

				StackLayout sitePanel = new StackLayout()
				{
					VerticalOptions = LayoutOptions.Center,
					Padding = new Thickness(0),
					Spacing = 0
				};

				// Two equal columns: the site name on the left and the status text with its icon
				// on the right.
				Grid siteGrid = new Grid()
				{
					Margin = new Thickness(0),
					Padding = new Thickness(0, 16, 0, 16),
					ColumnDefinitions =
					{
						new ColumnDefinition { Width = GridLength.Star },
						new ColumnDefinition { Width = GridLength.Star }
					}
				};
				// The whole site grid is one accessible element that reads the site name plus an
				// error help text; the name label below is taken out of the tree so the name is
				// not announced twice.
				AutomationProperties.SetIsInAccessibleTree(siteGrid, true);
				siteGrid.SetBinding(AutomationProperties.NameProperty, new Binding("SiteName"));
				siteGrid.SetBinding(AutomationProperties.HelpTextProperty, new Binding("SiteIsErrorOrHasAtLeast1Error", converter: GetConverter("ErrorToHelpTextConverter")));

				StackLayout siteNamePanel = new StackLayout()
				{
					Padding = new Thickness(0),
					VerticalOptions = LayoutOptions.Center
				};

				Label siteNameLabel = new Label();
				AutomationProperties.SetIsInAccessibleTree(siteNameLabel, false);
				siteNameLabel.SetBinding(Label.TextProperty, new Binding("SiteName"));
				siteNameLabel.Style = (Style)GetResource("mediumBoldTitleLabel");
				siteNamePanel.Children.Add(siteNameLabel);
				siteGrid.Children.Add(siteNamePanel);

				StackLayout siteStatusPanel = new StackLayout()
				{
					Orientation = StackOrientation.Horizontal,
					Padding = new Thickness(0),
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.End
				};
				Grid.SetColumn(siteStatusPanel, 1);

				Label siteErrorLabel = new Label();
				AutomationProperties.SetIsInAccessibleTree(siteErrorLabel, true);
				// Text, colour and icon of the status all derive from SiteHasAtLeast1Error, each
				// through its own converter.
				siteErrorLabel.SetBinding(Label.TextProperty, new Binding("SiteHasAtLeast1Error", converter: GetConverter("VoiceTestSiteErrorToTextConverter")));
				siteErrorLabel.VerticalOptions = LayoutOptions.Center;
				siteErrorLabel.FontSize = 14;
				siteErrorLabel.SetBinding(Label.TextColorProperty, new Binding("SiteHasAtLeast1Error", converter: GetConverter("VoiceTestErrorToColorConverter")));
				siteErrorLabel.FontAttributes = FontAttributes.Bold;
				siteStatusPanel.Children.Add(siteErrorLabel);

				// Fixed 24-unit width keeps the icon column the same size whatever the status
				// text.
				Frame statusIconFrame = new Frame()
				{
					Padding = new Thickness(0),
					Style = (Style)GetResource("transparentFrame"),
					WidthRequest = 24
				};

				CachedImage siteIconImage = new CachedImage()
				{
					Aspect = Aspect.AspectFit,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.Start
				};
				siteIconImage.SetBinding(CachedImage.SourceProperty, new Binding("SiteHasAtLeast1Error", converter: GetConverter("VoiceTestSiteErrorToIconConverter")));

				statusIconFrame.Content = siteIconImage;
				siteStatusPanel.Children.Add(statusIconFrame);
				siteGrid.Children.Add(siteStatusPanel);
				sitePanel.Children.Add(siteGrid);

				// An 8-unit strip in the background colour between the site header and the panels
				// below it.
				BoxView siteSpacer = new BoxView()
				{
					BackgroundColor = (Color)GetResource("MainBackgroundColour"),
					HeightRequest = 8
				};
				sitePanel.Children.Add(siteSpacer);

				// New site name field
				StackLayout newSitePanel = new StackLayout()
				{
					Spacing = 0,
					Padding = new Thickness(14, 0, 14, 20)
				};
				// The new-site-name panel appears only when the site item is in error.
				newSitePanel.SetBinding(IsVisibleProperty, new Binding("IsError"));

				SfTextInputLayout siteNameInputFrame = new SfTextInputLayout()
				{
					Margin = new Thickness(0, 0, 0, 8),
					Style = (Style)GetResource("sfRoundedEntry")
				};

				Entry siteNameInput = new Entry() { StyleId = "txtSiteName" };
				AutomationProperties.SetIsInAccessibleTree(siteNameInput, true);
				// Every cell's entry subscribes the page's TxtSiteName_TextChanged handler; since
				// Entry.Text binds two-way by default, typed text is also written back to
				// NewSiteName on the row item.
				siteNameInput.TextChanged += TxtSiteName_TextChanged;
				siteNameInput.SetBinding(Entry.TextProperty, new Binding("NewSiteName"));
				siteNameInput.Placeholder = Translate("EnterASiteName");
				siteNameInput.HorizontalOptions = LayoutOptions.Center;
				siteNameInput.VerticalOptions = LayoutOptions.Center;
				siteNameInput.Style = (Style)GetResource("roundedEntry");
				siteNameInput.PlaceholderColor = Color.FromHex("#4D4E4C");
				// Typed input is capped at 20 characters.
				siteNameInput.MaxLength = 20;

				siteNameInputFrame.InputView = siteNameInput;
				newSitePanel.Children.Add(siteNameInputFrame);

				// Static translated hint shown under the site name entry.
				Label siteNameTipLabel = new Label();
				AutomationProperties.SetIsInAccessibleTree(siteNameTipLabel, true);
				siteNameTipLabel.Text = Translate("SiteNameQuickTip");
				siteNameTipLabel.HorizontalTextAlignment = TextAlignment.Center;
				siteNameTipLabel.VerticalOptions = LayoutOptions.Start;
				siteNameTipLabel.VerticalTextAlignment = TextAlignment.Center;
				siteNameTipLabel.TextColor = (Color)GetResource("textSecondary");
				siteNameTipLabel.FontSize = 16;
				siteNameTipLabel.LineBreakMode = LineBreakMode.WordWrap;
				newSitePanel.Children.Add(siteNameTipLabel);
				sitePanel.Children.Add(newSitePanel);

				StackLayout noZonesPanel = new StackLayout()
				{
					Padding = new Thickness(14, 10, 14, 10),
					Orientation = StackOrientation.Horizontal,
					HorizontalOptions = LayoutOptions.Center
				};
				// Message shown when the site item reports no zones.
				noZonesPanel.SetBinding(IsVisibleProperty, new Binding("SiteHasNoZones"));

				Label noZonesLabel = new Label();
				AutomationProperties.SetIsInAccessibleTree(noZonesLabel, true);
				noZonesLabel.Text = Translate("NoZonesInSite");
				noZonesLabel.HorizontalTextAlignment = TextAlignment.Center;
				noZonesLabel.TextColor = (Color)GetResource("textSecondary");
				noZonesLabel.FontSize = 16;
				noZonesPanel.Children.Add(noZonesLabel);
				sitePanel.Children.Add(noZonesPanel);

				siteFrame.Content = sitePanel;
				groupGrid.Children.Add(siteFrame);
				contentGrid.Children.Add(groupGrid);

				// Zone group
				Grid zoneGrid = new Grid()
				{
					Margin = new Thickness(16, 0, 16, 8)
				};
				// Zone card for non-site rows.
				zoneGrid.SetBinding(IsVisibleProperty, new Binding("IsSite", converter: GetConverter("NegateBooleanConverter")));

				Frame zoneFrame = new Frame()
				{
					BackgroundColor = Color.White,
					CornerRadius = 6,
					HasShadow = false,
					Padding = new Thickness(0)
				};

				StackLayout zonePanel = new StackLayout()
				{
					VerticalOptions = LayoutOptions.Center,
					Padding = new Thickness(8, 14, 16, 14)
				};
				// When the zone is not in error the panel itself is the accessible element; when
				// it is in error the panel leaves the tree and the picker frame below becomes the
				// element a screen reader announces.
				zonePanel.SetBinding(AutomationProperties.IsInAccessibleTreeProperty, new Binding("IsError", converter: GetConverter("NegateBooleanConverter")));
				zonePanel.SetBinding(AutomationProperties.NameProperty, new Binding("ZoneName"));
				zonePanel.SetBinding(AutomationProperties.HelpTextProperty, new Binding("IsError", converter: GetConverter("ErrorToHelpTextConverter")));

				StackLayout zoneNamePanel = new StackLayout()
				{
					Padding = new Thickness(0),
					VerticalOptions = LayoutOptions.Center,
					Orientation = StackOrientation.Horizontal,
					Spacing = 16
				};

				Frame zoneIconFrame = new Frame()
				{
					Padding = new Thickness(0),
					Style = (Style)GetResource("transparentFrame"),
					WidthRequest = 24
				};

				CachedImage zoneIconImage = new CachedImage()
				{
					Aspect = Aspect.AspectFit,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.Start
				};
				// The zone icon reuses the site icon converter but is fed the zone's own IsError
				// flag.
				zoneIconImage.SetBinding(CachedImage.SourceProperty, new Binding("IsError", converter: GetConverter("VoiceTestSiteErrorToIconConverter")));

				zoneIconFrame.Content = zoneIconImage;
				zoneNamePanel.Children.Add(zoneIconFrame);

				Label zoneNameLabel = new Label() { StyleId = "nameYourZone" };
				AutomationProperties.SetIsInAccessibleTree(zoneNameLabel, false);
				zoneNameLabel.SetBinding(Label.TextProperty, new Binding("ZoneName"));
				zoneNameLabel.VerticalTextAlignment = TextAlignment.Center;
				zoneNameLabel.LineBreakMode = LineBreakMode.TailTruncation;
				zoneNameLabel.Style = (Style)GetResource("mediumBoldTitleLabel");

				// Turns the zone name red when IsError is true; otherwise the label's style colour
				// applies.
				zoneNameLabel.Triggers.Add(new DataTrigger(typeof(Label))
				{
					Binding = new Binding("IsError"),
					Value = "true",
					Setters =
					{
						new Setter
						{
							Property = Label.TextColorProperty,
							Value = Color.FromHex("#C52527")
						}
					}
				});

				zoneNamePanel.Children.Add(zoneNameLabel);
				zonePanel.Children.Add(zoneNamePanel);

				Grid zonePickerGrid = new Grid()
				{
					Padding = new Thickness(0),
					HorizontalOptions = LayoutOptions.Center,
					ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star } }
				};
				// The zone-name picker is shown only for zones in error.
				zonePickerGrid.SetBinding(IsVisibleProperty, new Binding("IsError"));

				//Zone Name field
				SfTextInputLayout zoneNameInputFrame = new SfTextInputLayout()
				{
					Style = (Style)GetResource("sfRoundedEntry"),
					Margin = new Thickness(0, 0, 0, 0),
					InputTransparent = true,
					TrailingView = new CachedImage() { Source = "arrow_drop_down_24px", InputTransparent = true, Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Start },
					LeadingView = new CachedImage() { Source = "arrow_drop_down_24px", IsVisible = false }
				};

				// Shows the chosen predefined zone's name and is hidden from the accessibility
				// tree; the surrounding input layout is input-transparent, so the entry itself
				// cannot be focused or typed into.
				Entry zoneNameInput = new Entry() { StyleId = "zoneName" };
				AutomationProperties.SetIsInAccessibleTree(zoneNameInput, false);
				zoneNameInput.SetBinding(Entry.TextProperty, new Binding("NewPredefinedZone.Name"));
				zoneNameInput.Placeholder = Translate("SelectAZoneName");
				zoneNameInput.HorizontalOptions = LayoutOptions.Center;
				zoneNameInput.VerticalOptions = LayoutOptions.Center;
				zoneNameInput.Style = (Style)GetResource("roundedEntry");
				zoneNameInput.PlaceholderColor = Color.FromHex("#4D4E4C");

				zoneNameInputFrame.InputView = zoneNameInput;
				zonePickerGrid.Children.Add(zoneNameInputFrame);

				// Added after the input layout in the same single-cell grid, this transparent
				// frame covers the field and receives the tap, making the field act as a picker
				// button.
				Frame screenReaderFrame = new Frame();
				AutomationProperties.SetIsInAccessibleTree(screenReaderFrame, true);
				screenReaderFrame.SetValue(AutomationProperties.HelpTextProperty, TranslateForScreenReader("DoubleTapToOpenZoneNamePicker"));
				screenReaderFrame.Style = (Style)GetResource("transparentFrame");
				screenReaderFrame.HorizontalOptions = LayoutOptions.FillAndExpand;
				screenReaderFrame.VerticalOptions = LayoutOptions.FillAndExpand;

				// The announced name joins two parts with a space: the help text derived from
				// IsError, then the entry's current text passed through SiteAccessibilityConverter
				// with the translated "Selected" string as parameter. Binding to the entry as
				// source keeps the announcement in step with the shown zone name.
				MultiBinding multiBindingText = new MultiBinding() { StringFormat = "{0} {1}" };
				multiBindingText.Bindings.Add(new Binding("IsError", converter: GetConverter("ErrorToHelpTextConverter")));
				multiBindingText.Bindings.Add(new Binding("Text", converter: GetConverter("SiteAccessibilityConverter"), converterParameter: TranslateForScreenReader("Selected"), source: zoneNameInput));
				screenReaderFrame.SetBinding(AutomationProperties.NameProperty, multiBindingText);

				TapGestureRecognizer openPickerGesture = new TapGestureRecognizer();
				// The command is taken from the binding context of the element named "Page", found
				// when the cell is built; the parameter binds to "." so the command receives this
				// row's item.
				openPickerGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.OpenPickerCommand", source: FindByName("Page")));
				openPickerGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				screenReaderFrame.GestureRecognizers.Add(openPickerGesture);

				zonePickerGrid.Children.Add(screenReaderFrame);
				zonePanel.Children.Add(zonePickerGrid);
				zoneFrame.Content = zonePanel;
				zoneGrid.Children.Add(zoneFrame);
				contentGrid.Children.Add(zoneGrid);

				mainGrid.Children.Add(contentGrid);

				// The assembled grid becomes the view of the cell the template returns.
				ViewCell viewCell = new ViewCell { View = mainGrid };

				// A fresh name scope per cell registers the three named controls, so a name lookup
				// from within a cell resolves to that cell's own instances rather than another
				// row's.
				Xamarin.Forms.Internals.NameScope nameScope = new Xamarin.Forms.Internals.NameScope();
				Xamarin.Forms.Internals.NameScope.SetNameScope(viewCell, nameScope);
				((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("txtSiteName", siteNameInput);
				((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("nameYourZone", zoneNameLabel);
				((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("zoneName", zoneNameInput);

				return viewCell;
			});
		}

		/// <summary>
		/// Checks the page's own dictionary first, guarding against a null Resources; if the key is
		/// absent there, the application dictionary's indexer is used, which throws when the key is
		/// missing there too.
		/// </summary>
		private object GetResource(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out object value))
			{
				return value;
			}

			return Application.Current.Resources[key];
		}

		/// <summary>
		/// Direct cast, so a resource under this key that is not a value converter fails with an
		/// invalid cast.
		/// </summary>
		private IValueConverter GetConverter(string key)
		{
			return (IValueConverter)GetResource(key);
		}

		/// <summary>
		/// Calls the markup extension outside XAML with a null service provider and casts its
		/// result to string.
		/// </summary>
		private static string Translate(string key)
		{
			return (string)((Xamarin.Forms.Xaml.IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
		}

		/// <summary>
		/// Returns the extension's value uncast; the caller stores it directly as accessibility
		/// help text.
		/// </summary>
		private static object TranslateForScreenReader(string key)
		{
			return ((Xamarin.Forms.Xaml.IMarkupExtension)new TranslateScreenReaderExtension { Text = key }).ProvideValue(null);
		}
    }
}
