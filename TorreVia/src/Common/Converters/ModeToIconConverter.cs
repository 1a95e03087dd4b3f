/*
 * Builds an icon resource name for a zone's current mode, in the form mode_kind_sizepx. The bound
 * value must be a DirectZoneSetting. The size comes from the converter parameter, or 18 when there
 * is none. Fixed modes are grouped into away, comfort, eco and off ranges, while mode 0 takes the
 * kind from the current schedule period. ConvertBack is not supported.
 */
using System;
using System.Globalization;
using TorreVia.Model;
using Xamarin.Forms;

namespace TorreVia.Common.Converters
{
    public class ModeToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var zoneSetting = (DirectZoneSetting)value;
            string iconSize = "18";
            if (parameter != null)
            {
                iconSize = parameter.ToString();
            }

            switch (zoneSetting.CurrentMode)
            {
                // Mode 0 follows the schedule: period modes 0 to 3 map to away, eco, comfort and
                // off. A missing schedule or period, or any other period mode, leaves an empty
                // name.
                case 0:
                    var period = zoneSetting.DirectSchedule?.CurrentPeriod;
                    string modeString = string.Empty;
                    if (period != null)
                    {
                        switch (period.Mode)
                        {
                            case 0:
                                modeString = "mode_away_" + iconSize + "px";
                                break;
                            case 1:
                                modeString = "mode_eco_" + iconSize + "px";
                                break;
                            case 2:
                                modeString = "mode_comfort_" + iconSize + "px";
                                break;
                            case 3:
                                modeString = "mode_off_" + iconSize + "px";
                                break;
                        }
                    }
                    return modeString;
                case 1:
                case 2:
                case 3:
                    return "mode_away_" + iconSize + "px";
                // Example: CurrentMode 5 with parameter 24 gives mode_comfort_24px. Modes 10, 11
                // and values above 14 fall to the default and give an empty string.
                case 4:
                case 5:
                case 6:
                    return "mode_comfort_" + iconSize + "px";
                case 7:
                case 8:
                case 9:
                    return "mode_eco_" + iconSize + "px";
                case 12:
                case 13:
                case 14:
                    return "mode_off_" + iconSize + "px";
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
