// Stand-in for the maker's MobileControls library, written from TorreVia's calls: the value
// converters the views declare (xmlns mobileconverters) or build in code.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace MobileControls.Common.Converters
{
    /// <summary>
    /// Value converters for bindings, nearly all built on IsTrue, which counts only a boxed true,
    /// so null, false and non-bool values take the false branch. The bool converters pick between
    /// two settable values. ErrorToColorConverter counts true, a non-empty string or list, or any
    /// other non-null object as an error. NumberOfItemsToTextConverter uses the singular text only
    /// for a count of 1, and uses 0 when the value won't convert. AccessLevelToStringHelper, given
    /// "IconFilePath", returns the icon of the first true flag among the first six values, else
    /// "people_24px"; with any other parameter it returns the seventh value as text.
    /// </summary>
    internal static class ConverterValue
    {
        internal static bool IsTrue(object value) => value is bool b && b;
    }

    public class NegateBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !ConverterValue.IsTrue(value);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !ConverterValue.IsTrue(value);
    }

    public class BooleanToColorConverter : IValueConverter
    {
        public Color TrueColor { get; set; }
        public Color FalseColor { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            ConverterValue.IsTrue(value) ? TrueColor : FalseColor;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }

    /// <summary>Image name for true / false (an ImageSource, or the name where text is wanted).</summary>
    public class BooleanToImageConverter : IValueConverter
    {
        public string TrueImage { get; set; }
        public string FalseImage { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string name = ConverterValue.IsTrue(value) ? TrueImage : FalseImage;
            if (targetType == typeof(string) || string.IsNullOrEmpty(name)) return name;
            return ImageSource.FromFile(name);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }

    /// <summary>InvalidColor when the bound errors (a list of messages, a bool or a text) hold an error.</summary>
    public class ErrorToColorConverter : IValueConverter
    {
        public Color ValidColor { get; set; }
        public Color InvalidColor { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool hasError;
            switch (value)
            {
                case null: hasError = false; break;
                case bool b: hasError = b; break;
                case string s: hasError = s.Length > 0; break;
                case IEnumerable list: hasError = list.Cast<object>().Any(); break;
                default: hasError = true; break;
            }
            return hasError ? InvalidColor : ValidColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }

    /// <summary>A count as "1 zone" / "3 zones".</summary>
    public class NumberOfItemsToTextConverter : IValueConverter
    {
        public string OneItemText { get; set; }
        public string MultiItemText { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            long count = 0;
            try
            {
                if (value != null) count = System.Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
            }
            return $"{count} {(count == 1 ? OneItemText : MultiItemText)}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }

    /// <summary>
    /// A user's access level, from [IsOwner, IsAccountAdmin, IsUserAdmin, IsAccessManager,
    /// IsStandard, IsReadOnly, AccessLevelName]: its icon with the parameter "IconFilePath",
    /// otherwise its name.
    /// </summary>
    public class AccessLevelToStringHelper : IMultiValueConverter
    {
        public static AccessLevelToStringHelper Instance { get; } = new AccessLevelToStringHelper();

        private static readonly string[] Icons = { "account_24px", "identity_24px", "identity_24px", "people_24px", "people_24px", "lock_24px" };

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null) return null;
            if (!"IconFilePath".Equals(parameter as string, StringComparison.Ordinal))
                return values.Length > 6 ? values[6] as string : null;

            for (int i = 0; i < Icons.Length && i < values.Length; i++)
            {
                if (ConverterValue.IsTrue(values[i])) return Icons[i];
            }
            return "people_24px";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }

    public class BooleanToStyleConverter : IValueConverter
    {
        public Style TrueStyle { get; set; }
        public Style FalseStyle { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            ConverterValue.IsTrue(value) ? TrueStyle : FalseStyle;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }

    public class BoolToFontAttributeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            ConverterValue.IsTrue(value) ? FontAttributes.Bold : FontAttributes.None;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is FontAttributes f && f.HasFlag(FontAttributes.Bold);
    }

    /// <summary>TrueOpacity / FalseOpacity for the bool; the parameter "True" swaps them.</summary>
    public class BooleanToOpacityConverter : IValueConverter
    {
        public double TrueOpacity { get; set; } = 1;
        public double FalseOpacity { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool flag = ConverterValue.IsTrue(value);
            if (string.Equals(parameter?.ToString(), "True", StringComparison.OrdinalIgnoreCase)) flag = !flag;
            return flag ? TrueOpacity : FalseOpacity;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
