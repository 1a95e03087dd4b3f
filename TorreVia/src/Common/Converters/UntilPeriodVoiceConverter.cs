using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorreVia.Common.Converters
{
    /// <summary>
    /// Reads when the zone's mode next changes: the parameter (the "Until" text) and the time, such
    /// as "Until 17:30". No time gives an empty string.
    /// </summary>
    public class UntilPeriodVoiceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string nextPeriod) || string.IsNullOrEmpty(nextPeriod))
                return string.Empty;

            return $"{parameter} {nextPeriod}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
