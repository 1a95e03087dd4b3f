/*
 * Builds, in code, the view tree for one row of the schedules list: a white rounded card with a
 * lock icon, the schedule name and its description, next to a round 48-unit settings button. Item
 * bindings such as ScheduleName resolve against the row's own binding context. Command and effect
 * bindings use the page as their source and reach through its BindingContext to the page-level
 * view model. Tapping the card or the button sends the row's item to a page command. Screen
 * readers see only the two frames, each with its own spoken name.
 */
using TorreVia.Common.Utils;
using TorreVia.ViewModels;
using FFImageLoading.Forms;
using Prism.Navigation;
using Syncfusion.SfPullToRefresh.XForms;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    public partial class SchedulesList : ContentPage, IInitialize
    {
        /// <summary>
        /// Each call returns a new cell with its own views, recognizers and bindings, so no view is
        /// shared between rows; item bindings stay unresolved until the cell gets a binding
        /// context.
        /// </summary>
        private ViewCell CreateScheduleCell()
        {
            // Spacing 0 puts the card and the settings button side by side; the 16 left and 8
            // bottom padding give the row its indent and the gap to the next row.
            var cellLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(16, 0, 0, 8)
            };
            // This recognizer covers the whole row, including its padding, and is separate from
            // the card and button recognizers added below.
            var cellTap = new TapGestureRecognizer();
            cellTap.Tapped += Dummy_Tapped;
            cellLayout.GestureRecognizers.Add(cellTap);

            var scheduleFrame = new Frame
            {
                Padding = new Thickness(16, 8, 16, 8),
                CornerRadius = 9,
                HasShadow = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };
            // The source is the page, not the row, so the path starts at the page's
            // BindingContext; a plain path would look for ShowEffectsEnabled on the row's item
            // instead.
            scheduleFrame.SetBinding(TouchEffect.NativeAnimationProperty, new Binding("BindingContext.ShowEffectsEnabled", source: this));
            // The card is the single accessible element for the schedule. Its children are taken
            // out of the tree below, so a screen reader announces the card once rather than each
            // label and image.
            AutomationProperties.SetIsInAccessibleTree(scheduleFrame, true);
            scheduleFrame.SetValue(AutomationProperties.HelpTextProperty, TranslateScreenReader("DoubleTapToSelect"));
            // Builds the spoken name from the two item properties, e.g. name "Morning" and
            // description "Weekdays" give "Morning Weekdays".
            scheduleFrame.SetBinding(AutomationProperties.NameProperty, new MultiBinding
            {
                StringFormat = "{0} {1}",
                Bindings = { new Binding("ScheduleName"), new Binding("ScheduleDescription") }
            });
            var selectTap = new TapGestureRecognizer();
            selectTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ScheduleSelectedCommand", source: this));
            // Path "." passes the row's whole item as the command parameter, so the command knows
            // which schedule was tapped.
            selectTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            scheduleFrame.GestureRecognizers.Add(selectTap);

            var contentLayout = new StackLayout
            {
                Spacing = 16,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0)
            };
            AutomationProperties.SetIsInAccessibleTree(contentLayout, false);

            var lockImage = new CachedImage
            {
                WidthRequest = 24,
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center
            };
            AutomationProperties.SetIsInAccessibleTree(lockImage, false);
            // The icon comes from the item's IsLocked flag run through the page's converter
            // resource, so the image follows that value whenever it changes.
            lockImage.SetBinding(CachedImage.SourceProperty, new Binding("IsLocked", converter: (IValueConverter)FindResource("BoolToImageConverter")));
            contentLayout.Children.Add(lockImage);

            var textLayout = new StackLayout { Spacing = 0 };

            var nameLabel = new Label
            {
                Style = (Style)FindResource("settingsDarkColorLabelBold"),
                TextColor = (Color)FindResource("textMain"),
                Margin = new Thickness(0, 0, 0, 0)
            };
            AutomationProperties.SetIsInAccessibleTree(nameLabel, false);
            nameLabel.SetBinding(Label.TextProperty, new Binding("ScheduleName"));
            textLayout.Children.Add(nameLabel);

            var descriptionLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(0),
                Margin = new Thickness(0, 0, 0, 0)
            };
            var descriptionLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)FindResource("settingsLightColorLabel")
            };
            AutomationProperties.SetIsInAccessibleTree(descriptionLabel, false);
            descriptionLabel.SetBinding(Label.TextProperty, new Binding("ScheduleDescription"));
            descriptionLayout.Children.Add(descriptionLabel);
            textLayout.Children.Add(descriptionLayout);
            contentLayout.Children.Add(textLayout);

            scheduleFrame.Content = contentLayout;
            cellLayout.Children.Add(scheduleFrame);

            // The fixed 48 by 48 size gives the 24-unit icon inside it a larger touch target.
            var settingsFrame = new Frame
            {
                HeightRequest = 48,
                WidthRequest = 48,
                HasShadow = false,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                CornerRadius = 30
            };
            AutomationProperties.SetIsInAccessibleTree(settingsFrame, true);
            settingsFrame.SetValue(AutomationProperties.NameProperty, TranslateScreenReader("OpenSettings"));
            settingsFrame.SetValue(AutomationProperties.HelpTextProperty, TranslateScreenReader("DoubleTapToActivate"));

            // Applies the press feedback only while the page's ShowEffectsEnabled matches "True";
            // when the trigger stops matching, its setters are undone.
            var effectsOnTrigger = new DataTrigger(typeof(Frame))
            {
                Binding = new Binding("BindingContext.ShowEffectsEnabled", source: this),
                Value = "True"
            };
            effectsOnTrigger.Setters.Add(new Setter { Property = TouchEffect.PressedOpacityProperty, Value = 0.6 });
            effectsOnTrigger.Setters.Add(new Setter { Property = TouchEffect.AnimationEasingProperty, Value = Easing.CubicInOut });
            effectsOnTrigger.Setters.Add(new Setter { Property = TouchEffect.PressedBackgroundColorProperty, Value = Color.White });
            effectsOnTrigger.Setters.Add(new Setter { Property = TouchEffect.PressedScaleProperty, Value = 0.7 });
            settingsFrame.Triggers.Add(effectsOnTrigger);

            // Except for turning native animation off, these setters repeat the values already set
            // in the frame's initializer.
            var effectsOffTrigger = new DataTrigger(typeof(Frame))
            {
                Binding = new Binding("BindingContext.ShowEffectsEnabled", source: this),
                Value = "False"
            };
            effectsOffTrigger.Setters.Add(new Setter { Property = Frame.HasShadowProperty, Value = false });
            effectsOffTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
            effectsOffTrigger.Setters.Add(new Setter { Property = Frame.BorderColorProperty, Value = Color.Transparent });
            effectsOffTrigger.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(0) });
            effectsOffTrigger.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0) });
            effectsOffTrigger.Setters.Add(new Setter { Property = TouchEffect.NativeAnimationProperty, Value = false });
            settingsFrame.Triggers.Add(effectsOffTrigger);

            var settingsTap = new TapGestureRecognizer();
            // Uses the same page-sourced pattern as the card: ShowContextCommand receives the
            // row's item, so both actions on a row refer to the same schedule.
            settingsTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ShowContextCommand", source: this));
            settingsTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            settingsFrame.GestureRecognizers.Add(settingsTap);

            var moreImage = new CachedImage
            {
                Source = "more_vert_24px",
                WidthRequest = 24,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            AutomationProperties.SetIsInAccessibleTree(moreImage, false);
            settingsFrame.Content = moreImage;
            cellLayout.Children.Add(settingsFrame);

            return new ViewCell { View = cellLayout };
        }
    }
}
