/*
 * Ownership transfer outcomes; Unsuccessful is 0, the default, and Successful is 1.
 */
namespace TorreVia.Common.Constants
{
    public enum TransferOwnershipResultCodes
    {
        Unsuccessful,
        Successful,
        NotPrimaryUser,
        ToUserDoesNotExist
    }
}
