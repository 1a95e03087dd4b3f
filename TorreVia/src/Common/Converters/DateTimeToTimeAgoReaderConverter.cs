/*
 * Builds the same relative-time ladder as the on-screen time-ago converter, but with screen-reader
 * wording. Each phrase is a count, a unit word and a separate Ago word, all from
 * ScreenReaderLanguageResources. The just-now and yesterday rungs still come from
 * LanguageResources. Thresholds use the absolute gap in seconds between now in UTC and the bound
 * DateTime, and the first matching rung wins. ConvertBack is not supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorreVia.Common.Converters
{
    /// <summary>
    /// Converts a DateTime into a string representing how long ago that was, for example "3 minutes ago".
    /// </summary>
    public class DateTimeToTimeAgoReaderConverter : IValueConverter
    {
        /// <summary>
        /// Unit sizes in seconds; MONTH is a flat 30 days.
        /// </summary>
        private const int SECOND = 1;
        private const int MINUTE = 60;
        private const int HOUR = 60 * MINUTE;
        private const int DAY = 24 * HOUR;
        private const int MONTH = 30 * DAY;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var dateTime = (DateTime)value;
            var ts = new TimeSpan(DateTime.UtcNow.Ticks - dateTime.Ticks);
            double delta = Math.Abs(ts.TotalSeconds);

            if (delta < 2 * MINUTE)
                return Resx.LanguageResources.JustNow;

            if (delta < 60 * MINUTE)
                return $"{ts.Minutes.ToString()} {Resx.ScreenReaderLanguageResources.Minutes} {Resx.ScreenReaderLanguageResources.Ago}";

            if (delta < 120 * MINUTE)
                return $"{"1"} {Resx.ScreenReaderLanguageResources.Hour} {Resx.ScreenReaderLanguageResources.Ago}";

            if (delta < 24 * HOUR)
                return $"{ts.Hours.ToString()} {Resx.ScreenReaderLanguageResources.Hours} {Resx.ScreenReaderLanguageResources.Ago}";

            if (delta < 48 * HOUR)
                return Resx.LanguageResources.Yesterday;

            // Only gaps strictly between 6 and 8, 13 and 15, or 20 and 22 days get a week phrase.
            // Other gaps under 30 days fall through to a day count.
            if (delta > 6 * 24 * HOUR && delta < 8 * 24 * HOUR)
                return $"{"1"} {Resx.ScreenReaderLanguageResources.Week} {Resx.ScreenReaderLanguageResources.Ago}";

            if (delta > 13 * 24 * HOUR && delta < 15 * 24 * HOUR)
                return $"{"2"} {Resx.ScreenReaderLanguageResources.Weeks} {Resx.ScreenReaderLanguageResources.Ago}";

            if (delta > 20 * 24 * HOUR && delta < 22 * 24 * HOUR)
                return $"{"3"} {Resx.ScreenReaderLanguageResources.Weeks} {Resx.ScreenReaderLanguageResources.Ago}";

            if (delta < 30 * DAY)
                return $"{ts.Days} {Resx.ScreenReaderLanguageResources.Days} {Resx.ScreenReaderLanguageResources.Ago}";

            if (delta < 12 * MONTH)
            {
                int months = (int)Math.Floor((double)ts.Days / 30);
                // Example: 75 days floors to 2 months and uses the plural Months word. A count of
                // 1 or less uses the singular Month word.
                return months <= 1 ? $"{1} {Resx.ScreenReaderLanguageResources.Month} {Resx.ScreenReaderLanguageResources.Ago}" : $"{months} {Resx.ScreenReaderLanguageResources.Months} {Resx.ScreenReaderLanguageResources.Ago}";
            }
            else
            {
                int years = (int)Math.Floor((double)ts.Days / 365);
                return years <= 1 ? $"{"1"} {Resx.ScreenReaderLanguageResources.Year} {Resx.ScreenReaderLanguageResources.Ago}" : $"{years} {Resx.ScreenReaderLanguageResources.Years} {Resx.ScreenReaderLanguageResources.Ago}";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
