/*
 * Builds in code the row template for the users list: a ViewCell whose layout shows an avatar
 * circle and a name and subtitle, bound to each item, with commands bound to the view model of the
 * element named "page". LoadDataTemplate resolves that page and the shared resources once, through
 * FindPage and FindResource, which both walk parentValues, and then wires the avatar, the text
 * area and the two overlay grids to the page commands. Triggers switch the avatar color, the
 * opacity and the screen-reader name and help text as the item's IsSelected and CanDelete and the
 * page's InDeleteMode change. Two overlays with opposite visibility split touch handling between
 * normal use and accessibility use.
 */
using TorreVia.Common.Utils;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using iOSCell = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Cell;
using PancakeView = Xamarin.Forms.PancakeView.PancakeView;

namespace TorreVia.Views {
    public partial class UsersPage : ContentPage {

        private sealed partial class UserRow {

            /// <summary>
            /// Returns a fresh ViewCell each time it is called, so every row gets its own controls,
            /// triggers and gesture recognizers. Page and converter are looked up once, before the
            /// controls are built, because every page-relative binding below uses that same page
            /// object as its source.
            /// </summary>
            internal object LoadDataTemplate() {
                object page = FindPage();
                IValueConverter negateBooleanConverter = (IValueConverter)FindResource("NegateBooleanConverter");

                ViewCell viewCell = new ViewCell();
                // Gives the cell its own name scope, so names inside one row do not clash with
                // names in other rows or on the page.
                NameScope.SetNameScope(viewCell, new NameScope());
                viewCell.SetValue(iOSCell.DefaultBackgroundColorProperty, Color.Transparent);

