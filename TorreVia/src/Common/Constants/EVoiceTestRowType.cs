/*
 * Whether a voice test row describes a site (0) or a zone (1).
 */
namespace TorreVia.Common.Constants
{
    public enum EVoiceTestRowType
    {
        Site,
        Zone
    }
}
