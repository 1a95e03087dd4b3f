/*
 * Provides helpers for the signed-in user. It decodes ID token claims and reads and writes the
 * current user and country in the Akavache caches. Updating or reading the country also sets the
 * country fields on the App instance, which B2CSettings uses to choose its sign-up policy. These
 * methods assume Application.Current is an App.
 */
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using System.Text;
using TorreVia.Model;
using TorreVia.Common.Constants;
using Akavache;
using System.Reactive.Linq;

namespace TorreVia.Common.Utils
{
    public static class Authentication
    {
        public static JObject ParseIdToken(string idtoken)
        {
            // Get the claims from the clearly encoded center part of the Id Token.
            // See this link for more details about the format of the Id Token:
            // http://openid.net/specs/openid-connect-basic-1_0-32.html#id_token
            idtoken = idtoken.Split('.')[1];
            idtoken = Base64UrlDecode(idtoken);
            return JObject.Parse(idtoken);
        }

        public static async Task<User> GetUserFromCache()
        {    
            // Try to get user from the user account and fallback to the local machine.
            var user = await BlobCache.UserAccount.GetObject<User>("CurrentUser").Catch(Observable.Return<User>(null));

            if (user == null)
            {
                user = await BlobCache.LocalMachine.GetObject<User>("CurrentUser").Catch(Observable.Return<User>(null));

                // A user found only in the machine cache is copied back into the user account
                // cache, so the next read succeeds on the first lookup.
                if (user != null)
                    await BlobCache.UserAccount.InsertObject("CurrentUser", user);
                else
                    user = new User();
            }

            return user;
        }

        /// <summary>
        /// Writes to both caches so that GetUserFromCache finds the user whichever store it checks.
        /// </summary>
        public static async Task UpdateUserInCache(User userDetails)
        {
            await BlobCache.UserAccount.InsertObject<User>("CurrentUser", userDetails);
            await BlobCache.LocalMachine.InsertObject<User>("CurrentUser", userDetails);
        }

        public static async Task<CountryListItem> GetUserCountryFromCache()
        {
            // Use the user account for country code
            return await BlobCache.UserAccount.GetObject<CountryListItem>("UserCountry").Catch(Observable.Return< CountryListItem > (new CountryListItem()));
        }

        public static async Task UpdateUserCountryInCache(CountryListItem country)
        {
            await BlobCache.UserAccount.InsertObject<CountryListItem>("UserCountry", country);
            (Xamarin.Forms.Application.Current as App).SocialLoginOnly = Constants.Constants.COUNTRIES_WITH_SOCIAL_ONLY_LOGIN.Contains(country.Name);
            (Xamarin.Forms.Application.Current as App).UserCountry = country.Name;

        }

        public static async Task<bool> IsUserCountrySocialOnlyLogin()
        {
            var currentCountry = await GetUserCountryFromCache();
            (Xamarin.Forms.Application.Current as App).UserCountry = currentCountry.Name;
            return (Constants.Constants.COUNTRIES_WITH_SOCIAL_ONLY_LOGIN.Contains(currentCountry.Name));

        }

        private static string Base64UrlDecode(string s)
        {
            s = s.Replace('-', '+').Replace('_', '/');
            // Restores the padding that Base64Url omits. For example, a length of 10 gives (4 - 2)
            // % 4 = 2, so two "=" are added; a length that is a multiple of 4 gets none.
            s = s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=');
            var byteArray = System.Convert.FromBase64String(s);
            var decoded = Encoding.UTF8.GetString(byteArray, 0, byteArray.Count());

            return decoded;
        }
    }
}
