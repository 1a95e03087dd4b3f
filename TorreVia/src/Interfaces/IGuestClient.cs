/*
 * Mirrors IClient's generic GET and POST calls, without the overload that takes an explicit
 * authentication result.
 */
using System.Threading.Tasks;

namespace TorreVia.Interfaces
{
    public interface IGuestClient
    {
        Task<T> GetSecureAsync<T>(string apiUrl, int timeout = 50000, bool forceRefreshToken = false);
        Task<T> PostSecureAsync<T>(string apiUrl, string jstring);
        Task PostSecureAsyncNoRes(string apiUrl, string jstring);
    }
}
