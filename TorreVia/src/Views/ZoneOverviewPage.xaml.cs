/*
 * Shows a zone's appliances as tappable cards whose template is built in code and attached to
 * lstAppliances after the XAML loads. Each card binds its labels, screen-reader name and warning
 * icon to its own appliance item. Its tap command and touch animation are bound through the page's
 * BindingContext, so the view model must expose OpenApplianceSettingsCommand and
 * ShowEffectsEnabled, and BackCommand for the hardware back button. Styles, colors and the
 * converter are looked up in page resources first, then in application resources.
 */
using TorreVia.Common.Utils;
using FFImageLoading.Forms;
using MobileControls.Controls;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ZoneOverviewPage : GradientContentPage
    {
        public ZoneOverviewPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // This must follow InitializeComponent, because lstAppliances only exists once the
            // XAML has loaded.
            BindableLayout.SetItemTemplate(lstAppliances, CreateApplianceItemTemplate());
        }

        protected override bool OnBackButtonPressed()
        {
            // If the BindingContext is some other type, back does nothing at all.
            if (BindingContext is ViewModels.ZoneOverviewPageViewModel vm)
            {
                vm.BackCommand.Execute(null);
            }
            // Returning true marks the back press as handled, so the platform never pops the page
            // on its own. Navigation happens only through BackCommand.
            return true;
        }

        private DataTemplate CreateApplianceItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var card = new Frame
                {
                    Padding = new Thickness(16, 10, 16, 10),
                    HasShadow = false,
                    BackgroundColor = Color.White,
                    CornerRadius = 9f,
                };
                // Inside the template the BindingContext is the appliance item, so page-level
                // values are reached by binding to the page itself with a BindingContext path.
                card.SetBinding(TouchEffect.NativeAnimationProperty, new Binding("BindingContext.ShowEffectsEnabled", source: this));
                card.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                card.SetValue(AutomationProperties.HelpTextProperty,
                    ((IMarkupExtension)new TranslateScreenReaderExtension { Text = "DoubleTapToOpenHeaterSettings" }).ProvideValue(null));

                var tapGesture = new TapGestureRecognizer();
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.OpenApplianceSettingsCommand", source: this));
                // The "." path passes the whole appliance item to the command as its parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                card.GestureRecognizers.Add(tapGesture);

                // Gives the card a single spoken name. For example, FriendlyName "Kitchen" and
                // ProductModelName "X2" are read as "Kitchen X2".
                var accessibleName = new MultiBinding
                {
                    StringFormat = "{0} {1}",
                    Bindings =
                    {
                        new Binding("FriendlyName"),
                        new Binding("ProductModelName"),
                    },
                };
                card.SetBinding(AutomationProperties.NameProperty, accessibleName);

                var row = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 12,
                };

                var productIcon = new CachedImage
                {
                    Source = ImageSource.FromFile("product_24px"),
                    HeightRequest = 24,
                    WidthRequest = 24,
                };
                row.Children.Add(productIcon);

                var texts = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Spacing = 4,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                };

                var nameLabel = new Label
                {
                    Style = (Style)FindResource("genericBodySmallBold"),
                    TextColor = (Color)FindResource("textMain"),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation,
                };
                // The labels are left out of the accessibility tree so the screen reader reads
                // only the card's combined name, not the same text twice.
                nameLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
                nameLabel.SetBinding(Label.TextProperty, new Binding("FriendlyName"));
                texts.Children.Add(nameLabel);

                var modelLabel = new Label
                {
                    Style = (Style)FindResource("genericBodySmall"),
                    TextColor = (Color)FindResource("textSecondary"),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation,
                };
                modelLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
                modelLabel.SetBinding(Label.TextProperty, new Binding("ProductModelName"));
                texts.Children.Add(modelLabel);

                row.Children.Add(texts);

                var disconnectedIcon = new CachedImage
                {
                    Source = ImageSource.FromFile("zone_critical_24px"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                };
                disconnectedIcon.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
                // IsConnected is passed through the NegateBooleanConverter resource, so the
                // warning icon's visibility is the opposite of the connection flag.
                disconnectedIcon.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("IsConnected", converter: (IValueConverter)FindResource("NegateBooleanConverter")));
                row.Children.Add(disconnectedIcon);

                card.Content = row;
                return card;
            });
        }

        private object FindResource(string key)
        {
            // The null check and TryGetValue let a key missing from the page fall through to the
            // application dictionary. That dictionary's indexer has no such guard.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            return Application.Current.Resources[key];
        }
    }
}
