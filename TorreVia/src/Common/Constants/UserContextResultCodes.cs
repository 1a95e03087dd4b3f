/*
 * Choices from the user context options: Select (0) or SelectAll (1).
 */
namespace TorreVia.Common.Constants
{
    public enum UserContextResultCodes
    {
        Select,
        SelectAll
    }

}
