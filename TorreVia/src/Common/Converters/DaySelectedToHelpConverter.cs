/*
 * Gives screen-reader help for a selectable day. The bound value and the converter parameter are
 * both converted to int. A match returns the CurrentSelection text, and any other value returns
 * DoubleTapToSelect. ConvertBack is not supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorreVia.Common.Converters
{
    public class DaySelectedToHelpConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var selectibleId = System.Convert.ToInt32(value);
            var selectedId = System.Convert.ToInt32(parameter);

            if (selectibleId == selectedId)
            {
                return Resx.ScreenReaderLanguageResources.CurrentSelection;
            }
            else
            {
                return Resx.ScreenReaderLanguageResources.DoubleTapToSelect;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
