/*
 * Builds the data template for each period row in a schedule list. Each row shows a mode icon, the
 * start time, a mode caption and a delete button, with an overlay that gives screen readers a
 * single spoken summary. Paths such as Mode, FormattedStartTime and AllowDelete bind to the row's
 * own item. Paths with source: this bind to the page, so the row's commands and shared text come
 * from the page's binding context. Styles and converters are looked up in the page's resources
 * first and then in the application's, and spoken strings come from the screen reader translation
 * extension.
 */
using System;
using TorreVia.Common.Utils;
using TorreVia.Services;
using TorreVia.Resx;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    public partial class ScheduleDetailsPage : ContentPage
    {
        /// <summary>
        /// Returns a template whose factory builds a new control tree for each row, so no controls
        /// are shared between rows.
        /// </summary>
        private DataTemplate CreatePeriodTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Transparent,
                    Padding = new Thickness(16, 0, 16, 4),
                    RowSpacing = 2
                };
                // Two auto-height rows hold the start time above the mode caption. The columns are
                // 56 units for the icon, the remaining width for the text and 52 units for the
                // delete button.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(56) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(52) });

                var changeTap = new TapGestureRecognizer();
                // The command path starts at the page, so it reaches the page's view model, while
                // the parameter "." passes this row's period item.
                changeTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ChangePeriodCommand", source: this));
                changeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                // The tap is attached to the whole row grid, so a tap anywhere in the row sends
                // the period to the change command.
                grid.GestureRecognizers.Add(changeTap);

                var background = new Frame
                {
                    Style = (Style)LookupTemplateResource("transparentFrame"),
                    CornerRadius = 6,
                    BackgroundColor = Color.White,
                    Padding = new Thickness(0)
                };
                // It is added first so that it draws behind the other children. It spans all three
                // columns and both rows to form the row's white card.
                Grid.SetColumn(background, 0);
                Grid.SetColumnSpan(background, 3);
                Grid.SetRowSpan(background, 2);
                grid.Children.Add(background);

                var modeIcon = new CachedImage
                {
                    Margin = new Thickness(0),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                // Hidden from screen readers because the overlay below speaks for the icon and
                // both labels.
                AutomationProperties.SetIsInAccessibleTree(modeIcon, false);
                Grid.SetRowSpan(modeIcon, 2);
                modeIcon.SetBinding(CachedImage.SourceProperty, new Binding("Mode", converter: (IValueConverter)LookupTemplateResource("ScheduleModeToIconConverter")));
                grid.Children.Add(modeIcon);

                var startLabel = new Label
                {
                    Padding = new Thickness(0, 8, 0, 0),
                    Margin = new Thickness(0)
                };
                AutomationProperties.SetIsInAccessibleTree(startLabel, false);
                Grid.SetColumn(startLabel, 1);
                // Column 1, row 0 by default. Bottom alignment and top padding push the time down
                // toward the caption beneath it.
                startLabel.SetBinding(Label.TextProperty, new Binding("FormattedStartTime"));
                startLabel.Style = (Style)LookupTemplateResource("settingsDarkColorLabel");
                startLabel.FontSize = 16;
                startLabel.VerticalOptions = LayoutOptions.End;
                grid.Children.Add(startLabel);

                var modeLabel = new Label
                {
                    Padding = new Thickness(0, 0, 0, 8),
                    Margin = new Thickness(0)
                };
                AutomationProperties.SetIsInAccessibleTree(modeLabel, false);
                Grid.SetColumn(modeLabel, 1);
                Grid.SetRow(modeLabel, 1);
                modeLabel.SetBinding(Label.TextProperty, new Binding("Mode", converter: (IValueConverter)LookupTemplateResource("ScheduleModeToStringConverter")));
                modeLabel.Style = (Style)LookupTemplateResource("baseLabel");
                modeLabel.VerticalOptions = LayoutOptions.Start;
                grid.Children.Add(modeLabel);

                // Covers columns 0 and 1 across both rows and is added after the labels, so screen
                // readers focus this single element instead of the separate pieces. Column 2 is
                // left for the delete button.
                var accessibleArea = new Grid
                {
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetColumnSpan(accessibleArea, 2);
                Grid.SetRowSpan(accessibleArea, 2);
                AutomationProperties.SetIsInAccessibleTree(accessibleArea, true);
                // The hint comes from the lock state of the page's DirectSchedule, converted to
                // text, so every row gives the same hint.
                accessibleArea.SetBinding(AutomationProperties.HelpTextProperty, new Binding(
                    "BindingContext.DirectSchedule.IsLocked",
                    converter: (IValueConverter)LookupTemplateResource("LockedToTextConverter"),
                    source: this));

                // The multi-value converter gets the bound values in the order they are added
                // below, plus the translated "Period" word as its parameter.
                var spokenText = new MultiBinding
                {
                    StringFormat = "{0} {1} {2} {3}, {4} {5}",
                    Converter = (IMultiValueConverter)LookupTemplateResource("MultiStringConverter"),
                    ConverterParameter = TranslateForScreenReader("Period")
                };
                // The mode passes through the same converter as the visible caption, with the
                // translated "Mode" word as its parameter.
                spokenText.Bindings.Add(new Binding(
                    "Mode",
                    converter: (IValueConverter)LookupTemplateResource("ScheduleModeToStringConverter"),
                    converterParameter: TranslateForScreenReader("Mode")));
                // Page-level connecting text is placed between the row values, so the order of
                // these Add calls sets the order of the spoken words.
                spokenText.Bindings.Add(new Binding("BindingContext.StartsAtText", source: this));
                spokenText.Bindings.Add(new Binding("FormattedStartTime"));
                spokenText.Bindings.Add(new Binding("BindingContext.ForText", source: this));
                spokenText.Bindings.Add(new Binding("FormattedTimeUntilForVoice"));
                accessibleArea.SetBinding(AutomationProperties.NameProperty, spokenText);
                grid.Children.Add(accessibleArea);

                var deleteFrame = new Frame();
                AutomationProperties.SetIsInAccessibleTree(deleteFrame, true);
                // The name and hint are fixed translated strings set once, not bindings.
                deleteFrame.SetValue(AutomationProperties.NameProperty, TranslateForScreenReader("DeletePeriodButton"));
                deleteFrame.SetValue(AutomationProperties.HelpTextProperty, TranslateForScreenReader("DoubleTapToActivate"));
                deleteFrame.Style = (Style)LookupTemplateResource("transparentFrame");
                // The whole button, including its tap area, is hidden when the period has
                // AllowDelete set to false.
                deleteFrame.SetBinding(IsVisibleProperty, new Binding("AllowDelete"));
                // The button sits in the last column across both rows, above the background card
                // and the row's tap area.
                Grid.SetColumn(deleteFrame, 2);
                Grid.SetRowSpan(deleteFrame, 2);
                deleteFrame.WidthRequest = 52;
                deleteFrame.HeightRequest = 54;
                deleteFrame.VerticalOptions = LayoutOptions.Start;
                deleteFrame.HorizontalOptions = LayoutOptions.End;
                deleteFrame.Padding = new Thickness(0);

                // Follows the same pattern as the change tap: a page-level command with the row's
                // period as its parameter.
                var deleteTap = new TapGestureRecognizer();
                deleteTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DeletePeriodCommand", source: this));
                deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                deleteFrame.GestureRecognizers.Add(deleteTap);

                var deleteLayout = new StackLayout
                {
                    Padding = new Thickness(0),
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                // InputTransparent lets taps on the icon fall through to the frame's recognizer.
                var deleteIcon = new CachedImage
                {
                    InputTransparent = true,
                    Source = "delete_time_24px",
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0, 7, 20, 3)
                };
                AutomationProperties.SetIsInAccessibleTree(deleteIcon, false);
                deleteIcon.SetBinding(IsVisibleProperty, new Binding("AllowDelete"));
                deleteLayout.Children.Add(deleteIcon);

                deleteFrame.Content = deleteLayout;
                grid.Children.Add(deleteFrame);

                return grid;
            });
        }

        /// <summary>
        /// A key defined on the page overrides one with the same key in the application. If neither
        /// has the key, the application dictionary's indexer throws a KeyNotFoundException.
        /// </summary>
        private object LookupTemplateResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Calls the markup extension's ProvideValue directly with a null service provider, so this
        /// works only while that extension does not need one.
        /// </summary>
        private static object TranslateForScreenReader(string key)
        {
            return ((IMarkupExtension)new TranslateScreenReaderExtension { Text = key }).ProvideValue(null);
        }
    }
}
