/*
 * Opens this app's page in the Android system settings, where the user can change its permissions
 * and other options. It is registered with the Xamarin.Forms DependencyService, so shared code
 * reaches it through IAppSettings.
 */
using Android.Content;
using Android.Net;
using TorreVia.Common.DependancyService;
using Xamarin.Essentials;
using Log = MobileControls.Common.Utils.Logger;

[assembly: Xamarin.Forms.Dependency(typeof(TorreVia.Droid.DependancyObjects.AppSettings))]
namespace TorreVia.Droid.DependancyObjects
{
    public class AppSettings : IAppSettings
    {

        //Opens the app within device settings to allow the user to modify permissions or other settings
        public void OpenAppSettings()
        {
            Android.App.Activity activity = Platform.CurrentActivity;
            Intent intent = new Intent();
            intent.SetAction(Android.Provider.Settings.ActionApplicationDetailsSettings);
            intent.AddCategory(Intent.CategoryDefault);
            // The package: URI is built from the app's own package name, which selects this app's
            // details page.
            intent.SetData(Uri.Parse("package:" + Platform.AppContext.PackageName));
            // NewTask opens the settings page as a separate task, and NoHistory with
            // ExcludeFromRecents keep it out of the history stack and the recent apps list once
            // the user leaves.
            ActivityFlags flags = ActivityFlags.NewTask | ActivityFlags.NoHistory | ActivityFlags.ExcludeFromRecents;
            intent.SetFlags(flags);
            activity.StartActivity(intent);
        }
    }
}