                Grid rootGrid = new Grid {
                    Padding = new Thickness(16, 0, 16, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Transparent,
                    RowSpacing = 0,
                    Opacity = 1
                };
                // Fades a row to half opacity only when the page is in delete mode and this item's
                // CanDelete is false. Both conditions must hold, so rows outside delete mode keep
                // full opacity whatever CanDelete says.
                MultiTrigger notDeletableTrigger = new MultiTrigger(typeof(Grid));
                notDeletableTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("BindingContext.InDeleteMode", source: page), Value = "true" });
                notDeletableTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("CanDelete"), Value = "false" });
                notDeletableTrigger.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.5 });
                rootGrid.Triggers.Add(notDeletableTrigger);
                // Two auto-height rows: the top cap in row 0 and the content in row 1.
                rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // Rounded on its top corners only. It is visible just for the first item, so
                // consecutive rows read as one white card with rounded ends.
                PancakeView topCap = new PancakeView {
                    HeightRequest = 6,
                    Padding = new Thickness(0),
                    CornerRadius = new CornerRadius(6, 6, 0, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    Margin = new Thickness(0, 0, 0, 0),
                    BackgroundColor = Color.White
                };
                topCap.SetBinding(VisualElement.IsVisibleProperty, "IsFirst");
                Grid.SetRow(topCap, 0);
                rootGrid.Children.Add(topCap);

                Grid rowGrid = new Grid {
                    Padding = new Thickness(0, 16, 0, 16),
                    BackgroundColor = Color.White,
                    ColumnSpacing = 0
                };
                Grid.SetRow(rowGrid, 1);
                // Fixed 60-unit avatar column; the text column takes all remaining width.
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                Grid avatarGrid = new Grid {
                    BackgroundColor = Color.White,
                    Padding = new Thickness(0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                // The avatar grid is a single accessible element. The two triggers below give it a
                // name and help text that depend on whether the item is selected.
                AutomationProperties.SetIsInAccessibleTree(avatarGrid, true);
                DataTrigger avatarSelectedTrigger = new DataTrigger(typeof(Grid)) { Binding = new Binding("IsSelected"), Value = "true" };
                avatarSelectedTrigger.Setters.Add(new Setter { Property = AutomationProperties.NameProperty, Value = Translate("UnselectUserButton") });
                avatarSelectedTrigger.Setters.Add(new Setter { Property = AutomationProperties.HelpTextProperty, Value = Translate("DoubleTapToUnselect") });
                avatarGrid.Triggers.Add(avatarSelectedTrigger);
                DataTrigger avatarUnselectedTrigger = new DataTrigger(typeof(Grid)) { Binding = new Binding("IsSelected"), Value = "false" };
                avatarUnselectedTrigger.Setters.Add(new Setter { Property = AutomationProperties.NameProperty, Value = Translate("SelectUserButton") });
                avatarUnselectedTrigger.Setters.Add(new Setter { Property = AutomationProperties.HelpTextProperty, Value = Translate("DoubleTapToSelect") });
                avatarGrid.Triggers.Add(avatarUnselectedTrigger);
                // Tapping the avatar runs the page's EnterDeleteModeCommand, with the row's own
                // item as the parameter through the "." binding.
                TapGestureRecognizer enterDeleteModeTap = new TapGestureRecognizer();
                enterDeleteModeTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.EnterDeleteModeCommand", source: page));
                enterDeleteModeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                avatarGrid.GestureRecognizers.Add(enterDeleteModeTap);

                // A 40-by-40 frame with corner radius 20 draws a circle. It is input-transparent,
                // so taps pass through to the avatar grid's recognizer.
                Frame avatarFrame = new Frame {
                    HasShadow = false,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                    BorderColor = Color.Transparent,
                    InputTransparent = true,
                    WidthRequest = 40,
                    HeightRequest = 40,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    CornerRadius = 20f
                };
                // The circle takes one background color while the item is selected and another
                // while it is not. Since the two triggers test opposite values, only one applies
                // at a time.
                DataTrigger frameSelectedTrigger = new DataTrigger(typeof(Frame)) { Binding = new Binding("IsSelected"), Value = "true" };
                frameSelectedTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#D7324F") });
                avatarFrame.Triggers.Add(frameSelectedTrigger);
                DataTrigger frameUnselectedTrigger = new DataTrigger(typeof(Frame)) { Binding = new Binding("IsSelected"), Value = "false" };
                frameUnselectedTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#253241") });
                avatarFrame.Triggers.Add(frameUnselectedTrigger);
                avatarGrid.Children.Add(avatarFrame);

                Label initialsLabel = new Label {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                // Initials and the check image use opposite visibility: the label through the
                // negating converter, the image directly on IsSelected. The circle therefore shows
                // the initials when the item is unselected and the check mark when it is selected.
                initialsLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSelected", converter: negateBooleanConverter));
                AutomationProperties.SetIsInAccessibleTree(initialsLabel, false);
                initialsLabel.SetBinding(Label.TextProperty, "Initials");
                initialsLabel.Style = (Style)FindResource("smallInitialLabel");
                avatarGrid.Children.Add(initialsLabel);

                FFImageLoading.Forms.CachedImage selectedImage = new FFImageLoading.Forms.CachedImage();
                selectedImage.SetBinding(VisualElement.IsVisibleProperty, "IsSelected");
                // The source is converted from a resource name with the FFImageLoading converter,
                // as a XAML attribute would be.
                selectedImage.SetValue(FFImageLoading.Forms.CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("done_w_24px"));
                selectedImage.SetValue(FFImageLoading.Forms.CachedImage.AspectProperty, Aspect.AspectFit);
                selectedImage.VerticalOptions = LayoutOptions.Center;
                selectedImage.HorizontalOptions = LayoutOptions.Center;
                avatarGrid.Children.Add(selectedImage);
                rowGrid.Children.Add(avatarGrid);

                Grid textGrid = new Grid {
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 2,
                    Padding = new Thickness(0)
                };
                // The visible labels are hidden from the screen reader. The overlay grids below
                // carry the accessible name instead, so the row is announced once.
                AutomationProperties.SetIsInAccessibleTree(textGrid, false);
                Grid.SetColumn(textGrid, 1);
                textGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                textGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                StackLayout nameStack = new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.End,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0)
                };
                Label nameLabel = new Label();
                AutomationProperties.SetIsInAccessibleTree(nameLabel, false);
                nameLabel.SetBinding(Label.TextProperty, "FullName");
                // Long names and subtitles are truncated at the end, so each row keeps a single
                // line per text.
                nameLabel.LineBreakMode = LineBreakMode.TailTruncation;
                nameLabel.Style = (Style)FindResource("settingsDarkColorLabelBold");
                nameStack.Children.Add(nameLabel);
                textGrid.Children.Add(nameStack);

                StackLayout subtitleStack = new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Start,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0)
                };
                Grid.SetRow(subtitleStack, 1);
                Label subtitleLabel = new Label();
                AutomationProperties.SetIsInAccessibleTree(subtitleLabel, false);
                subtitleLabel.SetBinding(Label.TextProperty, "Subtitle");
                subtitleLabel.VerticalOptions = LayoutOptions.Center;
                subtitleLabel.Style = (Style)FindResource("settingsDarkColorLabel");
                // Text color is bound to the item, so it overrides whatever color the style sets.
                subtitleLabel.SetBinding(Label.TextColorProperty, "SubtitleColour");
                subtitleLabel.LineBreakMode = LineBreakMode.TailTruncation;
                subtitleStack.Children.Add(subtitleLabel);
                textGrid.Children.Add(subtitleStack);

                // Overlay for normal use, spanning both text rows. It is added after the labels,
                // so it sits on top and receives the touches. It is visible only while the page's
                // IsAccessbilityEnabled is false.
                Grid touchGrid = new Grid { VerticalOptions = LayoutOptions.FillAndExpand };
                AutomationProperties.SetIsInAccessibleTree(touchGrid, true);
                touchGrid.SetBinding(AutomationProperties.NameProperty, "FullName");
                touchGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsAccessbilityEnabled", converter: negateBooleanConverter, source: page));
                Grid.SetRowSpan(touchGrid, 2);
                touchGrid.SetBinding(TouchEffect.LongPressCommandProperty, new Binding("BindingContext.EnterDeleteModeCommand", source: page));
                touchGrid.SetBinding(TouchEffect.LongPressCommandParameterProperty, ".");
                // A press held for 2000 ms runs EnterDeleteModeCommand, and a plain tap runs
                // SelectUserCommand. Both receive the row's item.
                touchGrid.SetValue(TouchEffect.LongPressDurationProperty, 2000);
                touchGrid.SetBinding(TouchEffect.CommandProperty, new Binding("BindingContext.SelectUserCommand", source: page));
                touchGrid.SetBinding(TouchEffect.CommandParameterProperty, ".");
                // Help text depends on selection and delete mode together. Being selected outside
                // delete mode has no trigger here, so that case sets no help text.
                touchGrid.Triggers.Add(CreateHelpTextTrigger(page, "False", "True", "DoubleTapToSelect"));
                touchGrid.Triggers.Add(CreateHelpTextTrigger(page, "True", "True", "DoubleTapToUnselect"));
                touchGrid.Triggers.Add(CreateHelpTextTrigger(page, "False", "False", "DoubleTapToActivate"));
                textGrid.Children.Add(touchGrid);

                // Overlay for accessibility use, with the opposite visibility to touchGrid, so
                // exactly one of the two is visible for a given flag value. It uses a plain tap
                // for selection and has no long press.
                Grid accessibleGrid = new Grid { VerticalOptions = LayoutOptions.FillAndExpand };
                AutomationProperties.SetIsInAccessibleTree(accessibleGrid, true);
                accessibleGrid.SetBinding(AutomationProperties.NameProperty, "FullName");
                accessibleGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsAccessbilityEnabled", source: page));
                Grid.SetRowSpan(accessibleGrid, 2);
                accessibleGrid.Triggers.Add(CreateHelpTextTrigger(page, "False", "True", "DoubleTapToSelect"));
                accessibleGrid.Triggers.Add(CreateHelpTextTrigger(page, "True", "True", "DoubleTapToUnselect"));
                accessibleGrid.Triggers.Add(CreateHelpTextTrigger(page, "False", "False", "DoubleTapToActivate"));
                TapGestureRecognizer selectUserTap = new TapGestureRecognizer();
                selectUserTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SelectUserCommand", source: page));
                selectUserTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                accessibleGrid.GestureRecognizers.Add(selectUserTap);
                textGrid.Children.Add(accessibleGrid);

                rowGrid.Children.Add(textGrid);
                rootGrid.Children.Add(rowGrid);

                // Mirrors the top cap with rounded bottom corners and is shown only for the last
                // item. Together the two caps close the card at both ends of the list.
                PancakeView bottomCap = new PancakeView {
                    HeightRequest = 6,
                    CornerRadius = new CornerRadius(0, 0, 6, 6),
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetRow(bottomCap, 2);
                bottomCap.SetBinding(VisualElement.IsVisibleProperty, "IsLast");
                bottomCap.VerticalOptions = LayoutOptions.FillAndExpand;
                bottomCap.Margin = new Thickness(0, 0, 0, 0);
                bottomCap.BackgroundColor = Color.White;
                rootGrid.Children.Add(bottomCap);

                viewCell.View = rootGrid;
                return viewCell;
            }

            /// <summary>
            /// Builds a help-text trigger that fires when the item's IsSelected and the page's
            /// InDeleteMode match the given strings. For example, ("False", "True",
            /// "DoubleTapToSelect") covers an unselected item during delete mode.
            /// </summary>
            private static MultiTrigger CreateHelpTextTrigger(object page, string isSelected, string inDeleteMode, string helpTextKey) {
                MultiTrigger trigger = new MultiTrigger(typeof(Grid));
                trigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsSelected"), Value = isSelected });
                trigger.Conditions.Add(new BindingCondition { Binding = new Binding("BindingContext.InDeleteMode", source: page), Value = inDeleteMode });
                trigger.Setters.Add(new Setter { Property = AutomationProperties.HelpTextProperty, Value = Translate(helpTextKey) });
                return trigger;
            }

            private static object Translate(string key) {
                // Evaluates the translation markup extension directly in code, with no service
                // provider, so the text is resolved when the template is built.
                return ((IMarkupExtension)new TranslateScreenReaderExtension { Text = key }).ProvideValue(null);
            }

            /// <summary>
            /// Searches parentValues in order and returns the first element named "page" found in a
            /// bindable parent's name scope. It returns null if no parent has one.
            /// </summary>
            private object FindPage() {
                foreach (object parent in parentValues) {
                    if (parent is BindableObject bindable) {
                        object page = NameScope.GetNameScope(bindable)?.FindByName("page");
                        if (page != null)
                            return page;
                    }
                }
                return null;
            }

            /// <summary>
            /// Checks each parent's own resources in parentValues order, then the application
            /// resources. The first match wins, and it returns null if the key is found nowhere.
            /// Callers cast the result straight to the expected type.
            /// </summary>
            private object FindResource(string key) {
                foreach (object parent in parentValues) {
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object value))
                        return value;
                }
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out object appValue))
                    return appValue;
                return null;
            }
        }
    }
}
