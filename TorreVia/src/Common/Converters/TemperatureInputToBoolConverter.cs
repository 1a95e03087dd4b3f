using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorreVia.Common.Converters
{
    /// <summary>
    /// True when the typed temperature is a number (the keyboard's Done key is enabled then);
    /// the placeholder "__" gives false.
    /// </summary>
    public class TemperatureInputToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return short.TryParse(value?.ToString(), out _);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
