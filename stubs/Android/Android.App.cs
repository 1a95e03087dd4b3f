// Stands in for Android.App: Application (process-wide context, activity lifecycle callbacks), Activity (the
// lifecycle that the phone stand-in drives through the public Perform* entry points, each run on the main
// thread), Service, notifications and channels, PendingIntent, ActivityManager (this machine's processes)
// and the manifest attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        static readonly List<IActivityLifecycleCallbacks> callbacks = new List<IActivityLifecycleCallbacks>();

        public Application() { Current = this; }
        protected Application(IntPtr javaReference, JniHandleOwnership transfer) : this() { }

        /// <summary>The application context (the process's Application object).</summary>
        public static Context Context => Current;
        internal static Application Current { get; private set; }

        public virtual void OnCreate() { }
        public virtual void OnTerminate() { }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) { lock (callbacks) callbacks.Add(callback); }
        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) { lock (callbacks) callbacks.Remove(callback); }

        internal static void Dispatch(Action<IActivityLifecycleCallbacks> call)
        {
            IActivityLifecycleCallbacks[] list;
            lock (callbacks) list = callbacks.ToArray();
            foreach (var c in list) call(c);
        }

        // Host entry points: the process start and end.
        public void PerformCreate() => MainLoop.Run(OnCreate);
        /// <summary>
        /// Devices never call OnTerminate on Android, but here the host's PerformTerminate runs it
        /// when the process ends.
        /// </summary>
        public void PerformTerminate() => MainLoop.Run(OnTerminate);

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityStarted(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityStopped(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityDestroyed(Activity activity);
        }
    }

    public class Activity : ContextWrapper
    {
        public Activity() { Window = new Window(this); }

        public Intent Intent { get; set; }
        public Window Window { get; }
        public View CurrentFocus => Window.Focused;
        public Application Application => Application.Current;
        public bool IsFinishing { get; private set; }

        public void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            Intents.OnFinished(this);
        }

        public void SetContentView(View view) => Window.SetContentView(view);

        protected virtual void OnCreate(Bundle savedInstanceState) => Application.Dispatch(c => c.OnActivityCreated(this, savedInstanceState));
        protected virtual void OnStart() => Application.Dispatch(c => c.OnActivityStarted(this));
        protected virtual void OnRestart() { }
        protected virtual void OnResume() => Application.Dispatch(c => c.OnActivityResumed(this));
        protected virtual void OnPause() => Application.Dispatch(c => c.OnActivityPaused(this));
        protected virtual void OnStop() => Application.Dispatch(c => c.OnActivityStopped(this));
        protected virtual void OnDestroy() => Application.Dispatch(c => c.OnActivityDestroyed(this));
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnBackPressed() => Finish();
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        // Host entry points: the phone calls these at Android's times; each runs on the main thread.
        public void PerformCreate(Bundle savedInstanceState = null) => MainLoop.Run(() => OnCreate(savedInstanceState));
        public void PerformStart() => MainLoop.Run(OnStart);
        public void PerformRestart() => MainLoop.Run(OnRestart);
        public void PerformResume() => MainLoop.Run(OnResume);
        public void PerformPause() => MainLoop.Run(OnPause);
        public void PerformStop() => MainLoop.Run(OnStop);
        public void PerformDestroy() => MainLoop.Run(OnDestroy);
        public void PerformNewIntent(Intent intent) => MainLoop.Run(() => OnNewIntent(intent));
        public void PerformActivityResult(int requestCode, Result resultCode, Intent data) => MainLoop.Run(() => OnActivityResult(requestCode, resultCode, data));
        public void PerformBackPressed() => MainLoop.Run(OnBackPressed);
        public void PerformRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) =>
            MainLoop.Run(() => OnRequestPermissionsResult(requestCode, permissions, grantResults));
    }

    /// <summary>
    /// Service here has no members, unlike Android's abstract Service, whose subclasses must
    /// implement OnBind.
    /// </summary>
    public class Service : ContextWrapper { }

    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
    }

    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; internal set; }
        public int SmallIcon { get; internal set; }
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public bool AutoCancel { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
        public override string ToString() => $"{Title}: {Text}";
    }

    /// <summary>The status bar's notifications: what is posted shows in Active until it is tapped (Tap) or cancelled.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        static readonly NotificationManager instance = new NotificationManager();
        readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();
        readonly SortedDictionary<int, Notification> active = new SortedDictionary<int, Notification>();

        public static NotificationManager FromContext(Context context) => instance;
        internal static NotificationManager Instance => instance;

        /// <summary>Raised when a notification is posted (id, notification).</summary>
        public static event Action<int, Notification> Posted;

        public void CreateNotificationChannel(NotificationChannel channel) { lock (this) channels[channel.Id] = channel; }

        public void Notify(int id, Notification notification)
        {
            lock (this)
            {
                // From Android 8 a notification on a channel that was never created is dropped.
                if ((int)Build.VERSION.SdkInt >= 26 && (notification.ChannelId == null || !channels.ContainsKey(notification.ChannelId)))
                {
                    Android.Util.Log.Error("NotificationService", "No Channel found for pkg=" + Android.Host.Package.Name + ", channelId=" + notification.ChannelId);
                    return;
                }
                active[id] = notification;
            }
            Posted?.Invoke(id, notification);
        }

        public void Cancel(int id) { lock (this) active.Remove(id); }

        public IReadOnlyDictionary<int, Notification> Active { get { lock (this) return new Dictionary<int, Notification>(active); } }

        /// <summary>The user taps notification <paramref name="id"/>: its content intent is sent, and it goes if auto-cancel.</summary>
        public bool Tap(int id)
        {
            Notification n;
            lock (this)
            {
                if (!active.TryGetValue(id, out n)) return false;
                if (n.AutoCancel) active.Remove(id);
            }
            n.ContentIntent?.Send();
            return true;
        }
    }

    [Flags]
    public enum PendingIntentFlags { OneShot = 0x40000000, NoCreate = 0x20000000, CancelCurrent = 0x10000000, UpdateCurrent = 0x08000000, Immutable = 0x04000000, Mutable = 0x02000000 }

    public class PendingIntent : Java.Lang.Object
    {
        readonly Context context;
        bool used;

        PendingIntent(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        { this.context = context; RequestCode = requestCode; Intent = intent; Flags = flags; }

        public int RequestCode { get; }
        public Intent Intent { get; }
        public PendingIntentFlags Flags { get; }

        /// <summary>
        /// Each call builds a new PendingIntent in this stub, and only OneShot has an effect,
        /// through Send. On Android an equal intent with the same request code gives back the
        /// existing PendingIntent: NoCreate then yields null when none exists, CancelCurrent
        /// replaces it and UpdateCurrent refreshes its extras.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(context, requestCode, intent, flags);

        /// <summary>Starts the activity, as the system does when the user taps; a one-shot intent works once.</summary>
        public void Send()
        {
            // A second send of a one-shot intent throws InvalidOperationException here, where
            // Android throws PendingIntent.CanceledException.
            if (used) throw new InvalidOperationException("PendingIntent.CanceledException: a one-shot intent was sent already");
            if (Flags.HasFlag(PendingIntentFlags.OneShot)) used = true;
            Intents.Start(context, Intent.AddFlags(ActivityFlags.NewTask));
        }
    }

    /// <summary>Running processes come from this machine (/proc).</summary>
    public class ActivityManager : Java.Lang.Object
    {
        static readonly ActivityManager instance = new ActivityManager();
        public static ActivityManager FromContext(Context context) => instance;

        public IList<RunningAppProcessInfo> RunningAppProcesses
        {
            get
            {
                var list = new List<RunningAppProcessInfo>();
                try
                {
                    foreach (var dir in Directory.GetDirectories("/proc"))
                    {
                        if (!int.TryParse(Path.GetFileName(dir), out var pid)) continue;
                        try
                        {
                            var cmd = File.ReadAllText(Path.Combine(dir, "cmdline")).Split('\0')[0];
                            if (cmd.Length == 0) cmd = File.ReadAllText(Path.Combine(dir, "comm")).Trim();
                            list.Add(new RunningAppProcessInfo { Pid = pid, ProcessName = cmd });
                        }
                        catch (IOException) { }
                        catch (UnauthorizedAccessException) { }
                    }
                }
                catch (DirectoryNotFoundException) { }
                return list;
            }
        }

        /// <summary>
        /// Only Pid and ProcessName exist here; Android's process info also carries fields such as
        /// Importance, Uid and PkgList.
        /// </summary>
        public class RunningAppProcessInfo : Java.Lang.Object
        {
            public int Pid { get; set; }
            public string ProcessName { get; set; }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public bool ResizeableActivity { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Icon { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }
}
