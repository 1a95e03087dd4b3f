/*
 * Picks the label style for one option in the mode-selection dialog. The option whose number,
 * given as the converter parameter, matches the day's mode gets the genericLabelSpanBoldPurple
 * resource; every other option gets genericLabelSpan. Both styles are read from the application's
 * resource dictionary. ConvertBack is not supported.
 */
using TorreVia.Common.Constants;
using Prism;
using Prism.Ioc;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorreVia.Common.Converters
{
    public class SelectModeDialogBoolToColorScheduleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast needs the bound value to be exactly a boxed short; an int or null
            // throws.
            var dayMode = (short)value;
            var paramModeNumber = System.Convert.ToInt16(parameter);

            // Parameter numbers do not equal mode numbers: 1 matches mode 1, 2 matches 2, 3
            // matches 0 and 4 matches 3. Example: parameter 3 with a day mode of 0 gives the bold
            // style.
            switch (paramModeNumber)
            {
                case 1:
                    if (dayMode == 1)
                    {
                        return Application.Current.Resources["genericLabelSpanBoldPurple"];
                    }
                    return Application.Current.Resources["genericLabelSpan"];
                case 2:
                    if (dayMode == 2)
                    {
                        return Application.Current.Resources["genericLabelSpanBoldPurple"];
                    }
                    return Application.Current.Resources["genericLabelSpan"];
                case 3:
                    if (dayMode == 0)
                    {
                        return Application.Current.Resources["genericLabelSpanBoldPurple"];
                    }
                    return Application.Current.Resources["genericLabelSpan"];
                case 4:
                    if (dayMode == 3)
                    {
                        return Application.Current.Resources["genericLabelSpanBoldPurple"];
                    }
                    return Application.Current.Resources["genericLabelSpan"];
                default:
                    return Application.Current.Resources["genericLabelSpan"];
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
