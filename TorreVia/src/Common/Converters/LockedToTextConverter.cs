using TorreVia.Resx;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorreVia.Common.Converters
{
    /// <summary>
    /// The screen reader's hint for a schedule's period: a locked schedule (a default or read-only
    /// one) can't be edited, any other is edited with a double tap.
    /// </summary>
    public class LockedToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is true ? ScreenReaderLanguageResources.EditingNotPermitted : ScreenReaderLanguageResources.DoubleTapToEdit;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
