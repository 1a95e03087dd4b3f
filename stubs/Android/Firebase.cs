// Stands in for Google Play services' Android.Gms.Tasks and Firebase (Firebase.Iid, Firebase.Messaging):
// an instance id with its push token, deleting it issues a new token to the app's messaging service
// (OnNewToken), and the phone delivers push messages through FirebaseMessagingService.Deliver.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Host;

namespace Android.Gms.Tasks
{
    public interface IOnSuccessListener
    {
        void OnSuccess(Java.Lang.Object result);
    }

    /// <summary>A task that is complete when made; a success listener runs on the main thread.</summary>
    public class Task : Java.Lang.Object
    {
        internal Task(Java.Lang.Object result) { Result = result; }
        public Java.Lang.Object Result { get; }
        public bool IsSuccessful => true;

        public Task AddOnSuccessListener(IOnSuccessListener listener)
        {
            MainLoop.Post(() => listener.OnSuccess(Result));
            return this;
        }
    }
}

namespace Firebase.Iid
{
    public interface IInstanceIdResult
    {
        string Id { get; }
        string Token { get; }
    }

    public class FirebaseInstanceId : Java.Lang.Object
    {
        static readonly Random random = new Random();
        string id, token;

        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        /// <summary>The current push token (made with the instance id on first use).</summary>
        public string Token { get { lock (this) { Ensure(); return token; } } }

        public Android.Gms.Tasks.Task GetInstanceId()
        {
            lock (this)
            {
                Ensure();
                return new Android.Gms.Tasks.Task(new InstanceIdResult(id, token));
            }
        }

        /// <summary>Deletes the instance id and its token; a new pair is made and the new token goes to the
        /// app's messaging service, as FCM does.</summary>
        public void DeleteInstanceId()
        {
            lock (this) { id = null; token = null; Ensure(); }
            Firebase.Messaging.FirebaseMessagingService.NewToken(Token);
        }

        void Ensure()
        {
            if (id != null) return;
            id = NewString(11, "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789-_");
            token = id + ":APA91b" + NewString(134, "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789-_");
        }

        static string NewString(int length, string alphabet)
        {
            lock (random) return new string(Enumerable.Range(0, length).Select(_ => alphabet[random.Next(alphabet.Length)]).ToArray());
        }

        sealed class InstanceIdResult : Java.Lang.Object, IInstanceIdResult
        {
            public InstanceIdResult(string id, string token) { Id = id; Token = token; }
            public string Id { get; }
            public string Token { get; }
        }
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(string from, IDictionary<string, string> data) { From = from; Data = new Dictionary<string, string>(data ?? new Dictionary<string, string>()); }
        public string From { get; }
        public IDictionary<string, string> Data { get; }
    }

    public class FirebaseMessagingService : Android.App.Service
    {
        public FirebaseMessagingService() { }

        public virtual void OnNewToken(string token) { }
        public virtual void OnMessageReceived(RemoteMessage message) { }

        /// <summary>The app's messaging service class: the loaded subclass of FirebaseMessagingService.</summary>
        static Type ServiceType() =>
            AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                .FirstOrDefault(t => typeof(FirebaseMessagingService).IsAssignableFrom(t) && t != typeof(FirebaseMessagingService) && !t.IsAbstract);

        internal static void NewToken(string token)
        {
            var type = ServiceType();
            if (type == null) return;
            var service = (FirebaseMessagingService)Activator.CreateInstance(type);
            service.OnNewToken(token);
        }

        /// <summary>Host entry point: a push message arrives. As FCM does, a new service instance gets it on
        /// a worker thread; this returns when OnMessageReceived has returned.</summary>
        public static void Deliver(RemoteMessage message)
        {
            var type = ServiceType() ?? throw new InvalidOperationException("The app has no FirebaseMessagingService.");
            var worker = new System.Threading.Thread(() => ((FirebaseMessagingService)Activator.CreateInstance(type)).OnMessageReceived(message)) { Name = "Firebase-Messaging" };
            worker.Start();
            worker.Join();
        }
    }
}
