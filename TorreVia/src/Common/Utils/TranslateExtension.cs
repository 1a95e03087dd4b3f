/*
 * Two markup extensions that differ only in which resource set BaseTranslateExtension reads: the
 * general language resources or the screen-reader resources. The set is chosen by the ResourceId
 * assigned in each constructor.
 */
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace TorreVia.Common.Utils
{
    public class TranslateExtension : BaseTranslateExtension
    {
        public TranslateExtension()
        {
            this.ResourceId = "TorreVia.Resx.LanguageResources";
        }
    }
    public class TranslateScreenReaderExtension : BaseTranslateExtension
    {
        public TranslateScreenReaderExtension()
        {
            this.ResourceId = "TorreVia.Resx.ScreenReaderLanguageResources";
        }
    }
}
