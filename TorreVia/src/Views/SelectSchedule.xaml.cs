/*
 * Builds the schedule picker page in code. It has a header with a tappable icon bound to
 * CloseCommand and a title, then a subtitle, then a grouped schedule list with two buttons that
 * send "0" or "1" to AddScheduleCommand, and then an empty-state view that shares the list's grid
 * cell. Every binding resolves against the page's BindingContext. Group header and row cells are
 * built on demand by small loader classes that reach the page through root.
 */
using TorreVia.Common.Behaviors;
using TorreVia.Common.Effects;
using TorreVia.Common.Utils;
using FFImageLoading.Forms;
using MobileControls.Common.Converters;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectSchedule : ContentPage
    {
        /// <summary>
        /// Assigned to this page during InitializeComponent and registered in the name scope as
        /// "page".
        /// </summary>
        SelectSchedule page;
        ListView lstSchedules;
        ContentView vwNoSchedules;

        public SelectSchedule()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Resources must be assigned before any FindResource call that reads the page converters.
        /// </summary>
        private void InitializeComponent()
        {
            lstSchedules = new ListView();
            vwNoSchedules = new ContentView();

            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("page", this);
            if (StyleId == null) StyleId = "page";
            nameScope.RegisterName("lstSchedules", lstSchedules);
            if (lstSchedules.StyleId == null) lstSchedules.StyleId = "lstSchedules";
            nameScope.RegisterName("vwNoSchedules", vwNoSchedules);
            if (vwNoSchedules.StyleId == null) vwNoSchedules.StyleId = "vwNoSchedules";
            page = this;

            // Page resources
            var numberOfZonesToStringConverter = new NumberOfItemsToTextConverter
            {
                OneItemText = Translate("ZoneLowercase"),
                MultiItemText = Translate("ZonesLowercase")
            };
            Resources = new ResourceDictionary
            {
                { "NumberOfZonesToStringConverter", numberOfZonesToStringConverter },
                { "NegateBooleanConverter", new NegateBooleanConverter() },
                { "BoolToImageConverter", new BooleanToImageConverter { TrueImage = "lock_24px", FalseImage = "schedule_24px" } }
            };

            this.SetBinding(VisualElement.IsVisibleProperty, "PageIsActive");
            BackgroundColor = FindResource<Color>("backgroundColor");

            var rootLayout = new StackLayout { Style = FindResource<Style>("fullHeightNoSpacing") };
            rootLayout.Effects.Add(new SafeAreaPaddingEffect());
            rootLayout.Effects.Add(new SafeAreaPaddingBottomEffect());

            // Header
            var headerGrid = new Grid
            {
                Padding = new Thickness(0),
                ColumnSpacing = 0,
                RowDefinitions = { new RowDefinition { Height = 60 } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 60 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 60 }
                }
            };

            var backImage = new CachedImage
            {
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            backImage.Triggers.Add(new DataTrigger(typeof(CachedImage))
            {
                Binding = new Binding("IsBackButtonClose"),
                Value = "True",
                Setters = { new Setter { Property = CachedImage.SourceProperty, Value = ImageSource.FromFile("clear_24px") } }
            });
            backImage.Triggers.Add(new DataTrigger(typeof(CachedImage))
            {
                Binding = new Binding("IsBackButtonClose"),
                Value = "False",
                Setters = { new Setter { Property = CachedImage.SourceProperty, Value = ImageSource.FromFile("back_24px") } }
            });

            var closeFrame = new Frame
            {
                Style = FindResource<Style>("iconEffectsFrame"),
                Padding = new Thickness(0)
            };
            Grid.SetColumn(closeFrame, 0);
            AutomationProperties.SetIsInAccessibleTree(closeFrame, true);
            AutomationProperties.SetName(closeFrame, TranslateScreenReader("CloseButton"));
            AutomationProperties.SetHelpText(closeFrame, TranslateScreenReader("DoubleTapToActivate"));
            var closeTap = new TapGestureRecognizer();
            closeTap.SetBinding(TapGestureRecognizer.CommandProperty, "CloseCommand");
            closeFrame.GestureRecognizers.Add(closeTap);
            closeFrame.Content = backImage;
            headerGrid.Children.Add(closeFrame);

            var titleLabel = new Label();
            Grid.SetColumn(titleLabel, 1);
            AutomationProperties.SetIsInAccessibleTree(titleLabel, true);
            titleLabel.SetBinding(Label.TextProperty, "Title");
            titleLabel.Style = FindResource<Style>("darkColorPageTitle");
            titleLabel.Triggers.Add(new DataTrigger(typeof(Label))
            {
                Binding = new Binding("ShowTitleStart"),
                Value = "True",
                Setters = { new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Start } }
            });
            titleLabel.Triggers.Add(new DataTrigger(typeof(Label))
            {
                Binding = new Binding("ShowTitleStart"),
                Value = "False",
                Setters = { new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center } }
            });
            headerGrid.Children.Add(titleLabel);
            rootLayout.Children.Add(headerGrid);

            // Content
            var contentLayout = new StackLayout
            {
                Spacing = 30,
                Padding = new Thickness(0, 30, 0, 0),
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var subtitleLayout = new StackLayout { Padding = new Thickness(45, 0, 45, 0) };
            subtitleLayout.SetBinding(VisualElement.IsVisibleProperty, "ShowTitle");
            var subtitleLabel = new Label { FontSize = 16 };
            AutomationProperties.SetIsInAccessibleTree(subtitleLabel, true);
            subtitleLabel.SetBinding(Label.TextProperty, "Subtitle");
            subtitleLabel.Style = FindResource<Style>("lightColorLabel");
            subtitleLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
            subtitleLabel.VerticalOptions = LayoutOptions.FillAndExpand;
            subtitleLabel.VerticalTextAlignment = TextAlignment.Center;
            subtitleLabel.HorizontalTextAlignment = TextAlignment.Center;
            subtitleLayout.Children.Add(subtitleLabel);
            contentLayout.Children.Add(subtitleLayout);

            var contentGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                RowSpacing = 0
            };

            var listLayout = new StackLayout
            {
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            AutomationProperties.SetIsInAccessibleTree(lstSchedules, false);
            lstSchedules.SetBinding(ListView.SelectedItemProperty, new Binding("SelectedSchedule", BindingMode.TwoWay));
            lstSchedules.HasUnevenRows = true;
            lstSchedules.SetBinding(ListView.ItemsSourceProperty, "GroupedSchedules");
            lstSchedules.VerticalOptions = LayoutOptions.FillAndExpand;
            lstSchedules.HorizontalOptions = LayoutOptions.FillAndExpand;
            lstSchedules.SetBinding(ItemTappedAttached.CommandProperty, "ScheduleSelectedCommand");
            lstSchedules.SeparatorColor = Color.Transparent;
            lstSchedules.BackgroundColor = Color.Transparent;
            lstSchedules.IsGroupingEnabled = true;
            lstSchedules.Footer = new Label();

            var groupHeaderTemplate = new DataTemplate();
            var groupHeaderLoader = new GroupHeaderTemplateLoader
            {
                parentValues = new object[] { groupHeaderTemplate, lstSchedules, listLayout, contentGrid, contentLayout, rootLayout, this },
                root = this
            };
            ((IDataTemplate)groupHeaderTemplate).LoadTemplate = groupHeaderLoader.LoadDataTemplate;
            lstSchedules.GroupHeaderTemplate = groupHeaderTemplate;

            var scheduleTemplate = new DataTemplate();
            var scheduleLoader = new ScheduleTemplateLoader
            {
                parentValues = new object[] { scheduleTemplate, lstSchedules, listLayout, contentGrid, contentLayout, rootLayout, this },
                root = this
            };
            ((IDataTemplate)scheduleTemplate).LoadTemplate = scheduleLoader.LoadDataTemplate;
            lstSchedules.ItemTemplate = scheduleTemplate;
            listLayout.Children.Add(lstSchedules);

            // Buttons
            var buttonsLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(14, 0, 14, 0)
            };
            buttonsLayout.SetBinding(VisualElement.IsVisibleProperty, "ShowButtons");

            var buttonsGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            var skipButton = new SfButton { WidthRequest = 164, CornerRadius = new Thickness(9) };
            AutomationProperties.SetIsInAccessibleTree(skipButton, true);
            AutomationProperties.SetName(skipButton, Translate("Skip"));
            AutomationProperties.SetHelpText(skipButton, TranslateScreenReader("DoubleTapToActivate"));
            skipButton.Style = FindResource<Style>("roundedSolidPinkButton");
            skipButton.BackgroundColor = Color.Transparent;
            skipButton.SetBinding(SfButton.CommandProperty, "AddScheduleCommand");
            skipButton.CommandParameter = "0";
            skipButton.SetBinding(VisualElement.InputTransparentProperty, new Binding("CanNavigate", converter: FindResource<IValueConverter>("NegateBooleanConverter")));
            var skipLabel = new Label();
            AutomationProperties.SetIsInAccessibleTree(skipLabel, false);
            skipLabel.Text = Translate("Skip");
            skipLabel.Style = FindResource<Style>("roundedSolidPinkButtonLabel");
            skipLabel.TextColor = Color.FromRgb(37, 50, 65);
            skipButton.Content = skipLabel;
            buttonsGrid.Children.Add(skipButton);

            var copyPlanButton = new SfButton { WidthRequest = 164, CornerRadius = new Thickness(9) };
            Grid.SetColumn(copyPlanButton, 1);
            AutomationProperties.SetIsInAccessibleTree(copyPlanButton, true);
            AutomationProperties.SetName(copyPlanButton, Translate("CopyPlan"));
            AutomationProperties.SetHelpText(copyPlanButton, TranslateScreenReader("DoubleTapToActivate"));
            copyPlanButton.Style = FindResource<Style>("roundedSolidPinkButton");
            copyPlanButton.SetBinding(SfButton.CommandProperty, "AddScheduleCommand");
            copyPlanButton.CommandParameter = "1";
            copyPlanButton.SetBinding(VisualElement.InputTransparentProperty, new Binding("CanNavigate", converter: FindResource<IValueConverter>("NegateBooleanConverter")));
            var copyPlanLabel = new Label();
            AutomationProperties.SetIsInAccessibleTree(copyPlanLabel, false);
            copyPlanLabel.Text = Translate("CopyPlan");
            copyPlanLabel.Style = FindResource<Style>("roundedSolidPinkButtonLabel");
            copyPlanButton.Content = copyPlanLabel;
            buttonsGrid.Children.Add(copyPlanButton);

            buttonsLayout.Children.Add(buttonsGrid);
            listLayout.Children.Add(buttonsLayout);
            contentGrid.Children.Add(listLayout);

            // Empty state
            AutomationProperties.SetIsInAccessibleTree(vwNoSchedules, false);
            vwNoSchedules.AutomationId = "contNoSchedules";
            vwNoSchedules.HorizontalOptions = LayoutOptions.FillAndExpand;
            vwNoSchedules.VerticalOptions = LayoutOptions.FillAndExpand;
            vwNoSchedules.SetBinding(VisualElement.IsVisibleProperty, "HasNoOtherSchedules");

            var noSchedulesGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            var noSchedulesImage = new CachedImage();
            AutomationProperties.SetIsInAccessibleTree(noSchedulesImage, false);
            noSchedulesImage.Source = ImageSource.FromFile("gr_no_preset");
            noSchedulesImage.HorizontalOptions = LayoutOptions.Center;
            noSchedulesImage.Aspect = Aspect.AspectFit;
            noSchedulesImage.VerticalOptions = LayoutOptions.End;
            noSchedulesImage.Margin = new Thickness(0);
            noSchedulesGrid.Children.Add(noSchedulesImage);

            var noSchedulesTextLayout = new StackLayout
            {
                Padding = new Thickness(50, 0, 50, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(noSchedulesTextLayout, 1);

            var noSchedulesTitle = new Label();
            AutomationProperties.SetIsInAccessibleTree(noSchedulesTitle, true);
            noSchedulesTitle.AutomationId = "lblNoSchedulesTitle";
            noSchedulesTitle.Text = Translate("NoSchedulesUppercase");
            noSchedulesTitle.HorizontalOptions = LayoutOptions.Center;
            noSchedulesTitle.HorizontalTextAlignment = TextAlignment.Center;
            noSchedulesTitle.Style = FindResource<Style>("boldLightColorLabel");
            noSchedulesTextLayout.Children.Add(noSchedulesTitle);

            var noSchedulesDetail = new Label();
            AutomationProperties.SetIsInAccessibleTree(noSchedulesDetail, true);
            noSchedulesDetail.AutomationId = "lblNoSchedulesDetail";
            noSchedulesDetail.Text = Translate("NoSchedulesDetail");
            noSchedulesDetail.HorizontalOptions = LayoutOptions.Center;
            noSchedulesDetail.HorizontalTextAlignment = TextAlignment.Center;
            noSchedulesDetail.Style = FindResource<Style>("lightColorLabel");
            noSchedulesTextLayout.Children.Add(noSchedulesDetail);

            noSchedulesGrid.Children.Add(noSchedulesTextLayout);
            vwNoSchedules.Content = noSchedulesGrid;
            contentGrid.Children.Add(vwNoSchedules);

            contentLayout.Children.Add(contentGrid);
            rootLayout.Children.Add(contentLayout);
            Content = rootLayout;
        }

        private static string Translate(string key)
        {
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        private static string TranslateScreenReader(string key)
        {
            return (string)new TranslateScreenReaderExtension { Text = key }.ProvideValue(null);
        }

        /// <summary>
        /// Looks in the page's own Resources first, then falls back to the application-wide
        /// dictionary; a key missing from both throws there, and a value of the wrong type fails
        /// the cast.
        /// </summary>
        private T FindResource<T>(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;
            return (T)Application.Current.Resources[key];
        }

        void Dummy_Tapped(object sender, System.EventArgs e)
        { }

        /// <summary>The group header row (from SelectSchedule.GroupHeaderTemplate).</summary>
        sealed class GroupHeaderTemplateLoader
        {
            /// <summary>
            /// Holds the template, then each enclosing element from the list outward, ending with
            /// the page.
            /// </summary>
            internal object[] parentValues;
            internal SelectSchedule root;

            /// <summary>
            /// Each call builds new header content, so no two group headers share views.
            /// </summary>
            internal object LoadDataTemplate() => root.CreateGroupHeaderTemplate().CreateContent();
        }

        /// <summary>The schedule row (ScheduleRow, in SelectSchedule.ScheduleRow).</summary>
        sealed class ScheduleTemplateLoader
        {
            internal object[] parentValues;
            internal SelectSchedule root;

            /// <summary>
            /// Each load creates a new ScheduleRow tied to this page, and that row builds one cell.
            /// </summary>
            internal object LoadDataTemplate() => new ScheduleRow { root = root }.LoadDataTemplate();
        }

        private sealed partial class ScheduleRow
        {
            /// <summary>
            /// Set by ScheduleTemplateLoader before LoadDataTemplate runs.
            /// </summary>
            internal SelectSchedule root;
        }
    }
}
