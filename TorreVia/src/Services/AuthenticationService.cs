/*
 * Signs the user in and out against Azure AD B2C through MSAL and turns each token result into a
 * UserContext. One MSAL client is built on first use. Its token cache is saved to a file, so
 * silent token requests after a restart still find the account. Sign-in, profile edit, password
 * reset and phone-number change all go through AcquireTokenInteractiveAsync, each with its own
 * authority. Every successful result, silent or interactive, passes through UpdateUserInfo, which
 * also records on the App whether the account is social or phone-based.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensibility;
using TorreVia.Common.Utils;
using TorreVia.Configuration;
using TorreVia.Interfaces;
using TorreVia.Model;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorreVia.Services
{
    /// <summary>
    /// The B2C sign-in flows on MSAL. The sign-up/sign-in authority is built on every call, because
    /// its policy follows App.SocialLoginOnly. A platform that shows the sign-in page itself hands
    /// in an ICustomWebUi through the DependencyService; otherwise MSAL opens the system browser.
    /// </summary>
    public class AuthenticationService : IAuthenticationService
    {
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Null until PublicClientApplication is first read; after that the same instance and its
        /// cache hooks serve every call.
        /// </summary>
        private IPublicClientApplication _publicClientApplication;

        public AuthenticationService(IConfiguration configuration)
        {
            _configuration = configuration;
            // A restarted app knows the kind of account before its first token refresh.
            if (Application.Current is App app)
                app.IsMobileUser = Preferences.Get(nameof(App.IsMobileUser), false);
        }

        private B2CSettings Settings => _configuration.B2CSettings;

        private IPublicClientApplication PublicClientApplication
        {
            get
            {
                // Created on first access rather than in the constructor. The redirect URI uses
                // the msal-prefixed client-id scheme that MSAL listens on for the sign-in
                // callback.
                if (_publicClientApplication == null)
                {
                    _publicClientApplication = PublicClientApplicationBuilder.Create(Settings.ClientID)
                        .WithB2CAuthority(Settings.Authority)
                        .WithIosKeychainSecurityGroup(B2CSettings.IOSKeyChainGroup)
                        .WithRedirectUri($"msal{Settings.ClientID}://auth")
                        .Build();
                    // The file hooks are attached before any token call, so the very first cache
                    // read already loads the saved accounts.
                    KeepTokenCacheInAppData(_publicClientApplication.UserTokenCache);
                }
                return _publicClientApplication;
            }
        }

        public Task<UserContext> SignInAsync() => AcquireTokenInteractiveAsync(Settings.Authority);

        public async Task<UserContext> AcquireToken(bool withForceRefresh = false)
        {
            try
            {
                // Prefers an account cached under the sign-up/sign-in policy and falls back to any
                // cached account. With none, account is null and the silent call fails with an
                // MsalException, which is rethrown below.
                var account = (await PublicClientApplication.GetAccountsAsync(B2CSettings.PolicySignUpSignIn)).FirstOrDefault()
                    ?? (await PublicClientApplication.GetAccountsAsync()).FirstOrDefault();
                var authenticationResult = await PublicClientApplication.AcquireTokenSilent(Settings.Scopes, account)
                    .WithB2CAuthority(Settings.Authority)
                    .WithForceRefresh(withForceRefresh)
                    .ExecuteAsync();
                return UpdateUserInfo(authenticationResult);
            }
            catch (MsalException ex)
            {
                // Only MSAL failures are wrapped. The message is kept, but the MSAL error code is
                // not passed on.
                throw new TokenFetchException(ex.Message);
            }
        }

        public async Task<UserContext> SignOutAsync()
        {
            // Removes every cached account; the AfterAccess hook then rewrites msal.cache with the
            // emptied cache.
            foreach (var account in await PublicClientApplication.GetAccountsAsync())
                await PublicClientApplication.RemoveAsync(account);
            return new UserContext { IsLoggedOn = false };
        }

        public Task<UserContext> EditProfileAsync() => AcquireTokenInteractiveAsync(Settings.AuthorityEditProfile);

        public Task<UserContext> ResetPasswordAsync() => AcquireTokenInteractiveAsync(Settings.AuthorityPasswordReset);

        public Task<UserContext> ResetPhoneNumberAsync() => AcquireTokenInteractiveAsync(Settings.AuthorityChangePhoneNumber);

        private async Task<UserContext> AcquireTokenInteractiveAsync(string authority)
        {
            // Prompt.SelectAccount makes the page offer an account choice instead of silently
            // reusing the current one.
            var builder = PublicClientApplication.AcquireTokenInteractive(Settings.Scopes)
                .WithB2CAuthority(authority)
                .WithPrompt(Prompt.SelectAccount);
            // The parent activity or window is passed only when the App has one; on Android MSAL
            // needs it to start the sign-in UI.
            if ((Application.Current as App)?.ParentActivityOrWindow is object parent)
                builder = builder.WithParentActivityOrWindow(parent);
            // DependencyService.Get returns null when no ICustomWebUi is registered, and the
            // builder is then left unchanged.
            var customWebUi = DependencyService.Get<ICustomWebUi>();
            if (customWebUi != null)
                builder = builder.WithCustomWebUi(customWebUi);
            try
            {
                return UpdateUserInfo(await builder.ExecuteAsync());
            }
            catch (MsalClientException ex) when (ex.ErrorCode == MsalError.WebviewUnavailable)
            {
                // A missing browser becomes its own exception type so callers can tell it apart;
                // other MSAL errors propagate unchanged.
                throw new SystemBrowserNotAvailableException(ex.Message);
            }
        }

        /// <summary>
        /// Fills the UserContext from the id token's claims, and records on the App whether the
        /// account signed in through a social identity provider or with a phone number.
        /// </summary>
        private UserContext UpdateUserInfo(AuthenticationResult authenticationResult)
        {
            // Each claim is read with ?., so a claim that comes back null leaves the matching
            // field null instead of throwing.
            var claims = Authentication.ParseIdToken(authenticationResult.IdToken);
            // EMailAddress takes the first entry of the B2C "emails" array. When that array is
            // absent or empty, it falls back to the single "email" claim.
            var userContext = new UserContext
            {
                AuthenticationResult = authenticationResult,
                AccessToken = authenticationResult.AccessToken,
                IsLoggedOn = true,
                Name = claims["name"]?.ToString(),
                UserIdentifier = claims["oid"]?.ToString(),
                GivenName = claims["given_name"]?.ToString(),
                FamilyName = claims["family_name"]?.ToString(),
                EMailAddress = (claims["emails"] as Newtonsoft.Json.Linq.JArray)?.FirstOrDefault()?.ToString() ?? claims["email"]?.ToString(),
                PhoneNumber = claims["phone_number"]?.ToString()
            };
            if (Application.Current is App app)
            {
                // The idp claim names an external identity provider, so its presence marks a
                // social login.
                app.AccountIsSocialLogin = claims["idp"] != null;
                // A mobile user has a phone number and no e-mail; an account with both counts as
                // an e-mail user. The value is stored so the constructor can restore it after a
                // restart.
                app.IsMobileUser = !string.IsNullOrEmpty(userContext.PhoneNumber) && string.IsNullOrEmpty(userContext.EMailAddress);
                Preferences.Set(nameof(App.IsMobileUser), app.IsMobileUser);
            }
            return userContext;
        }

        /// <summary>
        /// Keeps MSAL's token cache in the app's data folder, so a restarted app stays signed in.
        /// </summary>
        private static void KeepTokenCacheInAppData(ITokenCache tokenCache)
        {
            // One file in the app's data folder, shared by all accounts in the cache.
            string cacheFile = Path.Combine(FileSystem.AppDataDirectory, "msal.cache");
            tokenCache.SetBeforeAccess(args =>
            {
                // The file is reloaded before each MSAL cache access; when it does not exist, the
                // cache is left unchanged.
                if (File.Exists(cacheFile))
                    args.TokenCache.DeserializeMsalV3(File.ReadAllBytes(cacheFile));
            });
            tokenCache.SetAfterAccess(args =>
            {
                // Written only when MSAL reports a change, such as a new token or a removed
                // account.
                if (args.HasStateChanged)
                    File.WriteAllBytes(cacheFile, args.TokenCache.SerializeMsalV3());
            });
        }
    }
}
