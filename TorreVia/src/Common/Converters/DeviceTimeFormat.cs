/*
 * Gives XAML an hour-and-minute format matching the device clock; the 12-hour form has no AM/PM
 * designator.
 */
using System;
using TorreVia.Common.DependancyService;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Common.Utils
{
    public class DeviceTimeFormat :IMarkupExtension
    {
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return DependencyService.Get<ITimezone>().Is24Hour()?"HH:mm":"h:mm";
        }
    }
}
