/*
 * Receives Firebase Cloud Messaging events and bridges them to the shared app. A new registration
 * token goes out through MessagingCenter as PNSHandelRecieved. Each data message with title, body,
 * type and subtype becomes a local notification on MainActivity's channel, and tapping it reopens
 * MainActivity with type and subtype as extras. NotificationRecieved is sent right after posting,
 * without waiting for a tap. Failures inside either handler's try block are logged and not
 * rethrown.
 */
using System;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Util;

using TorreVia.Common.Constants;
using TorreVia.Common.Utils;

using Firebase.Messaging;

using AndroidX.Core.App;
using MobileControls.Common.Utils;
using Xamarin.Forms;
namespace TorreVia.Droid
{
    /// <summary>
    /// The intent filter lets Firebase deliver token and message events to this service.
    /// </summary>
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        const string TAG = "MyFirebaseMsgService";
        #region Public Methods

        // Called whenever Firebase issues or rotates the token, so registration can repeat over
        // the app's life.
        public override void OnNewToken(string p0)
        {
            try
            {
                base.OnNewToken(p0);
                Log.Debug(TAG, "New token received");
                SendRegistrationToServer(p0);
            }
            catch(Exception ex)
            {
                Logger.LogException(ex, nameof(OnNewToken), typeof(MyFirebaseMessagingService).ToString(), String.Empty,
                                            "D:\\a\\1\\s\\TorreVia\\Code\\TorreVia\\TorreVia.Android\\MyFirebaseMessagingService.cs", 47);
            }
        }


        public override void OnMessageReceived(RemoteMessage p0)
        {
            Log.Debug(TAG, "From: " + p0.From);

            try
            {
                // All four keys are read before anything is posted, so an error reading any of
                // them skips the notification and is only logged.
                string title = p0.Data["title"];
                string body = p0.Data["body"];
                string type = p0.Data["type"];
                string subtype = p0.Data["subtype"];

                SendNotification(title, body, type, subtype);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnMessageReceived), typeof(MyFirebaseMessagingService).ToString(), String.Empty,
                                          "D:\\a\\1\\s\\TorreVia\\Code\\TorreVia\\TorreVia.Android\\MyFirebaseMessagingService.cs", 69);
            }
        }

        #endregion

        #region Private Methods
        void SendRegistrationToServer(string token)
        {
            try
            {
                PushNotificationRegistrationMessage pn = new PushNotificationRegistrationMessage();
                // The token goes both on the message object and as the message argument, so
                // subscribers can read either.
                pn.PNSHandel = token;
                MessagingCenter.Send<PushNotificationRegistrationMessage, string>(pn, "PNSHandelRecieved", token);
                Log.Debug(TAG, "Successful registration of token");
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(SendRegistrationToServer), typeof(MyFirebaseMessagingService).ToString(), String.Empty,
                                          "D:\\a\\1\\s\\TorreVia\\Code\\TorreVia\\TorreVia.Android\\MyFirebaseMessagingService.cs", 86);
            }
        }

        void SendNotification(string title, string body, string type, string subtype)
        {
            var intent = new Intent(this, typeof(MainActivity));
            // With MainActivity's single-top launch mode, ClearTop reuses a running MainActivity,
            // which then receives the tap in OnNewIntent rather than OnCreate.
            intent.AddFlags(ActivityFlags.ClearTop);
            intent.PutExtra("type", type);
            intent.PutExtra("subtype", subtype);
            // The fixed request code with UpdateCurrent makes these notifications share one
            // PendingIntent whose extras are replaced each time, so tapping an older notification
            // delivers the newest type and subtype; OneShot lets it fire only once.
            PendingIntent pendingIntent = PendingIntent.GetActivity(this, MainActivity.NOTIFICATION_ID, intent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent);
            
            NotificationCompat.Builder notificationBuilder = new NotificationCompat.Builder(this, MainActivity.CHANNEL_ID)
                .SetSmallIcon(Resource.Drawable.ic_logo)
                .SetContentTitle(title)
                .SetContentText(body)
                .SetAutoCancel(true)
                .SetContentIntent(pendingIntent);

            NotificationManager notificationManager = NotificationManager.FromContext(this);
            // The fixed ID 0 means each new notification replaces the previous one in the shade.
            notificationManager.Notify(0, notificationBuilder.Build());
            //Open messages tab
            MessagingCenter.Send(new NotificationReceivedMessage(), "NotificationRecieved");
        }
        #endregion
    }
}
