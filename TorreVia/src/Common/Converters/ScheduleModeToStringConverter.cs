using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorreVia.Common.Converters
{
    /// <summary>
    /// Gives a schedule period's mode (0 away, 1 eco, 2 comfort, 3 off) as its text. A parameter is
    /// appended to it, for example "eco Mode" for the screen reader.
    /// </summary>
    public class ScheduleModeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // An unknown mode gives an empty text.
            Constants.Constants.ShortToModeText.TryGetValue(System.Convert.ToInt16(value), out string mode);
            return parameter == null ? mode ?? string.Empty : $"{mode} {parameter}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
