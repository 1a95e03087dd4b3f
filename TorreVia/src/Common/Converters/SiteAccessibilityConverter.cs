using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorreVia.Common.Converters
{
    /// <summary>
    /// Spoken text of a value followed by the converter parameter, for example "Kitchen Selected".
    /// FirstConverter, when set, turns the value into text first.
    /// </summary>
    public class SiteAccessibilityConverter : IValueConverter
    {
        public IValueConverter FirstConverter { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = FirstConverter != null ? FirstConverter.Convert(value, typeof(string), null, culture) : value;
            return Join(text, parameter);
        }

        protected virtual string Join(object text, object parameter) => $"{text} {parameter}".Trim();

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// As SiteAccessibilityConverter with the parameter first, for example "Site name Home".
    /// </summary>
    public class SiteAccessibilityInvertConverter : SiteAccessibilityConverter
    {
        protected override string Join(object text, object parameter) => $"{parameter} {text}".Trim();
    }
}
