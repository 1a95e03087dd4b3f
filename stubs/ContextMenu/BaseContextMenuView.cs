// Stand-in for ContextMenu's BaseContextMenuView: TorreVia only names it as the parameter type of two
// touch handlers (NotificationsPage), so it is a plain content view.
using Xamarin.Forms;

namespace ContextMenu
{
    public class BaseContextMenuView : ContentView
    {
    }
}
