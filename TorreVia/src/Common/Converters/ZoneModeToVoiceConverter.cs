using System;
using System.Globalization;
using TorreVia.Model;
using TorreVia.Resx;
using Xamarin.Forms;

namespace TorreVia.Common.Converters
{
    /// <summary>
    /// Maps a zone's mode to the screen reader's name of it, such as "eco mode". Mode 0 is read as
    /// the current schedule period's mode. Unknown modes give an empty string.
    /// </summary>
    public class ZoneModeToVoiceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DirectZoneSetting zoneSetting))
                return string.Empty;

            switch (zoneSetting.CurrentMode)
            {
                // The schedule period modes are 0 away, 1 eco, 2 comfort, 3 off.
                case 0:
                    switch (zoneSetting.DirectSchedule?.CurrentPeriod?.Mode)
                    {
                        case 0:
                            return ScreenReaderLanguageResources.AwayMode;
                        case 1:
                            return ScreenReaderLanguageResources.EcoMode;
                        case 2:
                            return ScreenReaderLanguageResources.ConfortMode;
                        case 3:
                            return ScreenReaderLanguageResources.OffMode;
                        default:
                            return string.Empty;
                    }
                case 1:
                case 2:
                case 3:
                    return ScreenReaderLanguageResources.AwayMode;
                case 4:
                case 5:
                case 6:
                    return ScreenReaderLanguageResources.ConfortMode;
                case 7:
                case 8:
                case 9:
                    return ScreenReaderLanguageResources.EcoMode;
                case 12:
                case 13:
                case 14:
                    return ScreenReaderLanguageResources.OffMode;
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
