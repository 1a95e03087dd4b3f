using TorreVia.Common.Constants;

namespace TorreVia.Model
{
    /// <summary>
    /// A message shown by the dialog page: a title, a text, up to two buttons and a link.
    /// Result is "Button1" or "Button2" once the user has pressed one.
    /// </summary>
    public class DialogMessage
    {
        public EDialogMessageId Id { get; set; }
        public string Title { get; set; }
        public string Detail { get; set; }
        public bool Button1Visible { get; set; }
        public string Button1Text { get; set; }
        public bool Button1IsBold { get; set; }
        public string Button1TextColor { get; set; }
        public bool Button2Visible { get; set; }
        public string Button2Text { get; set; }
        public bool Button2IsBold { get; set; }
        public string Button2TextColor { get; set; }
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;
        public bool HasLink { get; set; }
        public string LinkText { get; set; }

        /// <summary>
        /// A URL, or an e-mail address as "mailto:...".
        /// </summary>
        public string LinkValue { get; set; }

        public string Result { get; set; }
    }
}
