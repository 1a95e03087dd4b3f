using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorreVia.Common.Converters
{
    /// <summary>
    /// The icon of a voice test row: the alert icon when the site or zone has an error, else the done icon.
    /// </summary>
    public class VoiceTestSiteErrorToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool hasError && hasError ? "site_alert_24px" : "done_24px";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
