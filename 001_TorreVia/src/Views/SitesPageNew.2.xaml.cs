using System.Reactive.Linq;
using TorreVia.Core;
using TorreVia.Resources;
using TorreVia.Services;
using TorreVia.ViewModels;
using Newtonsoft.Json;
using Prism.Navigation;
using TimeZoneConverter;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Stream = System.IO.Stream;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SitesPageNew : ContentPage, IInitialize
    {
        /// <summary>
        /// Page built from XAML compiled at build time, so markup errors surface when building
        /// rather than when loading.
        /// </summary>
        public SitesPageNew()
        {
            // Must run first in the constructor; named elements from the XAML are null until it
            // returns.
            InitializeComponent();
        }
    }
}
