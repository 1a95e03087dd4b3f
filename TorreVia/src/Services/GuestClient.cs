/*
 * Sends anonymous requests by delegating to Client.SendAsync with a null bearer token. The request
 * goes out with no Authorization header but gets the same connectivity check, timeout and
 * status-code mapping as signed-in calls. forceRefreshToken is accepted to match the shared
 * signature and has no effect here.
 */
using System.Net.Http;
using System.Threading.Tasks;
using TorreVia.Configuration;
using TorreVia.Interfaces;

namespace TorreVia.Services
{
    /// <summary>
    /// Calls the cloud API on IConfiguration.GuestApiBaseUrl without a user token, so it works before
    /// sign-in and for disabled accounts.
    /// </summary>
    public class GuestClient : IGuestClient
    {
        private readonly IConfiguration _configuration;

        public GuestClient(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public Task<T> GetSecureAsync<T>(string apiUrl, int timeout = 50000, bool forceRefreshToken = false)
        {
            return Client.SendAsync<T>(HttpMethod.Get, _configuration.GuestApiBaseUrl + apiUrl, null, null, timeout);
        }

        public Task<T> PostSecureAsync<T>(string apiUrl, string jstring)
        {
            return Client.SendAsync<T>(HttpMethod.Post, _configuration.GuestApiBaseUrl + apiUrl, jstring, null, 50000);
        }

        public async Task PostSecureAsyncNoRes(string apiUrl, string jstring)
        {
            // The unread response is disposed at once; an error status code still throws from
            // SendAsync.
            using (await PostSecureAsync<HttpResponseMessage>(apiUrl, jstring)) { }
        }
    }
}
