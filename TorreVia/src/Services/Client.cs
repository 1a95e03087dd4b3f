/*
 * Sends JSON HTTP requests to the signed-in API and maps the responses onto typed results. Each
 * public call first gets an access token, from IAuthenticationService or from a given
 * AuthenticationResult, and then delegates to the static SendAsync, which GuestClient also uses
 * without a token. SendAsync checks connectivity, applies a per-request timeout and turns 403, 404
 * and 410 into app exceptions. It then deserialises the body with settings that can fill
 * non-public setters.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using TorreVia.Configuration;
using TorreVia.Interfaces;
using TorreVia.Model;
using Xamarin.Essentials;

namespace TorreVia.Services
{
    /// <summary>
    /// Calls the cloud API on IConfiguration.ApiBaseUrl with the signed-in user's bearer token.
    /// </summary>
    public class Client : IClient
    {
        /// <summary>
        /// One HttpClient is shared by every request. Its own timeout is switched off because
        /// SendAsync gives each request a cancellation timeout of its own.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        /// <summary>
        /// Lets Json.NET fill properties with internal setters, such as those of UserContext.
        /// </summary>
        private static readonly JsonSerializerSettings _serializerSettings = new JsonSerializerSettings { ContractResolver = new NonPublicSetterContractResolver() };

        private readonly IConfiguration _configuration;
        private readonly IAuthenticationService _authenticationService;

        public Client(IConfiguration configuration, IAuthenticationService authenticationService)
        {
            _configuration = configuration;
            _authenticationService = authenticationService;
        }

        public async Task<T> GetSecureAsync<T>(string apiUrl, int timeout = 50000, bool forceRefreshToken = false)
        {
            // A token is fetched before every request; MSAL reuses a cached token unless
            // forceRefreshToken is set. A TokenFetchException stops the request before anything is
            // sent.
            var userContext = await _authenticationService.AcquireToken(forceRefreshToken);
            // apiUrl is appended to ApiBaseUrl by plain string concatenation, so it must bring any
            // separator the base lacks.
            return await SendAsync<T>(HttpMethod.Get, _configuration.ApiBaseUrl + apiUrl, null, userContext.AccessToken, timeout);
        }

        public Task<T> GetSecureAsync<T>(string apiUrl, AuthenticationResult ar, bool forceRefreshToken = false)
        {
            // Uses the given result's token directly, with no call to the authentication service,
            // and the fixed 50000 ms timeout.
            return SendAsync<T>(HttpMethod.Get, _configuration.ApiBaseUrl + apiUrl, null, ar.AccessToken, 50000);
        }

        public async Task<T> PostSecureAsync<T>(string apiUrl, string jstring)
        {
            var userContext = await _authenticationService.AcquireToken();
            return await SendAsync<T>(HttpMethod.Post, _configuration.ApiBaseUrl + apiUrl, jstring, userContext.AccessToken, 50000);
        }

        public async Task PostSecureAsyncNoRes(string apiUrl, string jstring)
        {
            // The response is requested as HttpResponseMessage so no body is parsed, and it is
            // disposed at once. Error status codes still throw inside SendAsync.
            using (await PostSecureAsync<HttpResponseMessage>(apiUrl, jstring)) { }
        }

        /// <summary>
        /// Sends one request and reads the answer as T. HttpResponseMessage is returned as it is, an empty
        /// body gives default(T), and a plain-text body is returned raw when T is string. A timeout
        /// surfaces as HttpClient's own TaskCanceledException.
        /// </summary>
        internal static async Task<T> SendAsync<T>(HttpMethod method, string url, string body, string bearerToken, int timeout)
        {
            // Checked before the request is built, so an offline device fails at once with
            // NoInternetException instead of waiting for the timeout.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                throw new NoInternetException("No internet");

            var request = new HttpRequestMessage(method, url);
            // A null or empty token sends no Authorization header; GuestClient's calls go out this
            // way.
            if (!string.IsNullOrEmpty(bearerToken))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);
            if (body != null)
                request.Content = new StringContent(body, Encoding.UTF8, "application/json");

            HttpResponseMessage response;
            // timeout is in milliseconds, so 50000 cancels the request after 50 seconds.
            using (var cancellation = new CancellationTokenSource(timeout))
                response = await _httpClient.SendAsync(request, cancellation.Token);

            // 403, 404 and 410 are mapped before EnsureSuccessStatusCode so callers can catch them
            // by type. Any other non-success code throws HttpRequestException.
            if (response.StatusCode == HttpStatusCode.Forbidden)
                throw new NoAccessException(url);
            if (response.StatusCode == HttpStatusCode.NotFound || response.StatusCode == HttpStatusCode.Gone)
                throw new ItemNoLongerExistsException(url);
            response.EnsureSuccessStatusCode();

            // The response is handed back undisposed; the caller owns it and must dispose it, as
            // PostSecureAsyncNoRes does.
            if (typeof(T) == typeof(HttpResponseMessage))
                return (T)(object)response;

            using (response)
            {
                string content = response.Content == null ? null : await response.Content.ReadAsStringAsync();
                // An empty or whitespace body, such as a 204 reply, gives default(T): null for
                // reference types, 0 or false for value types.
                if (string.IsNullOrWhiteSpace(content))
                    return default;
                // A string body that is not a JSON string literal is returned raw. For example,
                // abc comes back as abc, while "abc" in quotes is parsed by Json.NET and also
                // yields abc.
                if (typeof(T) == typeof(string) && !content.TrimStart().StartsWith("\""))
                    return (T)(object)content;
                return JsonConvert.DeserializeObject<T>(content, _serializerSettings);
            }
        }

        /// <summary>
        /// Makes a property writable when it has any setter, including private or internal ones,
        /// which the default resolver would leave read-only.
        /// </summary>
        private class NonPublicSetterContractResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                // GetSetMethod(true) also finds non-public accessors; a getter-only property stays
                // unwritable.
                if (!property.Writable && member is PropertyInfo propertyInfo)
                    property.Writable = propertyInfo.GetSetMethod(true) != null;
                return property;
            }
        }
    }
}
