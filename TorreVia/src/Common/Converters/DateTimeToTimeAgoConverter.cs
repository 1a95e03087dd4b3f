/*
 * Turns a DateTime into a localised relative-time phrase. It measures the absolute gap in seconds
 * between the current UTC time and the bound value, then walks a ladder of thresholds where the
 * first match wins. Each rung returns a LanguageResources string, with a count in front where one
 * is needed. ConvertBack is not supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorreVia.Common.Converters
{
    /// <summary>
    /// Converts a DateTime into a string representing how long ago that was, for example "3 minutes ago".
    /// </summary>
    public class DateTimeToTimeAgoConverter : IValueConverter
    {
        /// <summary>
        /// Unit sizes in seconds. A month is a flat 30 days, so 12 months is 360 days.
        /// </summary>
        private const int SECOND = 1;
        private const int MINUTE = 60;
        private const int HOUR = 60 * MINUTE;
        private const int DAY = 24 * HOUR;
        private const int MONTH = 30 * DAY;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var dateTime = (DateTime)value;
            // Subtracts raw ticks without looking at the Kind of the bound value. Math.Abs makes
            // the thresholds use the size of the gap whichever side of now it falls.
            var ts = new TimeSpan(DateTime.UtcNow.Ticks - dateTime.Ticks);
            double delta = Math.Abs(ts.TotalSeconds);

            if (delta < 2 * MINUTE)
                return Resx.LanguageResources.JustNow;

            if (delta < 60 * MINUTE)
                return ts.Minutes + " " + Resx.LanguageResources.MinutesAgo;

            if (delta < 120 * MINUTE)
                return "1 " + Resx.LanguageResources.HourAgo;

            if (delta < 24 * HOUR)
                return ts.Hours + " " + Resx.LanguageResources.HoursAgo;

            if (delta < 48 * HOUR)
                return Resx.LanguageResources.Yesterday;

            // The week rungs only cover one-day windows around 7, 14 and 21 days. A gap of 10 days
            // misses them and falls to the days rung below, giving 10 followed by DaysAgo.
            if (delta > 6 * 24 * HOUR && delta < 8 * 24 * HOUR)
                return "1 " + Resx.LanguageResources.WeekAgo;

            if (delta > 13 * 24 * HOUR && delta < 15 * 24 * HOUR)
                return "2 " + Resx.LanguageResources.WeeksAgo;

            if (delta > 20 * 24 * HOUR && delta < 22 * 24 * HOUR)
                return "3 " + Resx.LanguageResources.WeeksAgo;

            if (delta < 30 * DAY)
                return ts.Days + " " + Resx.LanguageResources.DaysAgo;

            if (delta < 12 * MONTH)
            {
                // Whole months come from floor division: 45 days gives 1, shown with the singular
                // MonthAgo text, and 200 days gives 6.
                int months = (int)Math.Floor((double)ts.Days / 30);
                return months <= 1 ? 1 + " " + Resx.LanguageResources.MonthAgo :  months + " " + Resx.LanguageResources.MonthsAgo; 
            }
            else
            {
                // Gaps of 360 to 364 days give 0 years here, and the check below still shows them
                // as one year.
                int years = (int)Math.Floor((double)ts.Days / 365);
                return years <= 1 ? 1 + " " + Resx.LanguageResources.YearAgo :  years + " " + Resx.LanguageResources.YearsAgo;
            }


        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
