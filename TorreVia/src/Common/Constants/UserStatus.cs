/*
 * Account states; Blocked is 0, so an unset status reads as Blocked.
 */
namespace TorreVia.Common.Constants
{
    public enum UserStatus
    {
        Blocked,
        Active,
        Deleted
    }
}
