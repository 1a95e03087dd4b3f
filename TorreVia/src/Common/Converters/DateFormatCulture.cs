/*
 * Supplies a date format string for XAML, built from the device culture's long date pattern with
 * weekday tokens removed and full month names shortened to abbreviations.
 */
using System;
using MobileControls.Common.DependancyService;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Text.RegularExpressions;

namespace TorreVia.Common.Converters
{
    public class DateFormatCulture : IMarkupExtension
    {
    
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            var ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
            // A weekday token with no comma after it is left in place here.
            return Regex.Replace(ci.DateTimeFormat.LongDatePattern, @"dddd,?/,?\s*dddd,?/", string.Empty).Replace("MMMM", "MMM").Replace("dddd,", string.Empty);

           }
    }
}
