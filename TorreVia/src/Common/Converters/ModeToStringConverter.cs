/*
 * Gives the localised word for a zone's current mode from LanguageResources, optionally recased.
 * Fixed modes fall into away (1 to 3), comfort (4 to 6), eco (7 to 9) and off (12 to 14). Mode 0
 * reads the mode of the schedule's current period, and any other mode gives an empty string.
 * ConvertBack is not supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorreVia.Common.Converters
{
    /// <summary>
    /// Returns a string depending on the mode of a DirectZoneSetting.
    /// </summary>
    public class ModeToStringConverter : IValueConverter
    {
        /// <summary>
        /// If true, the returned string will have an uppercase first letter.
        /// </summary>
        public bool Capitalise { get; set; }

        /// <summary>
        /// If true, the returned string will be in all caps.
        /// </summary>
        public bool AllCaps { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A bound value that is not a DirectZoneSetting, null included, is returned unchanged.
            if (value is TorreVia.Model.DirectZoneSetting zoneSetting)
            {
                switch (zoneSetting.CurrentMode)
                {
                    // Period modes use a different order from CurrentMode: 0 away, 1 eco, 2
                    // comfort, 3 off. A missing schedule or period, or any other period mode,
                    // leaves the string empty.
                    case 0:
                        //If it's unknown we know we are in a schedule
                        Model.DirectSchedulePeriod period = zoneSetting.DirectSchedule?.CurrentPeriod;
                        string scheduleString = string.Empty;
                        if (period != null)
                        {
                            switch (period.Mode)
                            {
                                case 0:
                                    scheduleString = Resx.LanguageResources.away;
                                    break;
                                case 1:
                                    scheduleString = Resx.LanguageResources.eco;
                                    break;
                                case 2:
                                    scheduleString = Resx.LanguageResources.comfort;
                                    break;
                                case 3:
                                    scheduleString = Resx.LanguageResources.off;
                                    break;
                            }
                        }
                        // AllCaps uppercases with the current culture's casing rules.
                        var returnString1 = AllCaps ? scheduleString.ToUpper() : scheduleString;
                        // Capitalise wins over AllCaps: it raises only the first character and
                        // keeps the rest of the resource text as stored, so both flags together do
                        // not give all caps. The length check keeps an empty schedule string from
                        // being indexed.
                        return Capitalise && scheduleString.Length > 0 ? scheduleString[0].ToString().ToUpper() + scheduleString.Substring(1, scheduleString.Length - 1) : returnString1;
                    case 1:
                    case 2:
                    case 3:
                        var returnString2 = AllCaps ? Resx.LanguageResources.away.ToUpper() : Resx.LanguageResources.away;
                        // Example: if the away text were away, Capitalise gives Away and AllCaps
                        // alone gives AWAY. These fixed branches index the resource without a
                        // length check, so they need a non-empty resource when Capitalise is set.
                        return Capitalise ? Resx.LanguageResources.away[0].ToString().ToUpper() + Resx.LanguageResources.away.Substring(1, Resx.LanguageResources.away.Length - 1) : returnString2;
                    case 4:
                    case 5:
                    case 6:
                        var returnString3 = AllCaps ? Resx.LanguageResources.comfort.ToUpper() : Resx.LanguageResources.comfort;
                        return Capitalise ? Resx.LanguageResources.comfort[0].ToString().ToUpper() + Resx.LanguageResources.comfort.Substring(1, Resx.LanguageResources.comfort.Length - 1) : returnString3;
                    case 7:
                    case 8:
                    case 9:
                        var returnString4 = AllCaps ? Resx.LanguageResources.eco.ToUpper() : Resx.LanguageResources.eco;
                        return Capitalise ? Resx.LanguageResources.eco[0].ToString().ToUpper() + Resx.LanguageResources.eco.Substring(1, Resx.LanguageResources.eco.Length - 1) : returnString4;
                    case 12:
                    case 13:
                    case 14:
                        var returnString5 = AllCaps ? Resx.LanguageResources.off.ToUpper() : Resx.LanguageResources.off;
                        return Capitalise ? Resx.LanguageResources.off[0].ToString().ToUpper() + Resx.LanguageResources.off.Substring(1, Resx.LanguageResources.off.Length - 1) : returnString5;
                    default:
                        return string.Empty;
                }
            }
            else
                return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
