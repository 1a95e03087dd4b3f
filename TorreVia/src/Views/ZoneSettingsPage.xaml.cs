/*
 * Builds a full-screen page whose appliance list rows are made in code rather than XAML, and sends
 * the hardware back button through the view model's navigate-back command. Each row is a frame
 * whose accessible name joins the friendly name and model name. The row also holds a product icon,
 * two truncated labels, and a warning icon bound to the connection state. Styles, colours and the
 * converter are looked up first in the page passed to the template, then in the application, and a
 * missing key throws.
 */
using System.Collections.Generic;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace TorreVia.Views
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ZoneSettingsPage : ContentPage
    {
        public ZoneSettingsPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // The page itself goes into parentValues so GetResource can reach page-level
            // resources. The delegate runs once per bound item, and each call builds a fresh view
            // tree.
            BindableLayout.SetItemTemplate(lstAppliances, new DataTemplate(new ProductDataTemplate { parentValues = new object[] { this } }.LoadDataTemplate));
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is ViewModels.ZoneSettingsPageViewModel vm)
            {
                vm.NavigateBackToZoneCommand.Execute(null);
            }
            // Returning true marks the press as handled, so the default pop never runs. This holds
            // even when BindingContext is not a ZoneSettingsPageViewModel, in which case the press
            // does nothing.
            return true;
        }

        private sealed partial class ProductDataTemplate
        {
            /// <summary>
            /// Searched in array order by GetResource; when null, only application resources are
            /// tried.
            /// </summary>
            internal object[] parentValues;

            internal object LoadDataTemplate()
            {
                Frame frame = new Frame();
                frame.Padding = new Thickness(0);
                frame.HasShadow = false;
                frame.Style = (Style)GetResource("transparentFrame");
                AutomationProperties.SetIsInAccessibleTree(frame, true);

                // For example, FriendlyName "Kitchen" and ProductModelName "X2" give the frame the
                // accessible name "Kitchen X2".
                MultiBinding nameBinding = new MultiBinding { StringFormat = "{0} {1}" };
                nameBinding.Bindings.Add(new Binding("FriendlyName"));
                nameBinding.Bindings.Add(new Binding("ProductModelName"));
                frame.SetBinding(AutomationProperties.NameProperty, nameBinding);

                StackLayout contentStackLayout = new StackLayout();
                contentStackLayout.Orientation = StackOrientation.Horizontal;
                contentStackLayout.Padding = new Thickness(0, 9, 0, 9);
                contentStackLayout.Spacing = 15;

                CachedImage productImage = new CachedImage();
                productImage.SetValue(CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("product_24px"));
                productImage.HeightRequest = 24;
                productImage.WidthRequest = 24;
                contentStackLayout.Children.Add(productImage);

                StackLayout textStackLayout = new StackLayout();
                textStackLayout.VerticalOptions = LayoutOptions.Center;
                textStackLayout.HorizontalOptions = LayoutOptions.StartAndExpand;
                textStackLayout.Spacing = 4;
                textStackLayout.Padding = new Thickness(0);
                textStackLayout.Margin = new Thickness(0);

                Label nameLabel = new Label();
                // The labels are kept out of the accessibility tree so a screen reader announces
                // the frame's combined name once instead of each label separately.
                AutomationProperties.SetIsInAccessibleTree(nameLabel, false);
                nameLabel.SetBinding(Label.TextProperty, new Binding("FriendlyName"));
                nameLabel.Style = (Style)GetResource("genericBodySmallBold");
                nameLabel.TextColor = (Color)GetResource("textMain");
                nameLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
                nameLabel.LineBreakMode = LineBreakMode.TailTruncation;
                textStackLayout.Children.Add(nameLabel);

                Label modelLabel = new Label();
                AutomationProperties.SetIsInAccessibleTree(modelLabel, false);
                modelLabel.SetBinding(Label.TextProperty, new Binding("ProductModelName"));
                modelLabel.Style = (Style)GetResource("genericBodySmall");
                modelLabel.TextColor = (Color)GetResource("textSecondary");
                modelLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
                modelLabel.LineBreakMode = LineBreakMode.TailTruncation;
                textStackLayout.Children.Add(modelLabel);

                contentStackLayout.Children.Add(textStackLayout);

                CachedImage cachedImage = new CachedImage();
                cachedImage.Margin = new Thickness(0, 0, 14, 0);
                AutomationProperties.SetIsInAccessibleTree(cachedImage, false);
                cachedImage.SetValue(CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("zone_critical_24px"));
                cachedImage.Aspect = Aspect.AspectFit;
                cachedImage.VerticalOptions = LayoutOptions.Center;
                cachedImage.HorizontalOptions = LayoutOptions.EndAndExpand;
                // Through the negating converter, the warning icon shows only while IsConnected is
                // false and is hidden once it becomes true.
                cachedImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsConnected", converter: (IValueConverter)GetResource("NegateBooleanConverter")));
                contentStackLayout.Children.Add(cachedImage);

                frame.Content = contentStackLayout;
                return frame;
            }

            private object GetResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (object parent in parentValues)
                    {
                        // Only VisualElement parents are checked, and the first one holding the
                        // key wins, so a page resource shadows an application resource with the
                        // same key.
                        if (parent is VisualElement element && element.Resources.TryGetValue(key, out object value))
                            return value;
                    }
                }

                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out object applicationValue))
                    return applicationValue;

                // The exception is raised while a row is being built, so a misspelled key fails
                // when the list renders rather than when the page is constructed.
                throw new KeyNotFoundException("StaticResource not found for key " + key);
            }
        }
    }
}
