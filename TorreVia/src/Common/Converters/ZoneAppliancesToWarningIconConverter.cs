using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TorreVia.Model;
using Xamarin.Forms;

namespace TorreVia.Common.Converters
{
    /// <summary>
    /// Maps a zone's appliances to a warning icon: critical when none of them is connected, alert
    /// when some are not. A zone whose appliances are all connected, or that has none, gets no
    /// icon.
    /// </summary>
    public class ZoneAppliancesToWarningIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is IEnumerable<DirectAppliance> appliances) || !appliances.Any(a => !a.IsConnected))
                return null;

            return appliances.Any(a => a.IsConnected) ? "zone_alert_24px" : "zone_critical_24px";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
