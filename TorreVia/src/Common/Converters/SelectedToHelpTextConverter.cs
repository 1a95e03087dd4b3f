using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorreVia.Common.Converters
{
    /// <summary>
    /// Spoken hint of a selectable row: "Selected" when selected, else the double-tap prompt.
    /// </summary>
    public class SelectedToHelpTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool selected && selected
                ? Resx.LanguageResources.Selected
                : Resx.ScreenReaderLanguageResources.DoubleTapToSelect;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
