using System;
using System.Globalization;
using TorreVia.Model;
using Xamarin.Forms;

namespace TorreVia.Common.Converters
{
    /// <summary>
    /// Maps a zone's mode to the temperature it heats to, such as "21°": the comfort or eco set
    /// point, 7° in away. Off and unknown modes give an empty string.
    /// </summary>
    public class ModeToTempStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DirectZoneSetting zoneSetting))
                return string.Empty;

            int temperature;
            switch (zoneSetting.CurrentMode)
            {
                // Mode 0 follows the current schedule period: 0 away, 1 eco, 2 comfort, 3 off.
                case 0:
                    switch (zoneSetting.DirectSchedule?.CurrentPeriod?.Mode)
                    {
                        case 0:
                            temperature = 7;
                            break;
                        case 1:
                            temperature = zoneSetting.EcoTemp;
                            break;
                        case 2:
                            temperature = zoneSetting.ComfortTemp;
                            break;
                        default:
                            return string.Empty;
                    }
                    break;
                case 1:
                case 2:
                case 3:
                    temperature = 7;
                    break;
                case 4:
                case 5:
                case 6:
                    temperature = zoneSetting.ComfortTemp;
                    break;
                case 7:
                case 8:
                case 9:
                    temperature = zoneSetting.EcoTemp;
                    break;
                default:
                    return string.Empty;
            }

            return $"{temperature}°";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
