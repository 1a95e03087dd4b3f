// Stands in for Xamarin.CommunityToolkit's TouchEffect (assembly Xamarin.CommunityToolkit): attached
// properties that make any view touchable. A tap runs Command(CommandParameter), a long press runs
// LongPressCommand(LongPressCommandParameter). Touches come from the phone: TouchEffect.Tap/LongPress, and a
// tap recognizer that is added to a view once it gets a Command. The pressed look (opacity, scale, colour,
// easing, native animation) is kept as set.
using System.Windows.Input;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Effects")]

namespace Xamarin.CommunityToolkit.Effects
{
    public static class TouchEffect
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(TouchEffect), null, propertyChanged: OnCommandChanged);
        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.CreateAttached("CommandParameter", typeof(object), typeof(TouchEffect), null);
        public static readonly BindableProperty LongPressCommandProperty =
            BindableProperty.CreateAttached("LongPressCommand", typeof(ICommand), typeof(TouchEffect), null);
        public static readonly BindableProperty LongPressCommandParameterProperty =
            BindableProperty.CreateAttached("LongPressCommandParameter", typeof(object), typeof(TouchEffect), null);
        public static readonly BindableProperty LongPressDurationProperty =
            BindableProperty.CreateAttached("LongPressDuration", typeof(int), typeof(TouchEffect), 500);
        public static readonly BindableProperty NativeAnimationProperty =
            BindableProperty.CreateAttached("NativeAnimation", typeof(bool), typeof(TouchEffect), false);
        public static readonly BindableProperty PressedOpacityProperty =
            BindableProperty.CreateAttached("PressedOpacity", typeof(double), typeof(TouchEffect), 1d);
        public static readonly BindableProperty PressedScaleProperty =
            BindableProperty.CreateAttached("PressedScale", typeof(double), typeof(TouchEffect), 1d);
        public static readonly BindableProperty PressedBackgroundColorProperty =
            BindableProperty.CreateAttached("PressedBackgroundColor", typeof(Color), typeof(TouchEffect), Color.Default);
        public static readonly BindableProperty AnimationEasingProperty =
            BindableProperty.CreateAttached("AnimationEasing", typeof(Easing), typeof(TouchEffect), null);

        public static bool GetNativeAnimation(BindableObject bindable) => (bool)bindable.GetValue(NativeAnimationProperty);

        public static void SetNativeAnimation(BindableObject bindable, bool value) => bindable.SetValue(NativeAnimationProperty, value);

        /// <summary>A tap on the element: runs its Command with its CommandParameter.</summary>
        public static void Tap(BindableObject element) =>
            Run(element, (ICommand)element.GetValue(CommandProperty), element.GetValue(CommandParameterProperty));

        /// <summary>A press held for LongPressDuration: runs its LongPressCommand with its parameter.</summary>
        public static void LongPress(BindableObject element) =>
            Run(element, (ICommand)element.GetValue(LongPressCommandProperty), element.GetValue(LongPressCommandParameterProperty));

        static void Run(BindableObject element, ICommand command, object parameter)
        {
            if (element is VisualElement visual && !visual.IsEnabled)
                return;
            if (command != null && command.CanExecute(parameter))
                command.Execute(parameter);
        }

        static void OnCommandChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue == null || !(bindable is View view) || view.GetValue(TapRecognizerProperty) != null)
                return;
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => Tap(view);
            view.SetValue(TapRecognizerProperty, tap);
            view.GestureRecognizers.Add(tap);
        }

        // The recognizer this effect added to a view, so it is added once.
        static readonly BindableProperty TapRecognizerProperty =
            BindableProperty.CreateAttached("TapRecognizer", typeof(TapGestureRecognizer), typeof(TouchEffect), null);
    }
}
