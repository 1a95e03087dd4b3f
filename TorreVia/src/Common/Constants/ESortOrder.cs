/*
 * Sort order: Newest (0, the default) or Oldest (1).
 */
namespace TorreVia.Common.Constants
{
    public enum ESortOrder
    {
        Newest,
        Oldest
    }
}
