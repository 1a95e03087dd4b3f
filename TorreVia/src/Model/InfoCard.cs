/*
 * Plain data for one information card: an image, a title icon, a title, body text and an optional
 * link.
 */
namespace TorreVia.Model
{
    public class InfoCard
    {
        public string ImageSource { get; set; }

        public string CardTitleIcon { get; set; }

        public string CardTitle { get; set; }

        public string CardText { get; set; }

        public string CardLinkText { get; set; }

        public string CardLinkAddress { get; set; }

        /// <summary>
        /// Only CardLinkAddress decides this; a null or empty address hides the link even when
        /// CardLinkText is set.
        /// </summary>
        public bool CardLinkVisible => !string.IsNullOrEmpty(CardLinkAddress);
    }
}
