/*
 * Picks a text colour string for accessibility mode. The bound value must be a boxed bool: true
 * gives one hex colour string and false gives the other. The unboxing cast throws if the value is
 * null or not a bool. ConvertBack is not supported.
 */
using TorreVia.Common.Constants;
using TorreVia.ViewModels;
using TorreVia.Views;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorreVia.Common.Converters
{
    public class AccessibilityToTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool voiceAccessEnabled = (bool)value;
            if (voiceAccessEnabled)
            {
                return "#253241";
            }
            else
            {
                return "#72246C";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
