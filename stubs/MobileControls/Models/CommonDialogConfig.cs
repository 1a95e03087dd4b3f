// Stand-in for the maker's MobileControls library, written from TorreVia's calls: what a
// CommonDialog shows (passed to it as the navigation parameter "commonDialogConfig").
using System.Collections.Generic;
using MobileControls.Common;
using MobileControls.Model.ControlModels;

namespace MobileControls.Models
{
    public class CommonDialogConfig
    {
        /// <param name="image">Image resource name, "" for none.</param>
        /// <param name="caller">The calling method, for the log.</param>
        public CommonDialogConfig(string title, string content, string image = "", string caller = "")
        {
            TitleText = title;
            ContentText = content;
            Image = image;
            Caller = caller;
        }

        public CommonDialogConfig(MultiParagraphContent content, string caller)
        {
            Paragraphs = content?.TextCollection;
            Caller = caller;
        }

        public string TitleText { get; set; }
        public string ContentText { get; }
        public IList<Paragraph> Paragraphs { get; }
        public string Image { get; set; }
        public string Caller { get; }

        /// <summary>Shown in this order in one row; a tap closes the dialog, then runs the button's action.</summary>
        public List<DialogButton> Buttons { get; set; } = new List<DialogButton>();

        public bool CloseWhenBackgroundIsClicked { get; set; } = true;
    }

    public class Paragraph
    {
        public string Text { get; set; }

        /// <summary>A URL opened when the paragraph is tapped.</summary>
        public string Link { get; set; }
    }
}
