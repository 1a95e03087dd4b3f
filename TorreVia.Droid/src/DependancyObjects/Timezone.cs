/*
 * Reports the ID of TimeZoneInfo.Local and whether Android is set to 24-hour time. It needs
 * MainActivity.Instance to be set for the second check.
 */
using System;
using Android.Text.Format;
using TorreVia.Common.DependancyService;

[assembly: Xamarin.Forms.Dependency(typeof(TorreVia.Droid.DependancyObjects.Timezone))]
namespace TorreVia.Droid.DependancyObjects
{
    public class Timezone : ITimezone
    {
        public string GetTimeZone()
        {
            TimeZoneInfo localZone = TimeZoneInfo.Local;
            string name = localZone.Id;
            return name.ToString();
        }

        public bool Is24Hour()
        {
            return DateFormat.Is24HourFormat(MainActivity.Instance.ApplicationContext);
        }
    }
}
