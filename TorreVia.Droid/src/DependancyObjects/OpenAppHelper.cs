/*
 * Opens the app picked by alexaOrGoogle, or its store listing through a market URI when that app
 * can't be launched, and returns the outcome as a completed task.
 */
using Android.App;
using TorreVia.Common.DependancyService;
using System.Threading.Tasks;
using TorreVia.Common.Constants;

[assembly: Xamarin.Forms.Dependency(typeof(TorreVia.Droid.DependancyObjects.OpenAppHelper))]
namespace TorreVia.Droid.DependancyObjects
{
    public class OpenAppHelper : Activity, IOpenAppHelper
    {
        public Task<bool> Launch(ELinkAccountType alexaOrGoogle)
        {
            try
            {
                // Any enum value other than Alexa selects the second package name.
                var launchIntent = Android.App.Application.Context.PackageManager.GetLaunchIntentForPackage(alexaOrGoogle == ELinkAccountType.Alexa ? "com.amazon.dee.app" : "com.google.android.apps.chromecast.app");

                // GetLaunchIntentForPackage returns null when the package is not installed or has
                // no launcher activity, which sends control to the store branch.
                if (launchIntent != null)
                {
                    launchIntent.AddFlags(Android.Content.ActivityFlags.NewTask);
                    MainActivity.Instance.StartActivity(launchIntent);//null pointer check in case package name was not found

                }
                else
                {
                    // If nothing handles the market scheme, StartActivity throws; the catch logs
                    // it and the result is false.
                    launchIntent = new Android.Content.Intent(Android.Content.Intent.ActionView);
                    launchIntent.AddFlags(Android.Content.ActivityFlags.NewTask);
                    launchIntent.SetData(Android.Net.Uri.Parse("market://details?id=" + (alexaOrGoogle == ELinkAccountType.Alexa ? "com.amazon.dee.app" : "com.google.android.apps.chromecast.app")));
                    MainActivity.Instance.StartActivity(launchIntent);
                }
                // True means StartActivity returned, not that the target app actually opened.
                return Task.FromResult<bool>(true);
            }
            catch (System.Exception ex)
            {
                MobileControls.Common.Utils.Logger.LogException(ex, nameof(Launch), typeof(OpenAppHelper).ToString());
                return Task.FromResult<bool>(false);
            }
        }
    }
}
