/*
 * Builds the site selection page in code. It has a header with a back button and a bound title, an
 * optional subtitle, a list bound to "Sites", and a panel that shows when "HasNoSites" is true.
 * The constructor creates and fills a name scope before InitializeComponent builds the view tree.
 * Styles and colors come from the application resources, and texts come from the translate
 * helpers.
 */
using System;
using TorreVia.Common.Converters;
using TorreVia.Common.Effects;
using TorreVia.Common.Utils;
using TorreVia.ViewModels;
using FFImageLoading.Forms;
using MobileControls.Common.Converters;
using MobileControls.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectSite : ContentPage
    {
        private SelectSite page;
        private ListView lstSites;
        private ContentView vwNoSites;

        public SelectSite()
        {
            // The site rows find the page by the name "page".
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, new Xamarin.Forms.Internals.NameScope());
            // The scope has to be set before a name can be registered, and both steps come before
            // the site rows are built.
            Xamarin.Forms.Internals.NameScope.GetNameScope(this).RegisterName("page", this);
            InitializeComponent();
            // The header grid built in InitializeComponent provides the back button, so the
            // platform bar is hidden.
            NavigationPage.SetHasNavigationBar(this, false);
        }

        void Dummy_Tapped(object sender, EventArgs e)
        { }

        /// <summary>The site row (SiteRow, in SelectSite.SiteRow).</summary>
        object LoadSiteTemplate() => new SiteRow { root = this }.LoadDataTemplate();

        private sealed partial class SiteRow
        {
            /// <summary>
            /// LoadSiteTemplate sets this field so that each row can reach its page.
            /// </summary>
            internal SelectSite root;
        }

        private static T FromResources<T>(string key)
        {
            // The cast throws if the key is missing or holds a different type.
            return (T)Application.Current.Resources[key];
        }

        private static string Translate(string key)
        {
            // A null service provider is passed. The cast throws if the result is not a string.
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        private static object TranslateForScreenReader(string key)
        {
            return new TranslateScreenReaderExtension { Text = key }.ProvideValue(null);
        }

        /// <summary>
        /// The IsTitleCenter binding is compared with the strings "true" and "false", and the two
        /// triggers are added as a pair.
        /// </summary>
        private static DataTrigger CreateTitleCenterTrigger(Type targetType, string value, BindableProperty property, object setterValue)
        {
            var trigger = new DataTrigger(targetType)
            {
                Binding = new Binding("IsTitleCenter"),
                Value = value
            };
            // Each trigger sets a single property when the binding equals the trigger's value.
            trigger.Setters.Add(new Setter { Property = property, Value = setterValue });
            return trigger;
        }

        /// <summary>
        /// Replaces Resources with the three converters before any view is created.
        /// </summary>
        private void InitializeComponent()
        {
            page = this;

            var zonesConverter = new NumberOfItemsToTextConverter
            {
                OneItemText = Translate("ZoneLowercase"),
                MultiItemText = Translate("ZonesLowercase")
            };

            Resources = new ResourceDictionary
            {
                { "NumberOfZonesToStringConverter", zonesConverter },
                { "SiteConnectionStateImageConverter", new SiteConnectionStateImageConverter() },
                { "NegateBooleanConverter", new NegateBooleanConverter() }
            };

            this.SetBinding(IsVisibleProperty, "PageIsActive");
            BackgroundColor = FromResources<Color>("backgroundColor");

            var rootLayout = new StackLayout
            {
                Style = FromResources<Style>("fullHeightNoSpacing")
            };
            rootLayout.Effects.Add(new SafeAreaPaddingBottomEffect());
            rootLayout.Effects.Add(new SafeAreaPaddingEffect());

            // Header with back button and title
            var headerGrid = new Grid
            {
                Padding = new Thickness(0),
                ColumnSpacing = 0
            };
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = 60 });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });

            var backFrame = new Frame
            {
                Padding = new Thickness(0),
                Style = FromResources<Style>("iconEffectsFrame")
            };
            AutomationProperties.SetIsInAccessibleTree(backFrame, true);
            backFrame.SetValue(AutomationProperties.NameProperty, TranslateForScreenReader("BackButton"));
            backFrame.SetValue(AutomationProperties.HelpTextProperty, TranslateForScreenReader("DoubleTapToActivate"));

            var backTap = new TapGestureRecognizer { CommandParameter = "Settings" };
            backTap.SetBinding(TapGestureRecognizer.CommandProperty, "BackCommand");
            backFrame.GestureRecognizers.Add(backTap);

            var backImage = new CachedImage
            {
                Source = "back_24px",
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            backImage.Triggers.Add(CreateTitleCenterTrigger(typeof(CachedImage), "true", CachedImage.SourceProperty, (ImageSource)"clear_24px"));
            backImage.Triggers.Add(CreateTitleCenterTrigger(typeof(CachedImage), "false", CachedImage.SourceProperty, (ImageSource)"back_24px"));
            backFrame.Content = backImage;
            headerGrid.Children.Add(backFrame);

            var titleLabel = new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Style = FromResources<Style>("darkColorPageTitle")
            };
            AutomationProperties.SetIsInAccessibleTree(titleLabel, true);
            titleLabel.SetBinding(Label.TextProperty, "Title");
            Grid.SetColumn(titleLabel, 1);
            titleLabel.Triggers.Add(CreateTitleCenterTrigger(typeof(Label), "true", View.HorizontalOptionsProperty, LayoutOptions.Center));
            titleLabel.Triggers.Add(CreateTitleCenterTrigger(typeof(Label), "false", View.HorizontalOptionsProperty, LayoutOptions.StartAndExpand));
            headerGrid.Children.Add(titleLabel);

            rootLayout.Children.Add(headerGrid);

            // Page content
            var contentLayout = new StackLayout
            {
                Spacing = 30,
                Padding = new Thickness(0, 20, 0, 0),
                BackgroundColor = FromResources<Color>("backgroundColor"),
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var subtitleLayout = new StackLayout
            {
                Padding = new Thickness(40, 0, 40, 0)
            };
            subtitleLayout.SetBinding(IsVisibleProperty, "ShowTitle");

            var subtitleLabel = new Label
            {
                Style = FromResources<Style>("genericBody"),
                TextColor = FromResources<Color>("textSecondary"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            AutomationProperties.SetIsInAccessibleTree(subtitleLabel, true);
            subtitleLabel.SetBinding(Label.TextProperty, "Subtitle");
            subtitleLayout.Children.Add(subtitleLabel);
            contentLayout.Children.Add(subtitleLayout);

            var outerGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var sitesGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                RowSpacing = 8
            };

            lstSites = new ListView
            {
                AutomationId = "lstSites",
                HasUnevenRows = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                SelectionMode = ListViewSelectionMode.None,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                SeparatorColor = Color.Transparent,
                BackgroundColor = Color.Transparent,
                Footer = new Label()
            };
            AutomationProperties.SetIsInAccessibleTree(lstSites, false);
            lstSites.SetBinding(ListView.ItemsSourceProperty, "Sites");
            lstSites.ItemTemplate = new DataTemplate(LoadSiteTemplate);
            sitesGrid.Children.Add(lstSites);

            // Shown when there are no sites
            vwNoSites = new ContentView
            {
                AutomationId = "contNoSites",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            AutomationProperties.SetIsInAccessibleTree(vwNoSites, false);
            vwNoSites.SetBinding(IsVisibleProperty, "HasNoSites");

            var noSitesGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            noSitesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            noSitesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var noSitesImage = new CachedImage
            {
                Source = "info_nohub",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.End,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(0, 0, 0, 40)
            };
            AutomationProperties.SetIsInAccessibleTree(noSitesImage, false);
            Grid.SetRow(noSitesImage, 0);
            noSitesGrid.Children.Add(noSitesImage);

            var noSitesLabel = new Label
            {
                Padding = new Thickness(50, 0, 50, 0),
                Text = Translate("NoOtherSitesYet"),
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = FromResources<Style>("genericBody")
            };
            AutomationProperties.SetIsInAccessibleTree(noSitesLabel, true);
            Grid.SetRow(noSitesLabel, 1);
            noSitesGrid.Children.Add(noSitesLabel);

            vwNoSites.Content = noSitesGrid;
            sitesGrid.Children.Add(vwNoSites);

            outerGrid.Children.Add(sitesGrid);
            contentLayout.Children.Add(outerGrid);
            rootLayout.Children.Add(contentLayout);

            Content = rootLayout;
        }
    }
}
