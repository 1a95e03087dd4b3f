using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Text;
using Xamarin.Forms;

namespace TorreVia.Common.Converters
{
    /// <summary>
    /// Looks up spoken text in the screen-reader resources, using the icon name as the key.
    /// </summary>
    public class IconToVoiceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string iconString)
            {
                try
                {
                    CultureInfo cultureInfo = null;
                    // Other platforms pass a null culture, so the resource manager uses the
                    // current UI culture.
                    if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
                    {
                        cultureInfo = DependencyService.Get<MobileControls.Common.DependancyService.ILocalize>().GetCurrentCultureInfo();
                    }
                    //Set the ResourceManager to the resource we are looking at, need to specify the type of converter (this one in TorreVia)
                    ResourceManager resourceManager = new ResourceManager("TorreVia.Resx.ScreenReaderLanguageResources", typeof(IconToVoiceConverter).GetTypeInfo().Assembly);
                    //If the optional Parameter is added (.WEB) we remove it from the end of the string
                    var stringToRemove = parameter as string;

                    // The parameter text is removed from the icon name before lookup, for example
                    // "icon.WEB" with ".WEB" becomes "icon".
                    if (stringToRemove != null)
                    {
                        return resourceManager.GetString(iconString.Replace(stringToRemove, string.Empty), cultureInfo);
                    }

                    // A missing key returns null, not the icon name.
                    return resourceManager.GetString(iconString, cultureInfo);
                }
                catch
                {
                    // Any lookup failure falls back to the raw icon name.
                    return value;
                }
            }
            else
                return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
