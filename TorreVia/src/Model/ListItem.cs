/*
 * Plain list entry with an id, a display name, extra text and a length-capped name.
 */
using TorreVia.Common.Constants;

namespace TorreVia.Model
{
    public class ListItem
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string ExtraInfo { get; set; }
        public string TrimmedDisplayName
        {
            get
            {
                // A 50-character name becomes its first 37 characters plus "...", 40 characters in
                // all; a null DisplayName throws.
                return DisplayName.Length <= 37 ? DisplayName : DisplayName.Substring(0, 37) + "...";
            }
        }
    }
}
