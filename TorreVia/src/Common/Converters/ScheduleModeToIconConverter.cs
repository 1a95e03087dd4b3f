using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorreVia.Common.Converters
{
    /// <summary>
    /// Maps a schedule period's mode (0 away, 1 eco, 2 comfort, 3 off) to its icon, such as
    /// "mode_eco_24px". Any other mode gives no icon.
    /// </summary>
    public class ScheduleModeToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (System.Convert.ToInt16(value))
            {
                case 0:
                    return "mode_away_24px";
                case 1:
                    return "mode_eco_24px";
                case 2:
                    return "mode_comfort_24px";
                case 3:
                    return "mode_off_24px";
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
