/*
 * Defines the authentication operations, including sign-in, token acquisition, sign-out and
 * profile or credential resets; each asynchronously yields a UserContext.
 */
using System.Threading.Tasks;
using TorreVia.Model;

namespace TorreVia.Interfaces
{
    public interface IAuthenticationService
    {
        Task<UserContext> SignInAsync();
        Task<UserContext> AcquireToken(bool withForceRefresh=false);
        Task<UserContext> SignOutAsync();
        Task<UserContext> EditProfileAsync();
        Task<UserContext> ResetPasswordAsync();
        Task<UserContext> ResetPhoneNumberAsync();
    }
}
