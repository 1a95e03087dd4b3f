using System.Reactive.Linq;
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
    public partial class SitesPageNew : ContentPage, IInitialize
    {
    }
}
