using TorreVia.Controls;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    public partial class DialogScheduleOptions : CustomPopupPage, IInitialize
    {
    }
}
