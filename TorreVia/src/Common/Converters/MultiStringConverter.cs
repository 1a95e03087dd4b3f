using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace TorreVia.Common.Converters
{
    /// <summary>
    /// Makes one sentence of several texts: the values in order, then the parameter, joined by
    /// spaces; empty texts are left out. For example "eco Mode Starts At 07:00 For 2h : Period".
    /// </summary>
    public class MultiStringConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var texts = values.Concat(new[] { parameter }).Select(v => v?.ToString().Trim()).Where(t => !string.IsNullOrEmpty(t));
            return string.Join(" ", texts);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
