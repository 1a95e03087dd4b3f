/*
 * Looks up the spoken text for an icon name in the screen reader resource file. The culture comes
 * from ILocalize on iOS and Android. On other platforms it is null, so the current UI culture is
 * used. A missing key returns null.
 */
using System.Globalization;
using System.Reflection;
using System.Resources;
using TorreVia.Common.Constants;
using MobileControls.Common.DependancyService;
using Xamarin.Forms;

namespace TorreVia.Common.Utils
{
    public static class IconToVoiceHelper
    {
        public static string GetIconVoiceOver(string iconName)
        {
            CultureInfo ci = null;
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
            }

            ResourceManager resmgr = new ResourceManager("TorreVia.Resx.ScreenReaderLanguageResources", typeof(TorreVia.Common.Converters.IconToVoiceConverter).GetTypeInfo().Assembly);

            return resmgr.GetString(iconName, ci);
        }
    }

}
