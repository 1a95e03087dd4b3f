/*
 * Returns an opacity that hides an element when the bound number matches the converter parameter
 * under the chosen Comparison, and shows it otherwise. The value is parsed as a short from its
 * string form. The parameter must be a string holding a short. ConvertBack is not supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorreVia.Common.Converters
{
    public class IntToOpacityConverter : IValueConverter
    {
        /// <summary>
        /// Defaults to Equal. Larger means the value is at or above the parameter; Smaller means at
        /// or below.
        /// </summary>
        public Constants.LargeSmallerOrEqual Comparison { get; set; } = Constants.LargeSmallerOrEqual.Equal;
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            short number;
            // A null value, a non-numeric value, or one outside the short range skips the
            // comparison and returns 0.
            if (value != null && short.TryParse(value.ToString(), out number))
            {
                switch (this.Comparison)
                {
                    case Constants.LargeSmallerOrEqual.Equal:
                        if (short.Parse(value.ToString()) == short.Parse((string)parameter))
                        {
                            return 0d;
                        }
                        return 1;
                    case Constants.LargeSmallerOrEqual.Larger:
                        // Example: with Larger and parameter 3, a value of 5 gives 0 and a value
                        // of 2 gives 1.
                        if (short.Parse(value.ToString()) >= short.Parse((string)parameter))
                        {
                            return 0d;
                        }
                        return 1;
                    case Constants.LargeSmallerOrEqual.Smaller:
                        if (short.Parse(value.ToString()) <= short.Parse((string)parameter))
                        {
                            return 0d;
                        }
                        return 1;
                    default:
                        break;
                }
               
            }
            return 0d;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
