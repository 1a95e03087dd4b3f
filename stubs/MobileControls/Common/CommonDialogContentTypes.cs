// Stand-in for the maker's MobileControls library, written from TorreVia's calls: the content of
// a CommonDialog made of several paragraphs (a paragraph with a Link opens it when tapped).
using System.Collections.ObjectModel;
using MobileControls.Models;

namespace MobileControls.Common
{
    public static class CommonDialogContentTypes
    {
        public static MultiParagraphContent GetMultiParagrah() => new MultiParagraphContent();
    }

    public class MultiParagraphContent
    {
        public ObservableCollection<Paragraph> TextCollection { get; } = new ObservableCollection<Paragraph>();
    }
}
