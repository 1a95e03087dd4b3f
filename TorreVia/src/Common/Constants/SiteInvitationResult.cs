/*
 * Site invitation outcomes hold five values, 0 to 4, and every later member is a second name for
 * one of them.
 */
namespace TorreVia.Common.Constants
{
    public enum SiteInvitationResult
    {
        Unsuccessful,
        Successful,
        UserAlreadyInvited,
        UserAlreadyHasAccess,
        UserTriedToInviteSelf,

        // The server's codes under the names the invite screens use.
        ErrorOccurred = Unsuccessful,
        SiteNotFound = Unsuccessful,
        InvitationSent = Successful,
        Invited = Successful,
        ExistingUserAlreadyHasPendingInvite = UserAlreadyInvited,
        InviteAlreadyExists = UserAlreadyInvited,
        NewUserAlreadyHasAccess = UserAlreadyHasAccess,
        /// <summary>
        /// ExistingUserAlreadyHasAccess and AlreadyHasAccess equal 4, the value of
        /// UserTriedToInviteSelf, not 3.
        /// </summary>
        ExistingUserAlreadyHasAccess = UserTriedToInviteSelf,
        AlreadyHasAccess = UserTriedToInviteSelf
    }
}
