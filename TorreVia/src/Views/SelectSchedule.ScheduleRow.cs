/*
 * Builds, on each call, a new list cell for one schedule entry: a horizontal row holding a white
 * tappable card and a round settings button. The card shows a lock or check icon, the schedule's
 * name and its description, all bound to the cell's own BindingContext (ScheduleName,
 * ScheduleDescription, IsLocked, IsSelected). The commands and the visibility and effect flags
 * bind instead to the BindingContext of root, so one page-level object drives every row. Colors,
 * styles and converters come from FindResource, which looks in root's resources before the
 * application's, and screen-reader texts come from Translate.
 */
namespace TorreVia.Views {
    using TorreVia.Common.Utils;
    using FFImageLoading.Forms;
    using Xamarin.CommunityToolkit.Effects;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    public partial class SelectSchedule : global::Xamarin.Forms.ContentPage {
        
        private sealed partial class ScheduleRow {
            
            /// <summary>
            /// Builds the tree from the inside out: each child is configured and added to its
            /// parent before the parent is attached, ending with the row as the ViewCell's View.
            /// Nothing is cached, so every returned cell is independent.
            /// </summary>
            internal object LoadDataTemplate() {
                var viewCell = new ViewCell();

                // Padding is 16 on the left and 8 at the bottom but 0 on the right, so the
                // settings button sits flush with the row's right edge while rows keep an 8-unit
                // gap between them.
                var rowLayout = new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(16, 0, 0, 8)
                };
                // This recognizer covers the whole row and is wired straight to root's
                // Dummy_Tapped handler, separate from the command-bound gestures on the two frames
                // below.
                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += root.Dummy_Tapped;
                rowLayout.GestureRecognizers.Add(tapGestureRecognizer);

                var scheduleFrame = new Frame {
                    Padding = new Thickness(16, 8, 16, 8),
                    CornerRadius = 9f,
                    HasShadow = false,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // The card is the single accessible element for the row; its name and description
                // labels are taken out of the accessibility tree further down, so a screen reader
                // announces the row once instead of three times.
                AutomationProperties.SetIsInAccessibleTree(scheduleFrame, true);
                scheduleFrame.SetValue(AutomationProperties.HelpTextProperty, Translate("DoubleTapToSelect"));
                scheduleFrame.BackgroundColor = Color.White;
                // Joins the two bound strings with a space for the spoken name, e.g. ScheduleName
                // "Morning" and ScheduleDescription "3 zones" give "Morning 3 zones".
                var nameBinding = new MultiBinding {
                    StringFormat = "{0} {1}",
                    Bindings = {
                        new Binding("ScheduleName"),
                        new Binding("ScheduleDescription")
                    }
                };
                scheduleFrame.SetBinding(AutomationProperties.NameProperty, nameBinding);

                var selectGesture = new TapGestureRecognizer();
                // The command is looked up on root's BindingContext, not on the row item, so the
                // page-level ScheduleSelectedCommand handles taps from every row.
                selectGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ScheduleSelectedCommand", source: root));
                // Binding "." passes the row's own item as the parameter, which tells the shared
                // command which schedule was tapped.
                selectGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                scheduleFrame.GestureRecognizers.Add(selectGesture);

                var contentLayout = new StackLayout {
                    Spacing = 16,
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(0)
                };

                var lockImage = new CachedImage {
                    WidthRequest = 24
                };
                // The icon image itself comes from IsLocked through the BoolToImageConverter
                // resource.
                lockImage.SetBinding(CachedImage.SourceProperty, new Binding("IsLocked", converter: (IValueConverter)FindResource("BoolToImageConverter")));
                lockImage.HorizontalOptions = LayoutOptions.Center;
                lockImage.Aspect = Aspect.AspectFit;
                lockImage.VerticalOptions = LayoutOptions.Center;
                // Shown only while IsSelected is false; the check image below is bound to the same
                // flag without negation, so exactly one of the two icons is visible at a time.
                lockImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSelected", converter: (IValueConverter)FindResource("NegateBooleanConverter")));
                contentLayout.Children.Add(lockImage);

                var selectedImage = new CachedImage {
                    WidthRequest = 24
                };
                // A fixed image source converted once from its string name; unlike the lock image
                // it does not depend on the item.
                selectedImage.SetValue(CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("done_24px"));
                selectedImage.HorizontalOptions = LayoutOptions.Center;
                selectedImage.Aspect = Aspect.AspectFit;
                selectedImage.VerticalOptions = LayoutOptions.Center;
                selectedImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSelected"));
                contentLayout.Children.Add(selectedImage);

                var textLayout = new StackLayout {
                    Spacing = 0
                };

                var scheduleNameLabel = new Label {
                    AutomationId = "lblSiteName"
                };
                // Hidden from the accessibility tree because its text is already part of the
                // card's combined name.
                AutomationProperties.SetIsInAccessibleTree(scheduleNameLabel, false);
                scheduleNameLabel.SetBinding(Label.TextProperty, new Binding("ScheduleName"));
                // The style is applied first and TextColor is then set locally, so the color from
                // textMain wins over any color in the style until a trigger changes it.
                scheduleNameLabel.Style = (Style)FindResource("settingsDarkColorLabelBold");
                scheduleNameLabel.TextColor = (Color)FindResource("textMain");
                scheduleNameLabel.Margin = new Thickness(0, 0, 0, 2);

                // When IsSelected matches this trigger, the name turns the buttons resource color;
                // the next trigger restores textMain when it does not.
                var selectedTrigger = new DataTrigger(typeof(Label)) {
                    Binding = new Binding("IsSelected"),
                    Value = "true"
                };
                selectedTrigger.Setters.Add(new Setter {
                    Property = Label.TextColorProperty,
                    Value = FindResource("buttons")
                });
                scheduleNameLabel.Triggers.Add(selectedTrigger);

                var notSelectedTrigger = new DataTrigger(typeof(Label)) {
                    Binding = new Binding("IsSelected"),
                    Value = "false"
                };
                notSelectedTrigger.Setters.Add(new Setter {
                    Property = Label.TextColorProperty,
                    Value = FindResource("textMain")
                });
                scheduleNameLabel.Triggers.Add(notSelectedTrigger);
                textLayout.Children.Add(scheduleNameLabel);

                // Wraps the description in its own horizontal layout inside the text column.
                var descriptionLayout = new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0, 0, 0, 0)
                };

                var descriptionLabel = new Label {
                    AutomationId = "lblNumberOfZones"
                };
                // Hidden for the same reason as the name label: the card's combined name already
                // includes the description.
                AutomationProperties.SetIsInAccessibleTree(descriptionLabel, false);
                descriptionLabel.SetBinding(Label.TextProperty, new Binding("ScheduleDescription"));
                descriptionLabel.VerticalOptions = LayoutOptions.Center;
                descriptionLabel.Style = (Style)FindResource("settingsLightColorLabel");
                descriptionLayout.Children.Add(descriptionLabel);

                textLayout.Children.Add(descriptionLayout);
                contentLayout.Children.Add(textLayout);
                scheduleFrame.Content = contentLayout;
                rowLayout.Children.Add(scheduleFrame);

                // A 60 by 60 frame with CornerRadius 30 (half of 60) renders as a circle around
                // the 24-wide menu icon.
                var settingsFrame = new Frame {
                    HeightRequest = 60,
                    WidthRequest = 60
                };
                AutomationProperties.SetIsInAccessibleTree(settingsFrame, true);
                settingsFrame.SetValue(AutomationProperties.NameProperty, Translate("OpenSettings"));
                settingsFrame.SetValue(AutomationProperties.HelpTextProperty, Translate("DoubleTapToActivate"));
                // The settings button is shown or hidden for all rows together, driven by
                // ShowSettingsButton on root's BindingContext.
                settingsFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.ShowSettingsButton", source: root));
                settingsFrame.HasShadow = false;
                settingsFrame.BackgroundColor = Color.Transparent;
                settingsFrame.OutlineColor = Color.Transparent;
                settingsFrame.Padding = new Thickness(0);
                settingsFrame.Margin = new Thickness(0);
                settingsFrame.CornerRadius = 30f;

                // When ShowEffectsEnabled is on, pressing the button fades it to 0.6 opacity,
                // scales it to 0.7 and shows a white pressed background with cubic easing.
                var effectsEnabledTrigger = new DataTrigger(typeof(Frame)) {
                    Binding = new Binding("BindingContext.ShowEffectsEnabled", source: root),
                    Value = "True"
                };
                effectsEnabledTrigger.Setters.Add(new Setter {
                    Property = TouchEffect.PressedOpacityProperty,
                    Value = 0.6
                });
                effectsEnabledTrigger.Setters.Add(new Setter {
                    Property = TouchEffect.AnimationEasingProperty,
                    Value = Easing.CubicInOut
                });
                effectsEnabledTrigger.Setters.Add(new Setter {
                    Property = TouchEffect.PressedBackgroundColorProperty,
                    Value = Color.White
                });
                effectsEnabledTrigger.Setters.Add(new Setter {
                    Property = TouchEffect.PressedScaleProperty,
                    Value = 0.7
                });
                settingsFrame.Triggers.Add(effectsEnabledTrigger);

                // When effects are off, the plain transparent, shadowless, zero-padding look is
                // set again and native press animation is turned off.
                var effectsDisabledTrigger = new DataTrigger(typeof(Frame)) {
                    Binding = new Binding("BindingContext.ShowEffectsEnabled", source: root),
                    Value = "False"
                };
                effectsDisabledTrigger.Setters.Add(new Setter {
                    Property = Frame.HasShadowProperty,
                    Value = false
                });
                effectsDisabledTrigger.Setters.Add(new Setter {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = Color.Transparent
                });
                effectsDisabledTrigger.Setters.Add(new Setter {
                    Property = Frame.OutlineColorProperty,
                    Value = Color.Transparent
                });
                effectsDisabledTrigger.Setters.Add(new Setter {
                    Property = Xamarin.Forms.Layout.PaddingProperty,
                    Value = new Thickness(0)
                });
                effectsDisabledTrigger.Setters.Add(new Setter {
                    Property = View.MarginProperty,
                    Value = new Thickness(0)
                });
                effectsDisabledTrigger.Setters.Add(new Setter {
                    Property = TouchEffect.NativeAnimationProperty,
                    Value = false
                });
                settingsFrame.Triggers.Add(effectsDisabledTrigger);

                var settingsGesture = new TapGestureRecognizer();
                // Like the card's select gesture, this routes to a command on root's
                // BindingContext and passes the row item via Binding "." so the command knows
                // which schedule to open settings for.
                settingsGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.OpenScheduleSettingsCommand", source: root));
                settingsGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                settingsFrame.GestureRecognizers.Add(settingsGesture);

                var settingsImage = new CachedImage();
                settingsImage.SetValue(CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("more_vert_24px"));
                settingsImage.WidthRequest = 24;
                settingsImage.VerticalOptions = LayoutOptions.Center;
                settingsImage.HorizontalOptions = LayoutOptions.Center;
                settingsFrame.Content = settingsImage;

                rowLayout.Children.Add(settingsFrame);
                // The row becomes the cell's only view; the cell is returned as object to the
                // caller.
                viewCell.View = rowLayout;
                return viewCell;
            }

            /// <summary>
            /// Calls the screen-reader translation markup extension directly in code rather than
            /// from XAML, passing a null service provider and returning whatever it provides for
            /// the key.
            /// </summary>
            private static object Translate(string key) {
                return ((IMarkupExtension)new TranslateScreenReaderExtension { Text = key }).ProvideValue(null);
            }

            /// <summary>
            /// Resolves a resource by key, checking root's own dictionary first so page-level
            /// resources override application-wide ones with the same key.
            /// </summary>
            private object FindResource(string key) {
                if (root.Resources != null && root.Resources.TryGetValue(key, out var value)) {
                    return value;
                }
                // Falls back to the application dictionary through its indexer, which throws
                // KeyNotFoundException when the key exists in neither place, so every key used
                // above must be defined at one of the two levels.
                return Application.Current.Resources[key];
            }
        }
    }
}
