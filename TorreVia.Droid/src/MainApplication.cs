/*
 * Tracks the current activity for the CurrentActivity plugin. The application registers itself for
 * activity lifecycle callbacks in OnCreate, then stores the activity on create, start and resume
 * and ignores the other events.
 */
using System;
using Android.App;
using Android.OS;
using Android.Runtime;

namespace TorreVia.Droid
{
    [Application(Icon = "@drawable/ic_launcher")]
    public class MainApplication : Application, Application.IActivityLifecycleCallbacks
    {
        /// <summary>
        /// Constructor taking a JNI handle, which Xamarin.Android uses when the Java side creates
        /// the application object.
        /// </summary>
        public MainApplication(IntPtr handle, JniHandleOwnership transer)
            : base(handle, transer) { }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityDestroyed(Activity activity)
        {
          //no implemenataion needed
        }

        public void OnActivityPaused(Activity activity)
        {
            //no implemenataion needed
        }

        public void OnActivityResumed(Activity activity)
        {
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
            //no implemenataion needed
        }

        public void OnActivityStarted(Activity activity)
        {
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityStopped(Activity activity)
        {
            //no implemenataion needed
        }

        public override void OnCreate()
        {
            base.OnCreate();
            // Registered once per process; from then on the callbacks fire for every activity,
            // including MainActivity.
            RegisterActivityLifecycleCallbacks(this);
        }

        public override void OnTerminate()
        {
            base.OnTerminate();
            // Android calls OnTerminate only in emulated process environments, not on devices, so
            // this unregistration rarely runs.
            UnregisterActivityLifecycleCallbacks(this);
        }
    }
}
