using System.Collections.ObjectModel;

namespace TorreVia.Model
{
    /// <summary>
    /// The title, optional icon and choices of the context dialog.
    /// </summary>
    public class ContextDialogConfig
    {
        public string Title { get; set; }
        public bool CanCancel { get; set; }
        public ObservableCollection<ContextDialogItem> DialogItems { get; set; }
        public string Image { get; set; }
        public bool HasImage { get; set; }
    }
}
