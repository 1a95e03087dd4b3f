/*
 * Gives shared code locale information through the Xamarin.Forms DependencyService. It reads the
 * country of the Java default locale, the system 24-hour setting and a .NET culture for the
 * device, and it sets the culture of the calling thread. Several of the reading methods catch
 * failures and return fixed fallback values instead of throwing.
 */
using System;
using System.Globalization;
using System.Threading;
using Android.App;
using Android.Text.Format;
using MobileControls.Common.DependancyService;
using MobileControls.Common.Utils;
using Java.Util;

[assembly: Xamarin.Forms.Dependency(typeof(TorreVia.Droid.DependancyObjects.Localize))]
namespace TorreVia.Droid.DependancyObjects
{
    public class Localize : ILocalize
    {
        public string GetCountry()
        {
            try
            {
                // Any exception here yields an empty string instead.
                return Java.Util.Locale.Default.Country;
            }
            catch { return string.Empty; }
        }
        public bool IsTwentyFourHourFormat()
        {
            try
            {
                // If the setting cannot be read, true (24-hour) is returned.
                return DateFormat.Is24HourFormat(Application.Context);
            }
            catch { return true; }
        }

        public void SetLocale(CultureInfo ci)
        {
            // Both cultures are set, for formatting and for resource lookup, but only on the
            // calling thread.
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;

            System.Console.WriteLine("CurrentCulture set: " + ci.Name);
        }

        public CultureInfo GetCurrentCultureInfo()
        {
            var androidLocale = Locale.Default;
            // Java writes locales with underscores, such as en_US, so they are turned into the
            // .NET form en-US before conversion.
            string netLanguage = AndroidToDotnetLanguage(androidLocale.ToString().Replace("_", "-"));
            try
            {
                return new CultureInfo(netLanguage);
            }
            catch (Exception ex)
            {
                // If CultureInfo rejects the name, the neutral culture "en" is returned instead.
                Console.WriteLine(netLanguage + " couldn't be set, using 'en' (" + ex.Message + ")");
                return new CultureInfo("en");
            }
        }

        static string AndroidToDotnetLanguage(string androidLanguage)
        {
            Console.WriteLine("Android Language:" + androidLanguage);
            var platformCultures = new PlatformCulture(androidLanguage);

            string netLanguage, netLocale;
            string languageCode = platformCultures.LanguageCode;
            netLocale = "en";

            netLanguage = netLocale;

            Console.WriteLine(".NET Language/Locale:" + netLanguage);
            return netLanguage;
        }
    }
}
