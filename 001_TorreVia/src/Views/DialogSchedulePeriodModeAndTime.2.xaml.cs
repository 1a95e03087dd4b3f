using TorreVia.Controls;
using TorreVia.Models;
using TorreVia.Models.OutputModels;
using TorreVia.Resx;
using TorreVia.ViewModels;

using Prism;
using Prism.Navigation;

using Rg.Plugins.Popup.Contracts;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogSchedulePeriodModeAndTime : CustomPopupPage
    {
    }
}
