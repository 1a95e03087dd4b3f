/*
 * Converts bound values for Xamarin.Forms bindings: it inverts or passes through bools, maps them
 * to pull-to-refresh modes or to chosen objects, parses and formats date and time text, wraps text
 * in an HTML page, and turns statistic chips into labels. CompareValueConverter and the
 * ConvertBack of EnumToTextConverter both go through TextWithEnum.ConvertToText, which picks a
 * unit from the statistic type and the chip type. Many converters cast the value directly, so a
 * value of another type throws InvalidCastException. Several ConvertBack methods repeat the
 * Convert logic instead of reversing it.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using Syncfusion.SfPullToRefresh.XForms;
using Syncfusion.SfGauge.XForms;
using TorreVia.DataStore;
using TorreVia.Domain.Interfaces;
using TorreVia.Service.AppConstants;
using TorreVia.Views.Popups;
using TorreVia.Domain.Resources;
using Xamarin.Forms;
using Prism.Ioc;

namespace TorreVia.Domain.Helpers
{
    #region Converters

    /// <summary>
    /// Builds the display label for a statistic: its description, then the part of gauge.text after
    /// the first '|', then a unit.
    /// </summary>
    public static class TextWithEnum
    {
        /// <summary>
        /// The branches are tested in order, and the first match returns. A value is shown only for
        /// input chips, date chips of TimeUsageInMinutes, or type None. For example,
        /// TemperatureAnimal with an input chip whose text is "t|38.2" gives the description, ":
        /// 38.2 °C".
        /// </summary>
        public static string ConvertToText(StatisticValueType type, CompareValue gauge)
        {
            // When there is no '|', IndexOf returns -1, so Substring(0) yields the whole text; for
            // example, "a|36.5" gives "36.5".
            var pipeIndex = gauge.text.IndexOf('|');

            // Both animal temperature types share the same °C suffix.
            if (gauge.type == StatisticChipType.input &&
                (type == StatisticValueType.TemperatureAnimal || type == StatisticValueType.TemperatureAnimalBlood))
            {
                return $"{type.GetDescription()}: {gauge.text.Substring(pipeIndex + 1)} °C";
            }
            else if (gauge.type == StatisticChipType.input && type == StatisticValueType.TemperatureRaiseAmount)
            {
                // Any '+' signs are removed before the unit is added, so "x|+1.5" is shown as "1.5
                // °C".
                return $"{type.GetDescription()}: {(gauge.text.Substring(pipeIndex + 1)).Replace("+", "")} °C";
            }
            else if (gauge.type == StatisticChipType.input &&
                (type == StatisticValueType.BloodingLoss))
            {
                // For BloodingLoss, "x|120" gives the description, ": 120 ml".
                return $"{type.GetDescription()}: {gauge.text.Substring(pipeIndex + 1)} ml";
            }
            // This is a plain if rather than else if, but each branch above returns, so the chain
            // behaves the same.
            if (gauge.type == StatisticChipType.input &&
                (type == StatisticValueType.MedicationInMgKg))
            {
                return $"{type.GetDescription()}: {gauge.text.Substring(pipeIndex + 1)} mg/kg";
            }
            else if (gauge.type == StatisticChipType.input &&
            (type == StatisticValueType.MedicationInUnits || type == StatisticValueType.MedicationInMl))
            {
                // These medication types get no unit, so the label ends in a trailing space.
                return $"{type.GetDescription()}: {gauge.text.Substring(pipeIndex + 1)} ";
            }
            else if (((gauge.type == StatisticChipType.input || gauge.type == StatisticChipType.date) && type != StatisticValueType.DateTimeTempSubmission && type == StatisticValueType.TimeUsageInMinutes) || (type != StatisticValueType.DateTimeTempSubmission && type == StatisticValueType.None))
            {
                // TimeUsageInMinutes matches on input or date chips, and None matches on any chip
                // type. The DateTimeTempSubmission tests never change which types get here,
                // because each is paired with an equality test on another type.
                return $"{type.GetDescription()}: {gauge.text.Substring(pipeIndex + 1)}";
            }
            else
            {
                // All other combinations show only the description, with no value.
                return $"{type.GetDescription()}";

            }
        }
    }

    /// <summary>
    /// Both directions invert the bool, so a two-way binding stores the opposite of what it shows.
    /// A null value throws NullReferenceException on unboxing.
    /// </summary>
    public class SwipeItemVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Inverts a bool. A non-bool value throws InvalidCastException.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((bool)value == false)
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Same inversion as Convert, so a value converted there and back returns unchanged.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((bool)value == false)
            {
                return true;
            }
            else
                return false;
        }
    }

    /// <summary>
    /// Wraps the bound string in a small page with a fixed text colour and justified body. A null
    /// string gives an empty body.
    /// </summary>
    public class HtmlTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var htmlSource = new HtmlWebViewSource();

            // The value is inserted into the HTML without escaping, and braces are doubled because
            // this is an interpolated string.
            htmlSource.Html = $"<html><head><style type=\"text/css\">body {{ color: #692986 }} </style></head><body align=\"justify\">{(string)value}</body></html>";

            return htmlSource;
        }

        /// <summary>
        /// Returns another HtmlWebViewSource rather than the original string, so nothing usable is
        /// written back to a string source.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var htmlSource = new HtmlWebViewSource();

            htmlSource.Html = $"<html><head><style type=\"text/css\">body{{color: #692986 }}</style></head><body align=\"justify\">{(string)value}</body></html>";

            return htmlSource;
        }
    }

    /// <summary>
    /// The input is "H:mm" text, not a DateTime. For example, "7:30" gives 07:30:00. Hours above 23
    /// are normalised by the TimeSpan constructor, so "25:00" gives one day and one hour.
    /// </summary>
    public class DateTimeToTimeSpan : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Expects "H:mm" text. Any parse or index failure returns TimeSpan.Zero.
                var hoursMinutes = ((string)value).Split(':');

                return new TimeSpan(int.Parse(hoursMinutes[0]), int.Parse(hoursMinutes[1]), 0);
            }
            catch (Exception)
            {
                return new TimeSpan();
            }
        }

        /// <summary>
        /// Always returns a zero TimeSpan, so the source receives zero whatever was entered.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new TimeSpan();
        }
    }

    public class DateTimeToDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a string throws here, before the null check below.
            var dateTimeStr = (string)value;

            if (dateTimeStr == null)
                return "";
            // DateTime.Parse uses the current culture and throws on text it cannot parse; null is
            // handled above.
            var date = DateTime.Parse(dateTimeStr);
            // The format string comes from AppConstants and uses the binding culture. The parse
            // above uses the current culture, so the two can differ.
            var dateString = date.ToString(AppConstants.AppConstants.DATE_UI_FORMAT, culture);

            return dateString;
        }

        /// <summary>
        /// Always returns an empty string, whatever the value.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "";
        }
    }

    public class StringToDateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A default DateTime is DateTime.MinValue. TryParse also sets its out value to
            // MinValue on failure, so both fallback paths return it.
            var dateTime = new DateTime();

            // If parsing fails, DateTime.MinValue is returned.
            if (value != null && DateTime.TryParse((string)value, out dateTime))
            {
                return dateTime;
            }

            // Reached when the value is null or cannot be parsed.
            return dateTime;
        }

        /// <summary>
        /// Expects text here too, so a DateTime coming back from the target throws
        /// InvalidCastException.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var dateTime = new DateTime();

            if (value != null && DateTime.TryParse((string)value, out dateTime))
            {
                return dateTime;
            }

            return dateTime;
        }
    }
    /// <summary>
    /// true gives Pulling, and false gives None. Both directions take a bool.
    /// </summary>
    public class PullToRefreshModeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((bool)value == true)
            {
                return PullToRefreshMode.Pulling;
            }
            else
                return PullToRefreshMode.None;
        }

        /// <summary>
        /// Mirrors Convert, so it casts the incoming value to bool as well.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((bool)value == true)
            {
                return PullToRefreshMode.Pulling;
            }
            else
                return PullToRefreshMode.None;
        }
    }

    /// <summary>
    /// Hour is the 24-hour value without padding, so 13:05 gives "13:5" and midnight gives "0:0".
    /// </summary>
    public class DateTimeToTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var dateTime = (DateTime)value;

            // Minutes are not zero-padded, so 9:05 is shown as "9:5".
            return $"{dateTime.Hour}:{dateTime.Minute}";
        }

        /// <summary>
        /// For example, "7:45" gives today at 07:45:00. Hours above 23 or minutes above 59 make the
        /// DateTime constructor throw ArgumentOutOfRangeException.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Text without ':' throws IndexOutOfRange on time[1]. Unparsable parts become 0.
            var time = ((string)value).Split(':');

            int.TryParse(time[0], out var hours);
            int.TryParse(time[1], out var minutes);

            var dateTime = DateTime.Now;

            // The time is placed on today's date, not on the date of the original value.
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, hours, minutes, 0);
        }
    }

    /// <summary>
    /// Negates the bool in both directions. A null or non-bool value throws.
    /// </summary>
    public class BooleanToReadOnlyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !((bool)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !((bool)value);
        }
    }

    /// <summary>
    /// Compares two strings with ordinal equality. Two nulls give true, and a non-string value or
    /// parameter throws InvalidCastException.
    /// </summary>
    public class EqualityCheckConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((string)value == (string)parameter)
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Gives the same comparison result rather than the parameter, so the source receives a
        /// bool.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((string)value == (string)parameter)
            {
                return true;
            }
            else
                return false;
        }
    }

    /// <summary>
    /// Returns the bool unchanged. The cast makes a non-bool value throw and a null value throw
    /// NullReferenceException.
    /// </summary>
    public class BooleanCheckConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((bool)value)
            {
                return true;
            }
            else
                return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((bool)value)
            {
                return true;
            }
            else
                return false;
        }
    }

    /// <summary>
    /// Passes the value through as a SwipeItemMode. A value that cannot be unboxed to it throws.
    /// </summary>
    public class SwipeItemModeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (SwipeItemMode)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (SwipeItemMode)value;
        }
    }



    /// <summary>
    /// Picks TrueObject or FalseObject by the bound bool. A property left unset gives default(T).
    /// </summary>
    public class BooleanToObjectConverter<T> : IValueConverter
    {
        public T FalseObject { set; get; }
        public T TrueObject { set; get; }

        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            return (bool)value ? TrueObject : FalseObject;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Returns true only when the value equals TrueObject. A null value throws.
            return value.Equals(TrueObject);
        }
    }


    /// <summary>
    /// Passes a collection of gauge pointers through unchanged. Null stays null, and any other type
    /// throws InvalidCastException.
    /// </summary>
    public class GaugePointerConverter : IValueConverter
    {

        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
            else
            {
                return (ObservableCollection<GaugePointer>)value;
            }

        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
            else
            {
                return (ObservableCollection<GaugePointer>)value;
            }

        }
    }

    /// <summary>
    /// Both directions return the label text from TextWithEnum.ConvertToText, so ConvertBack gives
    /// a string, not a CompareValue.
    /// </summary>
    public class CompareValueConverter : IValueConverter
    {
        CompareValuePopup valuePopUp;

        public CompareValueConverter()
        {
            // This popup is created for every converter instance but is never read.
            valuePopUp = new CompareValuePopup();
        }

        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            if (value is null)
                return null;
            else
            {
                // A value that is not a CompareValue throws InvalidCastException here.
                var gauge = (CompareValue)value;

                // The chip's own type is used as the statistic type.
                return TextWithEnum.ConvertToText((StatisticValueType)gauge.type, gauge);

            }
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            if (value is null)
                return null;
            else
            {
                var gauge = (CompareValue)value;

                return TextWithEnum.ConvertToText((StatisticValueType)gauge.type, gauge);
            }

        }
    }

    /// <summary>
    /// Convert shows only the description. ConvertBack builds a label through TextWithEnum instead
    /// of recovering the enum.
    /// </summary>
    public class EnumToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Only the description of the statistic type is shown.
            return ((StatisticValueType)value).GetDescription();

        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // The placeholder chip text "null" has no '|', so the whole word is kept. For example,
            // TemperatureAnimal gives the description, ": null °C".
            return TextWithEnum.ConvertToText((StatisticValueType)value, new CompareValue("null", StatisticChipType.input, Color.White));

        }
    }

    #endregion
}
