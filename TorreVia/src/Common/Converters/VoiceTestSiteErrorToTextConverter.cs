using System;
using System.Globalization;
using TorreVia.Resx;
using Xamarin.Forms;

namespace TorreVia.Common.Converters
{
    /// <summary>
    /// The status line of a voice test row: SiteNotReady when the site or zone has an error, else SiteReady.
    /// </summary>
    public class VoiceTestSiteErrorToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool hasError && hasError ? LanguageResources.SiteNotReady : LanguageResources.SiteReady;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
