/*
 * Turns a bool binding into spoken text by joining the binding parameter and the localized on or
 * off word, while any non-bool value, null included, is passed back unchanged.
 */
using TorreVia.Resx;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorreVia.Common.Converters
{
    /// <summary>
    /// Appends the localized on or off word to the parameter text, for example "Heating On".
    /// </summary>
    public class BooleanToVoiceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                if ((bool)value)
                {
                    // A null parameter formats as an empty string, so the result starts with a
                    // space before the word.
                    return string.Format("{0} {1}", parameter, ScreenReaderLanguageResources.On);
                }
                else
                {
                    return string.Format("{0} {1}", parameter, ScreenReaderLanguageResources.Off);
                }
            }
            else
                return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings work; writing back throws.
            throw new NotImplementedException();
        }
    }
}
