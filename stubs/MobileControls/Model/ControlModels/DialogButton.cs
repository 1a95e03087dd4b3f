// Stand-in for the maker's MobileControls library, written from TorreVia's calls: one button of a
// CommonDialog.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MobileControls.Model.ControlModels
{
    public class DialogButton
    {
        public string ButtonText { get; set; }
        public bool IsBold { get; set; }

        /// <summary>Color.Default keeps the colour of the dialog's button style.</summary>
        public Color TextColor { get; set; } = Color.Default;

        /// <summary>Run after the dialog has closed; null only closes the dialog.</summary>
        public Func<Task> ButtonAction { get; set; }
    }
}
