/*
 * Launcher activity shown with the splash theme. It sets the Forms tab and toolbar layouts before
 * base.OnCreate, then starts MainActivity. NoHistory keeps it off the back stack, so pressing back
 * never returns to it.
 */
namespace TorreVia.Droid
{
    using Android.OS;
	using Android.App;
	using Android.Content.PM;
	using MobileControls.CustomRenderers;
    using FFImageLoading.Forms.Platform;
    using Xamarin.Forms.Platform.Android;
    using TorreVia.Common.DependancyService;
    using static Android.Provider.Settings;
    using Xamarin.Essentials;

	[Activity(Icon = "@drawable/ic_launcher", Theme = "@style/Theme.Splash", NoHistory = true, MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait, ResizeableActivity = false)]
	public class SplashScreenActivity : FormsAppCompatActivity
	{
        protected override void OnCreate(Bundle savedInstanceState)
        {
            FormsAppCompatActivity.TabLayoutResource = Resource.Layout.navigation_tabs;
            FormsAppCompatActivity.ToolbarResource = Resource.Layout.toolbar;
            base.OnCreate(savedInstanceState);
            base.StartActivity(typeof(MainActivity));

        }
    }
}
