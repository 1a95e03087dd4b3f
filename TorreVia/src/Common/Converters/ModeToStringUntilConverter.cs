/*
 * Builds a mode label with an optional until suffix from two bindings: the zone setting and a
 * date-time string. The mode word is picked and recased as in the single-value mode converter,
 * with fixed ranges for away, comfort, eco and off, and mode 0 read from the current schedule
 * period. When the second value parses as a DateTime, the lowercase until text is appended after a
 * space. The parsed date itself is not put into the text. ConvertBack is not supported.
 */
using TorreVia.Model;
using TorreVia.Resx;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorreVia.Common.Converters
{
    public class ModeToStringUntilConverter : IMultiValueConverter
    {
        /// <summary>
        /// If true, the returned string will have an uppercase first letter.
        /// </summary>
        public bool Capitalise { get; set; }

        /// <summary>
        /// If true, the returned string will be in all caps.
        /// </summary>
        public bool AllCaps { get; set; }

        /// <summary>
        /// Needs at least two values. If the first is not a DirectZoneSetting or the second is not
        /// a string (including null), the first value is returned unchanged.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] is TorreVia.Model.DirectZoneSetting zoneSetting && values[1] is string dateTimeString)
            {
                switch (zoneSetting.CurrentMode)
                {
                    // Period modes are ordered 0 away, 1 eco, 2 comfort, 3 off, unlike the
                    // CurrentMode ranges. A missing schedule or period, or an unknown period mode,
                    // gives an empty word, so a parsable date then yields only a space and the
                    // until text.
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
                        var returnString1 = AllCaps ? scheduleString.ToUpper() : scheduleString;
                        // Capitalise overrides AllCaps and only raises the first letter; the
                        // length check guards the empty word.
                        var toReturn = Capitalise && scheduleString.Length > 0 ? scheduleString[0].ToString().ToUpper() + scheduleString.Substring(1, scheduleString.Length - 1) : returnString1;
                        // DateTime.TryParse uses the current culture, so the suffix appears only
                        // when the string matches that culture's formats. Example: with Capitalise
                        // on and a parsable date, period mode 1 gives the eco word with a capital
                        // first letter, a space and the until text.
                        if (DateTime.TryParse(values[1].ToString(), out DateTime dt))
                        {
                            return string.Format("{0} {1}", toReturn, Resx.LanguageResources.UntilLowercase);
                        }
                        return toReturn;
                    case 1:
                    case 2:
                    case 3:
                        var returnString2 = AllCaps ? Resx.LanguageResources.away.ToUpper() : Resx.LanguageResources.away;
                        // Capitalise indexes the resource's first character with no length check
                        // here, so the resource must be non-empty.
                        var toReturn2 = Capitalise ? Resx.LanguageResources.away[0].ToString().ToUpper() + Resx.LanguageResources.away.Substring(1, Resx.LanguageResources.away.Length - 1) : returnString2;
                        // Each fixed range repeats the same steps: pick the word, recase it, then
                        // append the until text only when the second value parses as a date.
                        if (DateTime.TryParse(values[1].ToString(), out DateTime dt2))
                        {
                            return string.Format("{0} {1}", toReturn2, Resx.LanguageResources.UntilLowercase);
                        }
                        return toReturn2;
                    case 4:
                    case 5:
                    case 6:
                        var returnString3 = AllCaps ? Resx.LanguageResources.comfort.ToUpper() : Resx.LanguageResources.comfort;
                        var toReturn3 = Capitalise ? Resx.LanguageResources.comfort[0].ToString().ToUpper() + Resx.LanguageResources.comfort.Substring(1, Resx.LanguageResources.comfort.Length - 1) : returnString3;
                        if (DateTime.TryParse(values[1].ToString(), out DateTime dt3))
                        {
                            return string.Format("{0} {1}", toReturn3, Resx.LanguageResources.UntilLowercase);
                        }
                        return toReturn3;
                    case 7:
                    case 8:
                    case 9:
                        var returnString4 = AllCaps ? Resx.LanguageResources.eco.ToUpper() : Resx.LanguageResources.eco;
                        var toReturn4 = Capitalise ? Resx.LanguageResources.eco[0].ToString().ToUpper() + Resx.LanguageResources.eco.Substring(1, Resx.LanguageResources.eco.Length - 1) : returnString4;
                        if (DateTime.TryParse(values[1].ToString(), out DateTime dt4))
                        {
                            return string.Format("{0} {1}", toReturn4, Resx.LanguageResources.UntilLowercase);
                        }
                        return toReturn4;
                    case 12:
                    case 13:
                    case 14:
                        var returnString5 = AllCaps ? Resx.LanguageResources.off.ToUpper() : Resx.LanguageResources.off;
                        var toReturn5 = Capitalise ? Resx.LanguageResources.off[0].ToString().ToUpper() + Resx.LanguageResources.off.Substring(1, Resx.LanguageResources.off.Length - 1) : returnString5;
                        if (DateTime.TryParse(values[1].ToString(), out DateTime dt5))
                        {
                            return string.Format("{0} {1}", toReturn5, Resx.LanguageResources.UntilLowercase);
                        }
                        return toReturn5;
                    default:
                        // Modes 10, 11 and anything outside 0 to 14 give an empty string with no
                        // suffix, whatever the date.
                        return string.Empty;
                }
            }
            else
                return values[0];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
