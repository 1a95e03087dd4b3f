/*
 * Picks a site's icon from its connection state, which arrives as a boxed int. The values 0, 1 and
 * 2 give the active, alert and critical icons. Anything else, including -2, null or a non-int,
 * gets the plain site icon.
 */
using System;
using System.Globalization;
using TorreVia.Common.Constants;
using Xamarin.Forms;

namespace TorreVia.Common.Converters
{
    /// <summary>
    /// Icon of a site's ConnectionState: all appliances reachable, some, none, or the plain
    /// site icon (no appliance yet, or unknown).
    /// </summary>
    public class SiteConnectionStateImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not an int is read as NotInstalled. An int with no matching member,
            // such as 5, still casts and falls to the default branch.
            switch (value is int state ? (ConnectionState)state : ConnectionState.NotInstalled)
            {
                case ConnectionState.Connected:
                    return ImageSource.FromFile("site_active_24px");
                case ConnectionState.PartlyConnected:
                    return ImageSource.FromFile("site_alert_24px");
                case ConnectionState.Disconnected:
                    return ImageSource.FromFile("site_critical_24px");
                default:
                    return ImageSource.FromFile("site_24px");
            }
        }

        /// <summary>
        /// The binding only flows one way, so converting back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
