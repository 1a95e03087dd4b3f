/*
 * Turns a test result flag into screen-reader text. The bound value must be a boxed bool: true
 * gives TestFailed and false gives TestPassed. ConvertBack is not supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorreVia.Common.Converters
{
    public class ErrorToHelpTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var error = (bool)value;

            if (error)
            {
                return Resx.ScreenReaderLanguageResources.TestFailed;
            }
            else
            {
                return Resx.ScreenReaderLanguageResources.TestPassed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
