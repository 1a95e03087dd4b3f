/*
 * Pairs a zone icon with a colour, each defaulting to the first entry of its constants list.
 */
using TorreVia.Common.Constants;

namespace TorreVia.Model
{
    public class ZoneColorIcon
    {
        /// <summary>
        /// Reading index 0 requires each list to hold at least one entry, or construction throws.
        /// </summary>
        public string Icon { get; set; } = Constants.ZoneIconList[0];
        public string Color { get; set; } = Constants.ZoneIconColorList[0];
    }
}
