/*
 * Comparison result with Equal as 0, Larger as 1 and Smaller as 2. These are not CompareTo's
 * -1/0/1, so a cast would not map them.
 */
namespace TorreVia.Common.Constants
{
    public enum LargeSmallerOrEqual
    {
        Equal,
        Larger,
        Smaller
    }
}
