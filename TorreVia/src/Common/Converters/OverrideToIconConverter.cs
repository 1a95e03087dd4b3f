using System;
using System.Globalization;
using TorreVia.Model;
using Xamarin.Forms;

namespace TorreVia.Common.Converters
{
    /// <summary>
    /// Maps a zone's mode to the icon of what sets it: the schedule (mode 0) or an override (1 to
    /// 9, 12 to 14). Other modes give no icon.
    /// </summary>
    public class OverrideToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DirectZoneSetting zoneSetting))
                return null;

            switch (zoneSetting.CurrentMode)
            {
                case 0:
                    return "schedule_18px";
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                case 12:
                case 13:
                case 14:
                    return "override_18px";
                default:
                    return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
