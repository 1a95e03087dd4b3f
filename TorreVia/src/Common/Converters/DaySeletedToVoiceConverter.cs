/*
 * Maps a numeric day id to spoken weekday text. The id is converted to a 16-bit integer and looked
 * up in the shared ShortToWeekDayText table. ConvertBack is not supported.
 */
using Newtonsoft.Json.Converters;
using System;
using Xamarin.Forms;

namespace TorreVia.Common.Converters
{
    public class DaySeletedToVoiceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var dayId = System.Convert.ToInt16(value);

            return Constants.Constants.ShortToWeekDayText[dayId];
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
