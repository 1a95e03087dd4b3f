/*
 * Numeric keypad view that turns taps into command calls. Parent views bind NumberInputCommand,
 * DoneCommand and DeleteCommand, and the tap handlers invoke whichever one matches the tapped key,
 * if it is set. ButtonHeight and DoneEnabled are bindable properties whose change callbacks
 * restyle the named elements numberGrid and doneButton. Those elements therefore have to exist
 * before either property changes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TorreVia.Common.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;

namespace TorreVia.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Keyboard : ContentView
    {
        /// <summary>
        /// The change callback resizes the keys whenever the value changes, including through
        /// bindings, which call SetValue directly and never pass through the CLR setter below.
        /// </summary>
        public static readonly BindableProperty ButtonHeightProperty = BindableProperty.Create(nameof(ButtonHeight), typeof(int), typeof(Keyboard), 75, BindingMode.TwoWay, null, ButtonHeightChanged);
        /// <summary>
        /// Defaults to true, but DoneChanged runs only when the value actually changes, so the
        /// button's starting enabled state and fill come from its markup.
        /// </summary>
        public static readonly BindableProperty DoneEnabledProperty = BindableProperty.Create(nameof(DoneEnabled), typeof(bool), typeof(Keyboard), true, BindingMode.TwoWay, null, DoneChanged);
        public static readonly BindableProperty NumberInputCommandProperty = BindableProperty.Create(nameof(NumberInputCommand), typeof(Command<int>), typeof(Keyboard), null, BindingMode.TwoWay);
        public static readonly BindableProperty DoneCommandProperty = BindableProperty.Create(nameof(DoneCommand), typeof(ICommand), typeof(Keyboard), null, BindingMode.TwoWay);
        public static readonly BindableProperty DeleteCommandProperty = BindableProperty.Create(nameof(DeleteCommand), typeof(ICommand), typeof(Keyboard), null, BindingMode.TwoWay);

        public int ButtonHeight
        {
            get => (int)GetValue(ButtonHeightProperty);
            set
            {
                // Returning on an equal value skips SetValue, so neither the change callback nor
                // the extra notification fires.
                if ((int)GetValue(ButtonHeightProperty) == value)
                    return;
                SetValue(ButtonHeightProperty, value);
                OnPropertyChanged(nameof(ButtonHeight));
            }
        }

        /// <summary>
        /// Every key (a round Ellipse, 75 by default) takes the new height as its size.
        /// </summary>
        private static void ButtonHeightChanged(BindableObject bindable, object oldValue, object newValue)
        {
            foreach (var key in ((Keyboard)bindable).numberGrid.Children.OfType<Ellipse>())
            {
                key.HeightRequest = key.WidthRequest = (int)newValue;
            }
        }

        private static void DoneChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var ct = (Keyboard)bindable;
            ct.doneButton.IsEnabled = (bool)newValue;
            // The fill switches between two fixed colours so the enabled state is visible as well
            // as enforced.
            if ((bool)newValue)
                ct.doneButton.Fill = new SolidColorBrush(Color.FromHex("#4A5AED"));
            else
                ct.doneButton.Fill = new SolidColorBrush(Color.FromHex("#9B9B9B"));
        }

        public bool DoneEnabled
        {
            get => (bool)GetValue(DoneEnabledProperty);
            set
            {
                if ((bool)GetValue(DoneEnabledProperty) == value)
                    return;
                SetValue(DoneEnabledProperty, value);
                OnPropertyChanged(nameof(DoneEnabled));
            }
        }

        public Command<int> NumberInputCommand
        {
            get => (Command<int>)GetValue(NumberInputCommandProperty);
            set
            {
                if (Equals(GetValue(NumberInputCommandProperty), value))
                    return;
                SetValue(NumberInputCommandProperty, value);
                OnPropertyChanged(nameof(NumberInputCommand));
            }
        }

        public ICommand DoneCommand
        {
            get => (ICommand)GetValue(DoneCommandProperty);
            set
            {
                if (Equals(GetValue(DoneCommandProperty), value))
                    return;
                SetValue(DoneCommandProperty, value);
                OnPropertyChanged(nameof(DoneCommand));
            }
        }

        public ICommand DeleteCommand
        {
            get => (ICommand)GetValue(DeleteCommandProperty);
            set
            {
                if (Equals(GetValue(DeleteCommandProperty), value))
                    return;
                SetValue(DeleteCommandProperty, value);
                OnPropertyChanged(nameof(DeleteCommand));
            }
        }

        public Keyboard()
        {
            // This creates numberGrid and doneButton, which both property callbacks dereference.
            InitializeComponent();
        }

        private async void Number_Tapped(object sender, EventArgs e)
        {
            // Only Ellipse keys are handled, and the digit for a key is the Label placed in the
            // same grid row and column.
            if (!(sender is Ellipse el))
                return;
            var column = Grid.GetColumn(el);
            var row = Grid.GetRow(el);
            var child = numberGrid.Children.Where(x => Grid.GetRow(x) == row && Grid.GetColumn(x) == column);
            var label = (Label)child.FirstOrDefault(x => x is Label);
            // The label text must parse as an integer, so a key whose label reads "7" passes 7 to
            // the command.
            NumberInputCommand?.Execute(int.Parse(label.Text));
            // Gives brief press feedback: the key turns white for 250 ms, then goes back to its
            // resting fill. The command has already run by then, and the await blocks nothing.
            el.Fill = new SolidColorBrush(Color.White);
            await Task.Delay(250);
            el.Fill = new SolidColorBrush(Color.FromHex("#F2F2F6"));
        }

        private void Done_Tapped(object sender, EventArgs e)
        {
            // Done and Delete pass no parameter, and with no command bound a tap does nothing.
            DoneCommand?.Execute(null);
        }

        private void Delete_Tapped(object sender, EventArgs e)
        {
            DeleteCommand?.Execute(null);
        }
    }
}
