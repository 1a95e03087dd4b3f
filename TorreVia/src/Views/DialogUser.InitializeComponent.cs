/*
 * Builds the user popup's layout in code: a close button, a header with the user's name, initials
 * and email, and, only when IsPrimary is true, either the transfer and remove actions or a
 * confirmation row. Styles come from resource lookups and text from translation extensions.
 */
namespace TorreVia.Views {
    using System.Collections.Generic;
    using FFImageLoading.Forms;
    using Rg.Plugins.Popup.Animations;
    using Rg.Plugins.Popup.Enums;
    using Syncfusion.XForms.Buttons;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class DialogUser : TorreVia.Controls.CustomPopupPage {

        /// <summary>
        /// The action block binds to the negated ActionButtonsVisible and the confirmation block to
        /// the plain value, so one or the other shows.
        /// </summary>
        private void InitializeComponent() {
            var resources = new ResourceDictionary();
            this.Resources = resources;
            resources.Add("NegateBooleanConverter", new global::MobileControls.Common.Converters.NegateBooleanConverter());
            this.CloseWhenBackgroundIsClicked = true;
            this.Resources = resources;

            var scaleAnimation = new ScaleAnimation();
            scaleAnimation.PositionIn = MoveAnimationOptions.Bottom;
            scaleAnimation.PositionOut = MoveAnimationOptions.Bottom;
            scaleAnimation.ScaleIn = 1D;
            scaleAnimation.ScaleOut = 1D;
            scaleAnimation.DurationIn = 400;
            scaleAnimation.DurationOut = 300;
            scaleAnimation.EasingIn = Easing.SinOut;
            scaleAnimation.EasingOut = Easing.SinIn;
            scaleAnimation.HasBackgroundAnimation = true;
            this.Animation = scaleAnimation;

            var rootLayout = new StackLayout();
            rootLayout.Padding = new Thickness(0D);
            rootLayout.VerticalOptions = LayoutOptions.End;
            rootLayout.HorizontalOptions = LayoutOptions.Center;
            rootLayout.WidthRequest = 331D;

            var cardFrame = new Frame();
            cardFrame.BackgroundColor = (Color)GetStaticResource("MainBackgroundColour");
            cardFrame.CornerRadius = 7F;
            cardFrame.HasShadow = false;
            cardFrame.HorizontalOptions = LayoutOptions.Fill;
            cardFrame.VerticalOptions = LayoutOptions.Fill;
            cardFrame.Padding = new Thickness(0D);
            cardFrame.Margin = new Thickness(0D, 0D, 0D, 5D);

            var cardLayout = new StackLayout();
            cardLayout.Padding = new Thickness(16D, 0D, 16D, 20D);
            cardLayout.Spacing = 0D;

            // Close button
            var closeFrame = new Frame();
            closeFrame.SetBinding(VisualElement.IsVisibleProperty, "IsAccessbilityEnabled");
            closeFrame.Margin = new Thickness(0D, 8D, 0D, 0D);
            closeFrame.HorizontalOptions = LayoutOptions.End;
            closeFrame.Style = (Style)GetStaticResource("transparentFrame");
            AutomationProperties.SetIsInAccessibleTree(closeFrame, true);
            closeFrame.SetValue(AutomationProperties.NameProperty, TranslateScreenReader("CloseButton"));
            closeFrame.SetValue(AutomationProperties.HelpTextProperty, TranslateScreenReader("DoubleTapToActivate"));
            closeFrame.WidthRequest = 30D;
            closeFrame.HeightRequest = 30D;
            var closeTap = new TapGestureRecognizer();
            closeTap.SetBinding(TapGestureRecognizer.CommandProperty, "CloseCommand");
            closeFrame.GestureRecognizers.Add(closeTap);
            var closeImage = new CachedImage();
            AutomationProperties.SetIsInAccessibleTree(closeImage, false);
            closeImage.Aspect = Aspect.AspectFit;
            closeImage.Source = "clear_24px";
            closeImage.VerticalOptions = LayoutOptions.Center;
            closeImage.HorizontalOptions = LayoutOptions.Center;
            closeFrame.Content = closeImage;
            cardLayout.Children.Add(closeFrame);

            // User header
            var headerGrid = new Grid();
            headerGrid.Padding = new Thickness(4D, 0D, 4D, 0D);
            headerGrid.InputTransparent = false;
            headerGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
            headerGrid.VerticalOptions = LayoutOptions.FillAndExpand;
            headerGrid.Margin = new Thickness(0D, 20D, 0D, 0D);
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var headerLayout = new StackLayout();
            headerLayout.Spacing = 12D;

            var nameLabel = new Label();
            AutomationProperties.SetIsInAccessibleTree(nameLabel, true);
            nameLabel.SetBinding(Label.TextProperty, "SiteUser.FullName");
            nameLabel.HorizontalTextAlignment = TextAlignment.Center;
            nameLabel.Style = (Style)GetStaticResource("errorPopupTitleLabel");
            headerLayout.Children.Add(nameLabel);

            var initialsGrid = new Grid();
            AutomationProperties.SetIsInAccessibleTree(initialsGrid, true);
            initialsGrid.SetValue(AutomationProperties.NameProperty, TranslateScreenReader("InitialIcon"));
            initialsGrid.WidthRequest = 40D;
            initialsGrid.HeightRequest = 40D;
            initialsGrid.Margin = new Thickness(0D, 4D, 0D, 0D);
            initialsGrid.Padding = new Thickness(0D);
            initialsGrid.HorizontalOptions = LayoutOptions.Center;

            var initialsCircle = new Frame();
            AutomationProperties.SetIsInAccessibleTree(initialsCircle, false);
            initialsCircle.HasShadow = false;
            initialsCircle.Padding = new Thickness(0D);
            initialsCircle.Margin = new Thickness(0D);
            initialsCircle.BorderColor = Color.Transparent;
            initialsCircle.InputTransparent = true;
            initialsCircle.WidthRequest = 40D;
            initialsCircle.HeightRequest = 40D;
            initialsCircle.BackgroundColor = new Color(0.14509804546833038D, 0.19607843458652496D, 0.2549019753932953D, 1D);
            initialsCircle.VerticalOptions = LayoutOptions.Center;
            initialsCircle.HorizontalOptions = LayoutOptions.Center;
            initialsCircle.CornerRadius = 20F;
            initialsGrid.Children.Add(initialsCircle);

            var initialsLabel = new Label();
            AutomationProperties.SetIsInAccessibleTree(initialsLabel, false);
            initialsLabel.HorizontalOptions = LayoutOptions.Center;
            initialsLabel.VerticalOptions = LayoutOptions.Center;
            initialsLabel.SetBinding(Label.TextProperty, "SiteUser.Initials");
            initialsLabel.Style = (Style)GetStaticResource("smallInitialLabel");
            initialsLabel.AutomationId = "lblInitials";
            initialsGrid.Children.Add(initialsLabel);
            headerLayout.Children.Add(initialsGrid);

            var emailLabel = new Label();
            AutomationProperties.SetIsInAccessibleTree(emailLabel, true);
            emailLabel.SetBinding(Label.TextProperty, "SiteUser.Email");
            emailLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
            emailLabel.Style = (Style)GetStaticResource("genericBody");
            emailLabel.TextColor = (Color)GetStaticResource("textSecondary");
            emailLabel.FontSize = 12D;
            emailLabel.HorizontalTextAlignment = TextAlignment.Center;
            emailLabel.VerticalOptions = LayoutOptions.FillAndExpand;
            headerLayout.Children.Add(emailLabel);

            headerGrid.Children.Add(headerLayout);
            cardLayout.Children.Add(headerGrid);

            // Primary user actions
            var primaryLayout = new StackLayout();
            primaryLayout.VerticalOptions = LayoutOptions.EndAndExpand;
            primaryLayout.SetBinding(VisualElement.IsVisibleProperty, "IsPrimary");
            primaryLayout.Padding = new Thickness(0D);
            primaryLayout.Margin = new Thickness(0D, 27D, 0D, 0D);

            var userActionsLayout = new StackLayout();
            userActionsLayout.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("ActionButtonsVisible", converter: (IValueConverter)GetStaticResource("NegateBooleanConverter")));
            userActionsLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            userActionsLayout.Padding = new Thickness(0D);
            userActionsLayout.Spacing = 16D;

            var transferFrame = new Frame();
            AutomationProperties.SetIsInAccessibleTree(transferFrame, true);
            transferFrame.SetValue(AutomationProperties.NameProperty, Translate("TransferOwnership"));
            transferFrame.SetValue(AutomationProperties.HelpTextProperty, TranslateScreenReader("DoubleTapToActivate"));
            transferFrame.HasShadow = false;
            transferFrame.Padding = new Thickness(0D);
            transferFrame.BackgroundColor = Color.White;
            transferFrame.CornerRadius = 6F;
            transferFrame.Margin = new Thickness(0D, 0D, 0D, 0D);
            transferFrame.SetBinding(VisualElement.IsVisibleProperty, "CanTransfer");

            var transferGrid = new Grid();
            transferGrid.ColumnDefinitions = new ColumnDefinitionCollection {
                new ColumnDefinition { Width = 56D },
                new ColumnDefinition { Width = GridLength.Star },
            };
            transferGrid.RowDefinitions = new RowDefinitionCollection {
                new RowDefinition { Height = GridLength.Auto },
            };
            transferGrid.Padding = new Thickness(0D, 16D, 0D, 16D);
            var transferTap = new TapGestureRecognizer();
            transferTap.SetBinding(TapGestureRecognizer.CommandProperty, "TransferOwnershipCommand");
            transferGrid.GestureRecognizers.Add(transferTap);

            var transferIconLayout = new StackLayout();
            transferIconLayout.VerticalOptions = LayoutOptions.Center;
            transferIconLayout.HorizontalOptions = LayoutOptions.Center;
            var transferImage = new CachedImage();
            AutomationProperties.SetIsInAccessibleTree(transferImage, false);
            transferImage.Source = "policy_24px";
            transferImage.Aspect = Aspect.AspectFit;
            transferImage.VerticalOptions = LayoutOptions.Center;
            transferImage.HorizontalOptions = LayoutOptions.Center;
            transferIconLayout.Children.Add(transferImage);
            transferGrid.Children.Add(transferIconLayout);

            var transferTextLayout = new StackLayout();
            Grid.SetRow(transferTextLayout, 0);
            Grid.SetColumn(transferTextLayout, 1);
            transferTextLayout.VerticalOptions = LayoutOptions.Center;
            transferTextLayout.Padding = new Thickness(0D);

            var transferTitleLabel = new Label();
            AutomationProperties.SetIsInAccessibleTree(transferTitleLabel, false);
            transferTitleLabel.Text = (string)Translate("TransferOwnership");
            transferTitleLabel.VerticalOptions = LayoutOptions.Center;
            transferTitleLabel.Style = (Style)GetStaticResource("settingsDarkColorLabelBold");
            transferTextLayout.Children.Add(transferTitleLabel);

            var transferDetailLabel = new Label();
            AutomationProperties.SetIsInAccessibleTree(transferDetailLabel, false);
            transferDetailLabel.Text = (string)Translate("TransferOwnershipToThisUser");
            transferDetailLabel.Style = (Style)GetStaticResource("settingsLightColorLabel");
            Grid.SetColumn(transferDetailLabel, 1);
            transferTextLayout.Children.Add(transferDetailLabel);

            transferGrid.Children.Add(transferTextLayout);
            transferFrame.Content = transferGrid;
            userActionsLayout.Children.Add(transferFrame);

            var removeGrid = new Grid();
            removeGrid.Padding = new Thickness(0D, 0D, 0D, 0D);
            removeGrid.VerticalOptions = LayoutOptions.EndAndExpand;
            removeGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
            removeGrid.RowSpacing = 0D;
            AutomationProperties.SetIsInAccessibleTree(removeGrid, true);
            removeGrid.SetValue(AutomationProperties.HelpTextProperty, TranslateScreenReader("DoubleTapToActivate"));
            removeGrid.SetValue(AutomationProperties.NameProperty, Translate("RemoveUser"));
            removeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            removeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            removeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            var removeTap = new TapGestureRecognizer();
            removeTap.SetBinding(TapGestureRecognizer.CommandProperty, "DeleteCommand");
            removeGrid.GestureRecognizers.Add(removeTap);

            var separator = new BoxView();
            separator.BackgroundColor = new Color(0.1882352977991104D, 0.1921568661928177D, 0.20392157137393951D, 0.062745101749897D);
            separator.HorizontalOptions = LayoutOptions.FillAndExpand;
            separator.HeightRequest = 1D;
            separator.Margin = new Thickness(-16D, 0D, -16D, 0D);
            removeGrid.Children.Add(separator);

            var removeLayout = new StackLayout();
            Grid.SetRow(removeLayout, 1);
            removeLayout.VerticalOptions = LayoutOptions.Center;
            removeLayout.Orientation = StackOrientation.Horizontal;
            removeLayout.HorizontalOptions = LayoutOptions.CenterAndExpand;
            removeLayout.Margin = new Thickness(0D, 16D, 0D, 0D);

            var removeImage = new CachedImage();
            removeImage.Source = "bin_24px";
            AutomationProperties.SetIsInAccessibleTree(removeImage, false);
            removeImage.Aspect = Aspect.AspectFit;
            removeImage.VerticalOptions = LayoutOptions.Center;
            removeImage.HorizontalOptions = LayoutOptions.Center;
            removeLayout.Children.Add(removeImage);

            var removeLabel = new Label();
            AutomationProperties.SetIsInAccessibleTree(removeLabel, false);
            removeLabel.Text = (string)Translate("RemoveUser");
            removeLabel.Style = (Style)GetStaticResource("settingsDarkColorLabelBold");
            removeLabel.VerticalOptions = LayoutOptions.Center;
            removeLabel.HorizontalOptions = LayoutOptions.Center;
            removeLabel.TextColor = new Color(0.772549033164978D, 0.14509804546833038D, 0.15294118225574493D, 1D);
            removeLayout.Children.Add(removeLabel);

            removeGrid.Children.Add(removeLayout);
            userActionsLayout.Children.Add(removeGrid);
            primaryLayout.Children.Add(userActionsLayout);

            // Confirmation buttons
            var confirmLayout = new StackLayout();
            confirmLayout.SetBinding(VisualElement.IsVisibleProperty, "ActionButtonsVisible");
            confirmLayout.Spacing = 25D;
            confirmLayout.VerticalOptions = LayoutOptions.EndAndExpand;
            confirmLayout.Padding = new Thickness(0D);

            var detailLabel = new Label();
            AutomationProperties.SetIsInAccessibleTree(detailLabel, true);
            detailLabel.SetBinding(Label.TextProperty, "DetailText");
            detailLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
            detailLabel.Style = (Style)GetStaticResource("genericBody");
            detailLabel.LineBreakMode = LineBreakMode.WordWrap;
            detailLabel.TextColor = (Color)GetStaticResource("textSecondary");
            detailLabel.HorizontalTextAlignment = TextAlignment.Center;
            detailLabel.VerticalOptions = LayoutOptions.FillAndExpand;
            confirmLayout.Children.Add(detailLabel);

            var buttonsLayout = new StackLayout();
            buttonsLayout.Padding = new Thickness(0D);
            buttonsLayout.Spacing = 0D;
            buttonsLayout.Orientation = StackOrientation.Horizontal;
            buttonsLayout.VerticalOptions = LayoutOptions.End;
            buttonsLayout.HorizontalOptions = LayoutOptions.FillAndExpand;

            var cancelButton = new SfButton();
            AutomationProperties.SetIsInAccessibleTree(cancelButton, true);
            cancelButton.SetValue(AutomationProperties.NameProperty, Translate("Cancel"));
            cancelButton.SetValue(AutomationProperties.HelpTextProperty, TranslateScreenReader("DoubleTapToActivate"));
            cancelButton.VerticalOptions = LayoutOptions.EndAndExpand;
            cancelButton.WidthRequest = 150D;
            cancelButton.Style = (Style)GetStaticResource("roundedSolidPinkButton");
            cancelButton.SetValue(SfButton.BackgroundColorProperty, Color.Transparent);
            cancelButton.SetBinding(SfButton.CommandProperty, "CancelCommand");
            cancelButton.HorizontalOptions = LayoutOptions.FillAndExpand;
            cancelButton.Margin = new Thickness(0D);

            var cancelContent = new StackLayout();
            cancelContent.Orientation = StackOrientation.Horizontal;
            cancelContent.HorizontalOptions = LayoutOptions.CenterAndExpand;
            var cancelLabel = new Label();
            cancelLabel.Text = (string)Translate("Cancel");
            cancelLabel.HorizontalOptions = LayoutOptions.Center;
            cancelLabel.Style = (Style)GetStaticResource("roundedSolidPinkButtonLabel");
            cancelLabel.TextColor = (Color)GetStaticResource("textMain");
            cancelContent.Children.Add(cancelLabel);
            cancelButton.Content = cancelContent;
            buttonsLayout.Children.Add(cancelButton);

            var rightButton = new SfButton();
            AutomationProperties.SetIsInAccessibleTree(rightButton, true);
            rightButton.SetBinding(AutomationProperties.NameProperty, "RightButtonText");
            rightButton.SetValue(AutomationProperties.HelpTextProperty, TranslateScreenReader("DoubleTapToActivate"));
            rightButton.VerticalOptions = LayoutOptions.EndAndExpand;
            rightButton.Style = (Style)GetStaticResource("roundedSolidPinkButton");
            rightButton.SetBinding(SfButton.CommandProperty, "RightButtonCommand");
            rightButton.HorizontalOptions = LayoutOptions.FillAndExpand;
            rightButton.WidthRequest = 150D;
            rightButton.Margin = new Thickness(0D);

            var rightContent = new StackLayout();
            rightContent.Orientation = StackOrientation.Horizontal;
            rightContent.HorizontalOptions = LayoutOptions.CenterAndExpand;
            var rightLabel = new Label();
            rightLabel.SetBinding(Label.TextProperty, "RightButtonText");
            rightLabel.HorizontalOptions = LayoutOptions.Center;
            rightLabel.Style = (Style)GetStaticResource("roundedSolidPinkButtonLabel");
            rightContent.Children.Add(rightLabel);
            rightButton.Content = rightContent;
            buttonsLayout.Children.Add(rightButton);

            confirmLayout.Children.Add(buttonsLayout);
            primaryLayout.Children.Add(confirmLayout);
            cardLayout.Children.Add(primaryLayout);

            cardFrame.Content = cardLayout;
            rootLayout.Children.Add(cardFrame);
            this.Content = rootLayout;
        }

        private object GetStaticResource(string key) {
            // Page resources come before application resources, and a key found in neither throws
            // instead of returning null.
            if (this.Resources != null && this.Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            throw new KeyNotFoundException("StaticResource not found for key " + key);
        }

        /// <summary>
        /// ProvideValue is called with a null service provider.
        /// </summary>
        private static object Translate(string text) {
            return ((IMarkupExtension)new global::TorreVia.Common.Utils.TranslateExtension { Text = text }).ProvideValue(null);
        }

        private static object TranslateScreenReader(string text) {
            return ((IMarkupExtension)new global::TorreVia.Common.Utils.TranslateScreenReaderExtension { Text = text }).ProvideValue(null);
        }
    }
}
