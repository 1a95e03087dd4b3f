/*
 * Describes a client whose GET calls deserialize to T, taking either a timeout or a supplied
 * authentication result, and whose POST calls send a string body.
 */
using System.Threading.Tasks;

namespace TorreVia.Interfaces
{
    public interface IClient
    {
        Task<T> GetSecureAsync<T>(string apiUrl, int timeout = 50000, bool forceRefreshToken = false);
        Task<T> GetSecureAsync<T>(string apiUrl, Microsoft.Identity.Client.AuthenticationResult ar, bool forceRefreshToken = false);
        Task<T> PostSecureAsync<T>(string apiUrl, string jstring);
        Task PostSecureAsyncNoRes(string apiUrl, string jstring);
    }
}
