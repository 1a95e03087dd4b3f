using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorreVia.Model
{
    /// <summary>
    /// One choice of the context dialog: ItemAction runs once the dialog has closed. An action
    /// button is shown centred, apart from the plain choices.
    /// </summary>
    public class ContextDialogItem
    {
        public string Text { get; set; }
        public string Icon { get; set; }
        public Func<Task> ItemAction { get; set; }
        public bool IsActionButton { get; set; }

        public LayoutOptions HorizontalLayoutOptions => IsActionButton ? LayoutOptions.CenterAndExpand : LayoutOptions.StartAndExpand;
        public Color TextColor => IsActionButton ? Color.FromHex("#72246C") : Color.Default;
    }
}
