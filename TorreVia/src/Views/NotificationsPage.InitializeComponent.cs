/*
 * Builds the notifications page in code: it registers converters in the page resources, then
 * stacks a header, a subtitle and sorting row, and a pull-to-refresh list overlaid by an
 * empty-state view, all bound to properties of the binding context.
 */
using FFImageLoading.Forms;
using Syncfusion.SfPullToRefresh.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    public partial class NotificationsPage : ContentPage
    {
        private void InitializeComponent()
        {
            var negateBooleanConverter = new MobileControls.Common.Converters.NegateBooleanConverter();
            var selectedToColorConverter = new MobileControls.Common.Converters.BooleanToColorConverter
            {
                TrueColor = Color.FromHex("#D8DBF3"),
                FalseColor = Color.FromHex("#FFFFFF")
            };
            var readDateColorConverter = new MobileControls.Common.Converters.BooleanToColorConverter
            {
                TrueColor = Color.FromHex("#4D4E4C"),
                FalseColor = Color.FromHex("#72246C")
            };

            Resources = new ResourceDictionary();
            Resources.Add("NegateBooleanConverter", negateBooleanConverter);
            Resources.Add("NotificationSelectedToColorConverter", selectedToColorConverter);
            Resources.Add("DateTimeToTimeAgoConverter", new TorreVia.Common.Converters.DateTimeToTimeAgoConverter());
            Resources.Add("NotificationReadDateColorConverter", readDateColorConverter);
            Resources.Add("DeleteModeTextConverter", new TorreVia.Common.Converters.DeleteModeTextConverter());
            Resources.Add("DeleteModeHelpTextConverter", new TorreVia.Common.Converters.DeleteModeHelpTextConverter());
            Resources.Add("DateTimeToTimeAgoReaderConverter", new TorreVia.Common.Converters.DateTimeToTimeAgoReaderConverter());
            Resources.Add("BoolToFontAttributeConverter", new MobileControls.Common.Converters.BoolToFontAttributeConverter());
            var readStyleConverter = new MobileControls.Common.Converters.BooleanToStyleConverter
            {
                TrueStyle = (Style)FindResource("settingsDarkColorLabel"),
                FalseStyle = (Style)FindResource("settingsDarkColorLabelBold")
            };
            Resources.Add("NotificationReadStyleConverter", readStyleConverter);

            page = this;
            this.SetBinding(IsVisibleProperty, "PageIsActive");
            BackgroundColor = (Color)FindResource("MainBackgroundColour");

            var rootLayout = new StackLayout { Style = (Style)FindResource("fullHeightNoSpacing") };
            rootLayout.Effects.Add(new TorreVia.Common.Effects.SafeAreaPaddingEffect());
            rootLayout.Effects.Add(new TorreVia.Common.Effects.SafeAreaPaddingBottomEffect());

            // Header: back, title, delete selected, options
            var headerGrid = new Grid
            {
                Padding = new Thickness(0),
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(60) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(60) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(60) },
                    new ColumnDefinition { Width = new GridLength(60) }
                }
            };

            var titleLabel = new Label
            {
                Style = (Style)FindResource("darkColorPageTitle"),
                HorizontalOptions = LayoutOptions.Start
            };
            AutomationProperties.SetIsInAccessibleTree(titleLabel, true);
            Grid.SetColumn(titleLabel, 1);
            titleLabel.SetBinding(Label.TextProperty, "Title");
            headerGrid.Children.Add(titleLabel);

            var backFrame = new Frame { Style = (Style)FindResource("iconEffectsFrame") };
            AutomationProperties.SetIsInAccessibleTree(backFrame, true);
            SetScreenReaderTexts(backFrame, "BackButton", "DoubleTapToActivate");
            var backTap = new TapGestureRecognizer { CommandParameter = "Notifications" };
            backTap.SetBinding(TapGestureRecognizer.CommandProperty, "BackCommand");
            backFrame.GestureRecognizers.Add(backTap);
            var backImage = new CachedImage
            {
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            backImage.Triggers.Add(new DataTrigger(typeof(CachedImage))
            {
                Binding = new Binding("InDeleteMode"),
                Value = "true",
                Setters =
                {
                    new Setter { Property = CachedImage.SourceProperty, Value = ImageFrom("clear_24px") },
                    new Setter { Property = AutomationProperties.NameProperty, Value = ScreenReaderText("CloseButton") }
                }
            });
            backImage.Triggers.Add(new DataTrigger(typeof(CachedImage))
            {
                Binding = new Binding("InDeleteMode"),
                Value = "false",
                Setters =
                {
                    new Setter { Property = CachedImage.SourceProperty, Value = ImageFrom("back_24px") },
                    new Setter { Property = AutomationProperties.NameProperty, Value = ScreenReaderText("BackButton") }
                }
            });
            backFrame.Content = backImage;
            headerGrid.Children.Add(backFrame);

            var deleteFrame = new Frame
            {
                Style = (Style)FindResource("iconEffectsFrame"),
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0)
            };
            deleteFrame.SetBinding(IsVisibleProperty, "InDeleteMode");
            Grid.SetColumn(deleteFrame, 2);
            AutomationProperties.SetIsInAccessibleTree(deleteFrame, true);
            SetScreenReaderTexts(deleteFrame, "DeleteAllSelectedButton", "DoubleTapToActivate");
            var deleteTap = new TapGestureRecognizer();
            deleteTap.SetBinding(TapGestureRecognizer.CommandProperty, "DeleteAllSelectedCommand");
            deleteFrame.GestureRecognizers.Add(deleteTap);
            var deleteImage = new CachedImage
            {
                Source = (ImageSource)ImageFrom("delete_24px"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            AutomationProperties.SetIsInAccessibleTree(deleteImage, false);
            deleteFrame.Content = deleteImage;
            headerGrid.Children.Add(deleteFrame);

            var optionsFrame = new Frame
            {
                Style = (Style)FindResource("iconEffectsFrame"),
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0)
            };
            Grid.SetColumn(optionsFrame, 3);
            AutomationProperties.SetIsInAccessibleTree(optionsFrame, true);
            SetScreenReaderTexts(optionsFrame, "NotificationOptionsButton", "DoubleTapToActivate");
            optionsFrame.SetBinding(IsVisibleProperty, new Binding("HasNoNotifications", converter: negateBooleanConverter));
            var optionsTap = new TapGestureRecognizer { CommandParameter = optionsFrame };
            optionsTap.SetBinding(TapGestureRecognizer.CommandProperty, "NotificationOptionsCommand");
            optionsFrame.GestureRecognizers.Add(optionsTap);
            var optionsImage = new CachedImage
            {
                Source = (ImageSource)ImageFrom("more_vert_24px"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            AutomationProperties.SetIsInAccessibleTree(optionsImage, false);
            optionsFrame.Content = optionsImage;
            headerGrid.Children.Add(optionsFrame);
            optionsButton = optionsFrame;

            rootLayout.Children.Add(headerGrid);

            // Subtitle and sorting
            var subtitleBar = new StackLayout
            {
                Padding = new Thickness(14, 0, 14, 10),
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 40
            };
            var subtitleRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            subtitleRow.SetBinding(IsVisibleProperty, "ShowTitles");

            var subtitleLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Style = (Style)FindResource("mediumDarkLabel"),
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.NoWrap
            };
            AutomationProperties.SetIsInAccessibleTree(subtitleLabel, true);
            subtitleLabel.SetBinding(Label.TextProperty, "Subtitle");
            subtitleLabel.SetBinding(IsVisibleProperty, new Binding("InSelectMode", converter: negateBooleanConverter));
            subtitleRow.Children.Add(subtitleLabel);

            var sortingFrame = new Frame
            {
                Padding = new Thickness(0),
                HasShadow = false,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            AutomationProperties.SetIsInAccessibleTree(sortingFrame, true);
            SetScreenReaderTexts(sortingFrame, "SortingOptionsButton", "DoubleTapToEdit");
            var sortingTap = new TapGestureRecognizer { CommandParameter = sortingFrame };
            sortingTap.SetBinding(TapGestureRecognizer.CommandProperty, "SelectSortingCommand");
            sortingFrame.GestureRecognizers.Add(sortingTap);

            var sortingContent = new StackLayout { Orientation = StackOrientation.Horizontal };
            var sortingLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Style = (Style)FindResource("colouredHyperlink"),
                LineBreakMode = LineBreakMode.NoWrap
            };
            AutomationProperties.SetIsInAccessibleTree(sortingLabel, false);
            sortingLabel.SetBinding(Label.TextProperty, "SortingText");
            sortingContent.Children.Add(sortingLabel);
            var sortingImage = new CachedImage
            {
                Source = (ImageSource)ImageFrom("arrow_down_24px"),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit
            };
            AutomationProperties.SetIsInAccessibleTree(sortingImage, false);
            sortingContent.Children.Add(sortingImage);
            sortingFrame.Content = sortingContent;
            subtitleRow.Children.Add(sortingFrame);
            sortingButton = sortingFrame;

            subtitleBar.Children.Add(subtitleRow);
            rootLayout.Children.Add(subtitleBar);

            // Notification list with pull to refresh
            var listArea = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#F2F2F6"),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var refresh = new SfPullToRefresh { VerticalOptions = LayoutOptions.FillAndExpand };
            refresh.SetValue(SfPullToRefresh.ProgressBackgroundColorProperty, Color.FromHex("#F0F0F5"));
            refresh.SetValue(SfPullToRefresh.ProgressStrokeColorProperty, Color.FromHex("#D7324F"));
            refresh.SetBinding(SfPullToRefresh.RefreshCommandProperty, "RefreshNotificationsCommand");
            refresh.SetBinding(SfPullToRefresh.IsRefreshingProperty, "IsRefreshing");
            refresh.SetValue(SfPullToRefresh.RefreshContentHeightProperty, 50d);
            refresh.SetValue(SfPullToRefresh.RefreshContentWidthProperty, 50d);
            refresh.SetValue(SfPullToRefresh.TransitionModeProperty, TransitionType.Push);
            refresh.SetValue(SfPullToRefresh.PullingThresholdProperty, 100d);
            refresh.SetValue(SfPullToRefresh.RefreshContentThresholdProperty, 40d);
            refresh.Pulling += PullToRefresh_Pulling;
            refresh.SetValue(SfPullToRefresh.ProgressStrokeWidthProperty, (double)new OnPlatform<double> { iOS = 4d, Android = 8d });
            pullToRefresh = refresh;

            var pullableGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                RowSpacing = 0
            };

            var scrollView = new MobileControls.Controls.ScrollViewNoBounce();
            var notificationList = new StackLayout
            {
                Padding = new Thickness(0),
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };
            notificationList.SetBinding(BindableLayout.ItemsSourceProperty, "Notifications");
            var notificationTemplate = new DataTemplate();
            var templateLoader = new aw
            {
                parentValues = new object[]
                {
                    notificationTemplate, notificationList, scrollView, pullableGrid,
                    refresh, listArea, rootLayout, this
                },
                root = this
            };
            ((Xamarin.Forms.Internals.IDataTemplate)notificationTemplate).LoadTemplate = templateLoader.LoadDataTemplate;
            BindableLayout.SetItemTemplate(notificationList, notificationTemplate);
            scrollView.Content = notificationList;
            pullableGrid.Children.Add(scrollView);
            lstNotifications = notificationList;

            // Empty state
            var noNotificationsView = new ContentView
            {
                AutomationId = "contNoNotifications",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            noNotificationsView.SetBinding(IsVisibleProperty, "HasNoNotifications");
            var noNotificationsGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            var infoImage = new CachedImage
            {
                Source = (ImageSource)ImageFrom("info_notification"),
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 0, 40)
            };
            AutomationProperties.SetIsInAccessibleTree(infoImage, false);
            noNotificationsGrid.Children.Add(infoImage);

            var noNotificationsText = new StackLayout
            {
                Padding = new Thickness(50, 0, 50, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(noNotificationsText, 1);
            var noNotificationsLabel = new Label
            {
                Text = (string)((IMarkupExtension)new TorreVia.Common.Utils.TranslateExtension { Text = "NoNotificationsDetail" }).ProvideValue(null),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = (Style)FindResource("lightColorLabel")
            };
            AutomationProperties.SetIsInAccessibleTree(noNotificationsLabel, true);
            noNotificationsText.Children.Add(noNotificationsLabel);
            noNotificationsGrid.Children.Add(noNotificationsText);
            noNotificationsView.Content = noNotificationsGrid;
            pullableGrid.Children.Add(noNotificationsView);
            vwNoNotifications = noNotificationsView;

            refresh.SetValue(SfPullToRefresh.PullableContentProperty, pullableGrid);
            listArea.Children.Add(refresh);
            rootLayout.Children.Add(listArea);

            Content = rootLayout;
        }

        private object FindResource(string key)
        {
            // Page resources take precedence over application resources with the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        private static object ScreenReaderText(string key)
        {
            return ((IMarkupExtension)new TorreVia.Common.Utils.TranslateScreenReaderExtension { Text = key }).ProvideValue(null);
        }

        private static void SetScreenReaderTexts(BindableObject element, string nameKey, string helpTextKey)
        {
            element.SetValue(AutomationProperties.NameProperty, ScreenReaderText(nameKey));
            element.SetValue(AutomationProperties.HelpTextProperty, ScreenReaderText(helpTextKey));
        }

        private static object ImageFrom(string name)
        {
            // Turns an image name into an image source, the same way a XAML attribute string
            // would.
            return new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(name);
        }
    }
}
