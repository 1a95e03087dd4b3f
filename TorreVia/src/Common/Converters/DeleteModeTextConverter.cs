/*
 * Hides notification text while the page is in delete mode, working as either a single or a
 * multi-value converter. Both Convert methods take the NotificationsPage passed as the parameter
 * and cast its BindingContext to NotificationsPageViewModel. They return an empty string when
 * InDeleteMode is set; otherwise the text passes through. A missing page or binding context leaves
 * the text shown. Neither ConvertBack is supported.
 */
using TorreVia.Views;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorreVia.Common.Converters
{
    public class DeleteModeTextConverter : IValueConverter, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Joins the first two bound values with one space, so at least two values are
            // required.
            var msgDay = $"{values[0]} {values[1]}";

            var pageParam = parameter as NotificationsPage;

            if (pageParam != null)
            {
                var param = (ViewModels.NotificationsPageViewModel)pageParam.BindingContext;
                if (param != null)
                {
                    if (param.InDeleteMode)
                    {
                        return string.Empty;
                    }
                }
            }

            return msgDay;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value must be a string or null; the cast throws on any other type.
            var msg = (string)value;

            var pageParam = parameter as NotificationsPage;

            if (pageParam != null)
            {
                var param = (ViewModels.NotificationsPageViewModel)pageParam.BindingContext;
                if (param != null)
                {
                    if (param.InDeleteMode)
                    {
                        return string.Empty;
                    }
                }
            }

            return msg;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
