using TorreVia.Controls;
using TorreVia.Resx;
using TorreVia.ViewModels;

using Prism;
using Prism.Navigation;

using Rg.Plugins.Popup.Contracts;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    public partial class DialogSchedulePeriodModeAndTime : CustomPopupPage
    {
    }
}
