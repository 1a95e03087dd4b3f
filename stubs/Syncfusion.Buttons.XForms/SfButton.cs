// Stands in for Syncfusion's SfButton (assembly Syncfusion.Buttons.XForms): a button whose face is any view
// (Content) or, without one, its Text. A tap (SendClicked, which its own TapGestureRecognizer also calls)
// raises Clicked and runs Command with CommandParameter when the button is enabled and the command can run.
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class SfButton : ContentView, IButtonController
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(SfButton));
        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(SfButton));
        /// <summary>
        /// CornerRadius, BorderColor and BorderWidth are only stored. This stub draws no border and
        /// rounds no corners, unlike Syncfusion's SfButton, which paints them around its face.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(Thickness), typeof(SfButton), default(Thickness));
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(SfButton), Color.Default);
        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(SfButton), 0d);
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(SfButton), null, propertyChanged: OnFaceChanged);
        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfButton), Color.Default, propertyChanged: OnFaceChanged);
        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(double), typeof(SfButton), -1d, propertyChanged: OnFaceChanged);
        public static readonly BindableProperty FontFamilyProperty =
            BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(SfButton), null, propertyChanged: OnFaceChanged);
        public static readonly BindableProperty FontAttributesProperty =
            BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(SfButton), FontAttributes.None, propertyChanged: OnFaceChanged);

        Label textLabel;

        public event EventHandler Clicked;

        public SfButton()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => SendClicked();
            GestureRecognizers.Add(tap);
        }

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public Thickness CornerRadius { get => (Thickness)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }

        /// <summary>The tap: raises Clicked and runs Command(CommandParameter) if it can execute.</summary>
        public void SendClicked()
        {
            if (!IsEnabled)
                return;
            Clicked?.Invoke(this, EventArgs.Empty);
            var command = Command;
            var parameter = CommandParameter;
            if (command != null && command.CanExecute(parameter))
                command.Execute(parameter);
        }

        void IButtonController.SendPressed() { }

        void IButtonController.SendReleased() { }

        static void OnFaceChanged(BindableObject bindable, object oldValue, object newValue) => ((SfButton)bindable).UpdateTextFace();

        // Text is shown only while the button has no Content of its own.
        void UpdateTextFace()
        {
            if (Content != null && Content != textLabel)
                return;
            if (textLabel == null)
            {
                if (Text == null)
                    return;
                textLabel = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
            }
            textLabel.Text = Text;
            textLabel.TextColor = TextColor;
            textLabel.FontFamily = FontFamily;
            textLabel.FontAttributes = FontAttributes;
            if (FontSize > 0)
                textLabel.FontSize = FontSize;
            Content = textLabel;
        }
    }
}
