/*
 * Turns an EWifiFrequency value into one of two label texts, which are set through properties
 * rather than written in code.
 */
using System;
using System.Globalization;
using TorreVia.Common.Constants;
using Xamarin.Forms;

namespace TorreVia.Common.Converters
{
    /// <summary>
    /// The band label of a Wi-Fi network ("2.4 GHz", "5 GHz"); empty when the band is unknown.
    /// </summary>
    public class WifiFrequencyConverter : IValueConverter
    {
        public string FrequencyTwoG { get; set; }
        public string FrequencyFiveG { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The as-cast gives null for null or for any other type, and that null falls to the
            // empty default. A property left unset returns null for its band.
            switch (value as EWifiFrequency?)
            {
                case EWifiFrequency.TwoG:
                    return FrequencyTwoG;
                case EWifiFrequency.FiveG:
                    return FrequencyFiveG;
                default:
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
