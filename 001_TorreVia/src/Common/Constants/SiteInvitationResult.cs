namespace TorreVia.Common.Constants
{
    public enum SiteInvitationResult
    {
        Unsuccessful,
        Successful,
        UserAlreadyInvited,
        UserAlreadyHasAccess,
        UserTriedToInviteSelf
    }
}
