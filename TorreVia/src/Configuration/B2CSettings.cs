/*
 * Holds Azure AD B2C settings and builds authority URLs as base plus policy name.
 */
using Xamarin.Forms;

namespace TorreVia.Configuration
{
    public class B2CSettings
    {
       
        /// <summary>
        /// Read on every access, so Authority follows the App's SocialLoginOnly flag as it stands
        /// at the time of the call.
        /// </summary>
        public static string PolicySignUpSignIn => (Application.Current as App).SocialLoginOnly == true? "B2C_1A_TorreViaSignupSignin_SocialOnly" : "B2C_1A_TorreViaSignupSignin";
        public static string PolicyEditProfile => "B2C_1A_TorreViaEditProfile";
        public static string PolicyChangePhoneNumber => "B2C_1A_TorreViaChangePhoneNumber";
        public static string IOSKeyChainGroup => "com.microsoft.adalcache";
        public string AuthorityName { get; set; }
        public string Tenant { get; set; }
        public string ClientID { get; set; }
        public string[] Scopes { get; set; }

        /// <summary>
        /// Made from AuthorityName and Tenant, both of which must be set before any Authority
        /// property is read.
        /// </summary>
        public string AuthorityBase => $"https://{AuthorityName}/tfp/{Tenant}/";

        public string Authority => $"{AuthorityBase}{PolicySignUpSignIn}";
        public string AuthorityEditProfile => $"{AuthorityBase}{PolicyEditProfile}";
        public string AuthorityChangePhoneNumber => $"{AuthorityBase}{PolicyChangePhoneNumber}";
        public string AuthorityPasswordReset => $"{AuthorityBase}B2C_1A_TorreViaPasswordReset";
    }
}
