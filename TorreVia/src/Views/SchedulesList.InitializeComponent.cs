/*
 * Builds the schedules page in code rather than XAML: a header with logo, title, help and add
 * buttons, then a grouped schedule list and an empty-state card inside a pull-to-refresh host,
 * with a faint rotated environment label laid over everything. The list and the add button show
 * when HasNoSchedules is false and the empty state when it is true. Nearly every text, command and
 * visibility is a binding, so it resolves against whatever binding context the page later
 * receives. Resources resolve page-first through FindResource, and the named fields are registered
 * once the tree is complete.
 */
using TorreVia.Common.Behaviors;
using TorreVia.Common.Converters;
using TorreVia.Common.Effects;
using TorreVia.Common.Utils;
using FFImageLoading.Forms;
using MobileControls.Common.Converters;
using Prism.Navigation;
using System;
using Syncfusion.SfPullToRefresh.XForms;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    public partial class SchedulesList : ContentPage, IInitialize
    {
        /// <summary>
        /// Builds the page in code. Names are registered only at the end, once every named element
        /// exists.
        /// </summary>
        private void InitializeComponent()
        {
            var negateBooleanConverter = new NegateBooleanConverter();
            Resources = new ResourceDictionary
            {
                { "NegateBooleanConverter", negateBooleanConverter },
                { "SiteAccessibilityConverter", new SiteAccessibilityConverter() },
                { "BoolToImageConverter", new BooleanToImageConverter { TrueImage = "lock_24px", FalseImage = "schedule_24px" } }
            };

            this.SetBinding(IsVisibleProperty, "PageIsActive");
            BackgroundColor = (Color)FindResource("backgroundColor");

            var header = new Grid { Padding = new Thickness(14, 0, 5, 0) };
            header.RowDefinitions.Add(new RowDefinition { Height = 60 });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = 30 });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = 30 });

            header.Children.Add(new CachedImage
            {
                Source = "logo_40px",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.FillAndExpand
            });

            var titleLabel = new Label
            {
                Text = (string)Translate("Schedules"),
                Style = (Style)FindResource("darkColorPageTitle"),
                FontAttributes = FontAttributes.Bold
            };
            AutomationProperties.SetIsInAccessibleTree(titleLabel, true);
            Grid.SetColumn(titleLabel, 1);
            header.Children.Add(titleLabel);

            var helpFrame = new Frame
            {
                Style = (Style)FindResource("iconEffectsFrame"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = CreateIcon("contact_support_24px")
            };
            SetScreenReaderText(helpFrame, "HelpButton");
            Grid.SetColumn(helpFrame, 2);
            helpFrame.GestureRecognizers.Add(CreateTap("HelpCommand"));
            header.Children.Add(helpFrame);

            var addFrame = new Frame
            {
                Style = (Style)FindResource("iconEffectsFrame"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = CreateIcon("add_24px")
            };
            addFrame.SetBinding(IsVisibleProperty, new Binding("HasNoSchedules", converter: negateBooleanConverter));
            SetScreenReaderText(addFrame, "AddScheduleButton");
            Grid.SetColumn(addFrame, 3);
            addFrame.GestureRecognizers.Add(CreateTap("AddScheduleCommand"));
            header.Children.Add(addFrame);

            var topStack = new StackLayout { Spacing = 0, BackgroundColor = Color.Transparent };
            topStack.Effects.Add(new SafeAreaPaddingEffect());
            topStack.Children.Add(header);

            lstSchedules = new ListView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                SeparatorColor = Color.FromHex("#ECECEC"),
                BackgroundColor = Color.FromHex("#F2F2F6"),
                IsGroupingEnabled = true,
                Footer = new Label(),
                GroupHeaderTemplate = new DataTemplate(CreateGroupHeader),
                ItemTemplate = new DataTemplate(CreateScheduleCell)
            };
            AutomationProperties.SetIsInAccessibleTree(lstSchedules, false);
            lstSchedules.SetBinding(ListView.ItemsSourceProperty, "SiteSchedules");
            lstSchedules.SetBinding(IsVisibleProperty, new Binding("HasNoSchedules", converter: negateBooleanConverter));
            lstSchedules.SetBinding(ItemTappedAttached.CommandProperty, "ScheduleSelectedCommand");

            var siteDetailLabel = new Label
            {
                Text = (string)Translate("CreateScheduleSiteDetail"),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.None,
                Style = (Style)FindResource("mediumBoldTitleLabel")
            };
            AutomationProperties.SetIsInAccessibleTree(siteDetailLabel, true);

            var createSiteLabel = new Label
            {
                Text = (string)Translate("CreateNewSite"),
                HorizontalOptions = LayoutOptions.Start,
                Style = (Style)FindResource("roundedSolidPinkButtonLabel")
            };
            AutomationProperties.SetIsInAccessibleTree(createSiteLabel, false);

            var createSiteContent = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Children = { createSiteLabel }
            };

            var createSiteButton = new SfButton
            {
                WidthRequest = 238,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Style = (Style)FindResource("roundedSolidPinkButton")
            };
            SetScreenReaderText(createSiteButton, "CreateNewSite");
            createSiteButton.SetBinding(SfButton.CommandProperty, "AddSiteCommand");
            createSiteButton.SetValue(SfButton.ContentProperty, createSiteContent);

            var emptyStateStack = new StackLayout
            {
                Spacing = 20,
                Padding = new Thickness(20, 20, 20, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Children = { siteDetailLabel, createSiteButton }
            };

            var emptyStateFrame = new Frame
            {
                VerticalOptions = LayoutOptions.Start,
                CornerRadius = 20,
                BackgroundColor = Color.White,
                Padding = new Thickness(10),
                HasShadow = false,
                Content = emptyStateStack
            };

            var emptyStateCard = new Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(14, 0, 14, 0),
                WidthRequest = 320,
                Children = { emptyStateFrame }
            };
            Grid.SetRow(emptyStateCard, 1);

            var infoImage = new CachedImage
            {
                Source = "info_schedule",
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.End
            };
            AutomationProperties.SetIsInAccessibleTree(infoImage, false);

            var emptyStateGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star }
                },
                Children = { infoImage, emptyStateCard }
            };

            vwNoSchedules = new ContentView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = emptyStateGrid
            };
            vwNoSchedules.SetBinding(IsVisibleProperty, "HasNoSchedules");

            var pullableContent = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                RowSpacing = 0,
                Children = { lstSchedules, vwNoSchedules }
            };

            pullToRefresh = new SfPullToRefresh { VerticalOptions = LayoutOptions.FillAndExpand };
            AutomationProperties.SetIsInAccessibleTree(pullToRefresh, false);
            pullToRefresh.SetValue(SfPullToRefresh.ProgressBackgroundColorProperty, Color.FromHex("#F0F0F5"));
            pullToRefresh.SetValue(SfPullToRefresh.ProgressStrokeColorProperty, Color.FromHex("#D7324F"));
            pullToRefresh.SetBinding(SfPullToRefresh.RefreshCommandProperty, "RefreshSchedulesCommand");
            pullToRefresh.SetBinding(SfPullToRefresh.IsRefreshingProperty, "IsRefreshing");
            pullToRefresh.SetValue(SfPullToRefresh.RefreshContentHeightProperty, 50d);
            pullToRefresh.SetValue(SfPullToRefresh.RefreshContentWidthProperty, 50d);
            pullToRefresh.SetValue(SfPullToRefresh.TransitionModeProperty, TransitionType.Push);
            pullToRefresh.SetValue(SfPullToRefresh.PullingThresholdProperty, 100d);
            pullToRefresh.SetValue(SfPullToRefresh.RefreshContentThresholdProperty, 40d);
            pullToRefresh.SetValue(SfPullToRefresh.ProgressStrokeWidthProperty,
                Device.RuntimePlatform == Device.iOS ? 4d : Device.RuntimePlatform == Device.Android ? 8d : 0d);
            pullToRefresh.SetValue(SfPullToRefresh.PullableContentProperty, pullableContent);

            var refreshHost = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { pullToRefresh }
            };

            var listStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 32, 0, 0),
                Spacing = 0,
                BackgroundColor = Color.Transparent,
                Children = { refreshHost }
            };
            topStack.Children.Add(listStack);

            var environmentLabel = new Label
            {
                LineBreakMode = LineBreakMode.NoWrap,
                InputTransparent = true,
                FontSize = 100,
                Rotation = 315,
                TextColor = Color.Black,
                Opacity = 0.05,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            AutomationProperties.SetIsInAccessibleTree(environmentLabel, false);
            environmentLabel.SetBinding(Label.TextProperty, "Environment");
            environmentLabel.SetBinding(IsVisibleProperty, "EnvironmentVisible");

            Content = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                Padding = new Thickness(0),
                Children = { topStack, environmentLabel }
            };

            Page = this;
            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            RegisterName(nameScope, "Page", this);
            RegisterName(nameScope, "pullToRefresh", pullToRefresh);
            RegisterName(nameScope, "lstSchedules", lstSchedules);
            RegisterName(nameScope, "vwNoSchedules", vwNoSchedules);
        }

        private static void RegisterName(INameScope nameScope, string name, Element element)
        {
            nameScope.RegisterName(name, element);
            // An existing StyleId is kept, so only unnamed elements take the registered name.
            if (element.StyleId == null)
                element.StyleId = name;
        }

        /// <summary>
        /// Page resources win over app-wide ones. A key found in neither makes the application
        /// indexer throw KeyNotFoundException.
        /// </summary>
        private object FindResource(string key) =>
            Resources.TryGetValue(key, out var value) ? value : Application.Current.Resources[key];

        /// <summary>
        /// The markup extension is called with no service provider, so only its Text key drives the
        /// result.
        /// </summary>
        private static object Translate(string key) =>
            ((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);

        private static object TranslateScreenReader(string key) =>
            ((IMarkupExtension)new TranslateScreenReaderExtension { Text = key }).ProvideValue(null);

        private static void SetScreenReaderText(BindableObject element, string nameKey)
        {
            // The frame or button becomes the single announced element; its inner icon or label is
            // hidden separately.
            AutomationProperties.SetIsInAccessibleTree(element, true);
            element.SetValue(AutomationProperties.NameProperty, TranslateScreenReader(nameKey));
            // Every control set up here gets the same generic activation hint; only the name
            // differs.
            element.SetValue(AutomationProperties.HelpTextProperty, TranslateScreenReader("DoubleTapToActivate"));
        }

        private static CachedImage CreateIcon(string source)
        {
            var icon = new CachedImage
            {
                Source = source,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            // Hidden from the screen reader so only the enclosing frame's translated name is
            // announced.
            AutomationProperties.SetIsInAccessibleTree(icon, false);
            return icon;
        }

        private static TapGestureRecognizer CreateTap(string commandPath)
        {
            // The recognizer is created without a command parameter.
            var tap = new TapGestureRecognizer();
            // The path is relative, so it resolves against the binding context the recognizer
            // inherits from its frame.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            return tap;
        }
    }
}
