using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorreVia.Common.Converters
{
    /// <summary>
    /// The bars icon of a Wi-Fi network from its signal level in dBm (-50 is strong, -90 weak).
    /// </summary>
    public class SignalStrengthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var level = value is int dbm ? dbm : int.MinValue;
            if (level >= -60)
                return ImageSource.FromFile("wifi_4_bar_lock_24px");
            if (level >= -75)
                return ImageSource.FromFile("wifi_3_bar_lock_24px");
            return ImageSource.FromFile("wifi_1_bar_lock_24px");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
