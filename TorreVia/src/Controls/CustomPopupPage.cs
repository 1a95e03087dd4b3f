/*
 * Empty subclass of PopupPage that adds no behavior of its own.
 */
using Rg.Plugins.Popup.Pages;

namespace TorreVia.Controls
{
    public class CustomPopupPage : PopupPage
    {
        public CustomPopupPage()
        {

        }
    }
}
