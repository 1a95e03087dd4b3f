using System;
using Android.Gms.Tasks;
using Android.OS;
using TorreVia.Common.DependancyService;
using Firebase.Iid;

using Log = MobileControls.Common.Utils.Logger;

[assembly: Xamarin.Forms.Dependency(typeof(TorreVia.Droid.DependancyObjects.NotificationHelper))]
namespace TorreVia.Droid.DependancyObjects
{
    public class NotificationHelper : INotificationHelper
    {
        /// <summary>
        /// Both register and unregister attach the same listener, and its success handler deletes
        /// the instance ID: Firebase then issues a new token, which OnNewToken hands to the app, and
        /// the app registers it with the cloud unless it is signing out.
        /// </summary>
        public void RegisterForPushNotifications()
        {
            try
            {
                FirebaseInstanceId.Instance.GetInstanceId().AddOnSuccessListener(new FirebaseOnSuccessListener());
            }
            catch (Exception ex)
            {
                Log.LogException(ex);
            }
        }
        public void UnregisterForPushNotifications()
        {
            try
            {
                FirebaseInstanceId.Instance.GetInstanceId().AddOnSuccessListener(new FirebaseOnSuccessListener());
            }
            catch (Exception ex)
            {
                Log.LogException(ex);
            }
        }

        public void UpdateNotificationCount(int number)
        {
        }
    }

    public class FirebaseOnSuccessListener : Java.Lang.Object, IOnSuccessListener
    {
        /// <summary>
        /// DeleteInstanceId is a blocking call and must not run on the main thread, so it runs on a
        /// new background thread.
        /// </summary>
        void IOnSuccessListener.OnSuccess(Java.Lang.Object result)
        {
            var thread = new System.Threading.Thread(() =>
            {
                try
                {
                    var instance = FirebaseInstanceId.Instance;
                    instance.DeleteInstanceId();
                }
                catch (Exception ex)
                {
                    Log.LogException(ex);
                }
            });

            thread.Start();
        }
    }
}
