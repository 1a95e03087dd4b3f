/*
 * Hosts the Xamarin.Forms app in a portrait-locked Android activity and wires platform services
 * around it. OnCreate runs a fixed sequence: it sets layout resources, runs base setup and
 * Essentials, attaches crash hooks, initializes Popup, Forms and the third-party components, then
 * builds and loads the App before creating the notification channel. Unhandled exceptions from
 * three sources are wrapped with a label naming their source and passed to LogUnhandledException.
 * Notification taps reach the app through launch extras in OnCreate or, because the activity is
 * single-top, through OnNewIntent. Both paths set App.OpenNotificationPage, and either may send a
 * MessagingCenter message.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Akavache.Sqlite3;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Icu.Util;
using Android.Runtime;
using Android.Widget;
using Android.OS;
using Android.Util;
using AndroidX.Core.App;
using TorreVia.Common.Constants;
using ContextMenu.Droid;
using FFImageLoading.Config;
using FFImageLoading.Forms.Platform;
using Firebase.Iid;
using Microsoft.Identity.Client;
using MobileControls.Android;
using MobileControls.Common.Utils;
using Prism;
using Prism.Ioc;
using Rg.Plugins.Popup;
using SkiaSharp.Views.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using ZXing.Net.Mobile.Forms.Android;


namespace TorreVia.Droid
{
    [Activity(Label = "TorreVia", Theme = "@style/MainTheme", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, LaunchMode = Android.Content.PM.LaunchMode.SingleTop, ScreenOrientation = ScreenOrientation.Portrait, ResizeableActivity = false)]
    public class MainActivity : FormsAppCompatActivity
    {
        public const string TAG = "MainActivity";
        /// <summary>
        /// MyFirebaseMessagingService posts its notifications to this channel ID; on Android 8.0
        /// and later they appear only after CreateNotificationChannel has registered it.
        /// </summary>
        internal static readonly string CHANNEL_ID = "my_notification_channel";
        /// <summary>
        /// MyFirebaseMessagingService uses this as its PendingIntent request code, not as the ID
        /// passed to Notify.
        /// </summary>
        internal static readonly int NOTIFICATION_ID = 100;
        /// <summary>
        /// Set to the running activity in OnCreate, so it is null until the first OnCreate; an
        /// activity recreated later overwrites it.
        /// </summary>
        internal static MainActivity Instance { get; private set; }
        public override void OnBackPressed()
        {
            try
            {
                // The popup library receives the press, with base.OnBackPressed as the fallback it
                // runs when no popup consumes it; any exception is swallowed, and the press is
                // then simply ignored.
                Popup.SendBackPressed(() => base.OnBackPressed());
            }
            catch { }
        }

        /// <summary>
        /// Essentials gets the result first so permission requests it started can complete, then
        /// the base class handles it as usual.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            // Essentials
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Shared sink for the three crash handlers below; its own failures are swallowed so
        /// logging cannot throw a second exception out of a crash handler.
        /// </summary>
        internal static void LogUnhandledException(Exception exception)
        {
            try
            {
                Logger.LogException(exception, nameof(LogUnhandledException), typeof(MainActivity).ToString(), String.Empty,
                                        "D:\\a\\1\\s\\TorreVia\\Code\\TorreVia\\TorreVia.Android\\MainActivity.cs", 94);
            }
            catch { }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Set before base.OnCreate so the Forms activity inflates these toolbar and tab
            // layouts.
            FormsAppCompatActivity.ToolbarResource = Resource.Layout.toolbar;
            FormsAppCompatActivity.TabLayoutResource = Resource.Layout.tabs;

            base.OnCreate(savedInstanceState);

            // Essentials
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);

            Instance = this;

            //create funtion to listen for crashes
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;

            TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;

            AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;

            Popup.Init(this);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            
            // The third-party renderers and services start after Forms.Init and before the App is
            // constructed and loaded.
            InitalizeExternalComponents();

            //for android notification
            var application = new App(new AndroidPlatformInitializer())
            {
                ParentActivityOrWindow = this
            };
                        
            // Any extras count as a notification launch, so OpenNotificationPage is set even when
            // no type is present; the NotificationRecieved message also needs a non-blank type,
            // such as the one MyFirebaseMessagingService puts on its intent.
            if (this.Intent.Extras != null)
             {
                application.OpenNotificationPage = true;
                try
                {
                    var type = this.Intent.GetStringExtra("type");
                    if(!string.IsNullOrWhiteSpace(type))
                    {
                        // Sent before LoadApplication, so only subscribers already registered at
                        // this point receive it.
                        MessagingCenter.Send(new NotificationReceivedMessage(), "NotificationRecieved");
                    }
                }
                catch(Exception ex)
                {
                    Logger.LogException(ex, nameof(OnCreate), typeof(MainActivity).ToString(), String.Empty,
                                          "D:\\a\\1\\s\\TorreVia\\Code\\TorreVia\\TorreVia.Android\\MainActivity.cs", 141);
                }
            }
           
            LoadApplication(application);
      
            
            //Handle Notification

            try 
            {
                // A failure here is logged and startup continues, so MobileControls is still
                // initialized.
                CreateNotificationChannel();
            }
            catch(Exception ex) 
            {
                Logger.LogException(ex, nameof(OnCreate), typeof(MainActivity).ToString(), String.Empty,
                                              "D:\\a\\1\\s\\TorreVia\\Code\\TorreVia\\TorreVia.Android\\MainActivity.cs", 153);
            }
            MobileControls.Android.MobileControls.Init(this);
        }

        /// <summary>
        /// Each handler wraps the original exception as the inner exception of a new one whose
        /// message names the event it came from, so the log shows the source.
        /// </summary>
        private static void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
        {
            var exception = new Exception("TaskSchedulerOnUnobservedTaskException", unobservedTaskExceptionEventArgs.Exception);
            LogUnhandledException(exception);
        }

        private static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            // A thrown object that is not an Exception becomes a null inner exception.
            var exception = new Exception("CurrentDomainOnUnhandledException", unhandledExceptionEventArgs.ExceptionObject as Exception);
            LogUnhandledException(exception);
        }

        private void AndroidEnvironment_UnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
        {
            var exception = new Exception("CRASH RECORDING__AndroidEnvironment_UnhandledExceptionRaiser", e.Exception);
            LogUnhandledException(exception);
        }

        /// <summary>
        /// With single-top launch, a tap arriving while this activity is on top lands here, not in
        /// OnCreate. The intent's extras are not read, so every new intent sets the flag and sends
        /// OpenNotificationMessage. If the current application is not App, the cast throws and the
        /// error is logged.
        /// </summary>
        protected override void OnNewIntent(Android.Content.Intent intent)
        {
            try
            {
                ((App)Xamarin.Forms.Application.Current).OpenNotificationPage = true;
                MessagingCenter.Send(new OpenNotificationMessage(), "OpenNotificationMessage");
            }
            catch(Exception ex)
            {
                Logger.LogException(ex, nameof(OnNewIntent), typeof(MainActivity).ToString(), String.Empty,
                                             "D:\\a\\1\\s\\TorreVia\\Code\\TorreVia\\TorreVia.Android\\MainActivity.cs", 172);
            }
        }
        private void CreateNotificationChannel()
        {
            // Notification channels exist only from API 26, and older versions post without one,
            // so nothing is needed there.
            if ((int)Build.VERSION.SdkInt < 26)
            {  
                return;
            }

            // Creating a channel with an ID that already exists does not add a second one, so this
            // runs harmlessly on every OnCreate.
            var channel = new NotificationChannel(CHANNEL_ID, "Notifications", NotificationImportance.Default)
            {
                Description = "Firebase Cloud Messages appear in this channel"
            };

            var notificationManager = (NotificationManager)GetSystemService(Android.Content.Context.NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }

        /// <summary>
        /// UserDialogs is given this activity, so these calls run from OnCreate after Forms.Init.
        /// </summary>
        private void InitalizeExternalComponents()
        {          
            ZXing.Net.Mobile.Forms.Android.Platform.Init(); 
            UserDialogs.Init(this);
            ContextMenuViewRenderer.Preserve();
            CachedImageRenderer.Init(true);

            // Turns on all four verbose logging switches of the image library and disables the
            // fade animation for images served from cache.
            var config = new FFImageLoading.Config.Configuration
            {
                VerboseLogging = true,
                VerbosePerformanceLogging = true,
                VerboseMemoryCacheLogging = true,
                VerboseLoadingCancelledLogging = true,
                FadeAnimationForCachedImages = false
            };

            FFImageLoading.ImageService.Instance.Initialize(config);
        }

        /// <summary>
        /// Exceptions from the base lifecycle call are logged and swallowed instead of ending the
        /// app; OnPause below does the same.
        /// </summary>
        protected override void OnResume()
        {
            try
            {
                base.OnResume();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnResume), typeof(MainActivity).ToString(), String.Empty,
                                             "D:\\a\\1\\s\\TorreVia\\Code\\TorreVia\\TorreVia.Android\\MainActivity.cs", 187);
            }
        }

        protected override void OnPause()
        {
            try
            {
                base.OnPause();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnPause), typeof(MainActivity).ToString(), String.Empty,
                                             "D:\\a\\1\\s\\TorreVia\\Code\\TorreVia\\TorreVia.Android\\MainActivity.cs", 202);
            }
        }

        /// <summary>
        /// After the base handling, the result goes to MSAL so an interactive sign-in that returned
        /// through an activity result can finish.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            AuthenticationContinuationHelper.SetAuthenticationContinuationEventArgs(requestCode, resultCode, data);
        }
    }
}
