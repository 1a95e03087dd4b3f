/*
 * Base for XAML translation extensions. A subclass sets ResourceId to the resource file name, and
 * XAML sets Text, the content property, as the key. A culture found at construction on iOS or
 * Android takes priority; elsewhere CustomCultureInfo is used. If neither is set, the current UI
 * culture applies.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using MobileControls.Common.DependancyService;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace TorreVia.Common.Utils
{
    [ContentProperty("Text")]
    public abstract class BaseTranslateExtension : IMarkupExtension
    {
        public string ResourceId;
        private CultureInfo ci = null;
        protected BaseTranslateExtension()
        {
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
            }
        }

        public string Text { get; set; }
        public CultureInfo CustomCultureInfo { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
            {
                return String.Empty;
            }

            ResourceManager resmgr = new ResourceManager(ResourceId, typeof(BaseTranslateExtension).GetTypeInfo().Assembly);
            
            // Once assigned, ci is kept, so a later change to CustomCultureInfo has no effect on
            // this instance.
            ci = ci ?? CustomCultureInfo;

            var translation = resmgr.GetString(Text, ci);
            if (translation == null)
            {
                translation = Text; // returns the key, which GETS DISPLAYED TO THE USER
            }
            return translation;
        }
    }
}
