/*
 * Formats dates and times using the device culture from ILocalize and the 12- or 24-hour setting
 * from ITimezone. Both culture-based methods take a culture pattern and remove the weekday. They
 * also replace "MMMM" with "MMM", so month names come out abbreviated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TorreVia.Common.DependancyService;
using MobileControls.Common.DependancyService;
using Xamarin.Forms;

namespace TorreVia.Common.Utils
{
    public static class DateTimeExtensions
    {
        public static string ToCurrentCultureString(this DateTime dateTime)
        {
            var ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
            // Unlike the markup extension, this also strips a bare "dddd", so no weekday token
            // survives.
            return dateTime.ToString(Regex.Replace(ci.DateTimeFormat.LongDatePattern, @"dddd,?/,?\s*dddd,?/", string.Empty).Replace("MMMM", "MMM")
                                           .Replace("dddd,", string.Empty)
                                           .Replace("dddd", string.Empty));
        }

        public static string ToCurrentCultureWithTimeString(this DateTime dateTime)
        {
            var ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
         
            // Works from the full date-and-time pattern, drops seconds, then forces the hour style
            // to match the device clock. For example, "dddd, MMMM d, yyyy h:mm:ss tt" on a 24-hour
            // device becomes "dddd, MMMM d, yyyy HH:mm " before the weekday and month rewrite.
            var pattern = ci.DateTimeFormat.FullDateTimePattern;
            pattern = pattern.Replace(":ss", string.Empty);
            if (!Is24HourClock())
            {
                pattern = pattern.Replace('H', 'h');
                if (!pattern.Contains("tt"))
                {
                    var charList = pattern.ToCharArray().ToList();
                    // Adds " tt" so a 12-hour pattern that had no AM/PM designator still shows
                    // one.
                    charList.AddRange(new[] { ' ', 't', 't' });
                    pattern = new string(charList.ToArray());
                }
            }
            else
            {
                pattern = pattern.Replace('h', 'H');
                // Pads the hour to two digits only where it directly follows the year and a space.
                pattern = pattern.Replace("y H:", "y HH:");
                pattern = pattern.Replace("tt", string.Empty);
            }

            var nonDayPattern = Regex.Replace(pattern, @"dddd,?/,?\s*dddd,?/", string.Empty).Replace("MMMM", "MMM")
                                           .Replace("dddd,", string.Empty)
                                           .Replace("dddd", string.Empty);
            
            return dateTime.ToString(nonDayPattern);
        }

        public static string ToDeviceFormatString(this TimeSpan time)
        {
            var timezone = DependencyService.Get<ITimezone>();
            if (timezone.Is24Hour())
                return new DateTime(time.Ticks).ToString("HH:mm");

            else return new DateTime(time.Ticks).ToString("h:mm tt");
        }

        public static bool Is24HourClock()
        {
            return DependencyService.Get<ITimezone>().Is24Hour();
        }
    }
}
