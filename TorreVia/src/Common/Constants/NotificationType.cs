/*
 * Kinds of notification: General (0, the default), site and hub invitations, and invitation
 * responses.
 */
namespace TorreVia.Common.Constants
{
    public enum NotificationType
    {
        General,
        SiteInvitation,
        UserInvitationResponse,
        HubInvitation
    }
}
