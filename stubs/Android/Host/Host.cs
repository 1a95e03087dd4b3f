// Stands in for the parts of the Android system that sit outside the app: the activity manager's side of
// StartActivity/Finish and broadcasts (Intents: the phone stand-in serves them), the package database
// (Package: the app's own package from its manifest, and the other packages the phone has installed) and
// the system services that Context.GetSystemService returns.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;

namespace Android.Host
{
    public static class Intents
    {
        static readonly List<Intent> started = new List<Intent>();
        static readonly List<(BroadcastReceiver receiver, IntentFilter filter, Context context)> receivers = new List<(BroadcastReceiver, IntentFilter, Context)>();

        /// <summary>Raised when the app starts an activity (its own, or another app's screen such as the settings
        /// or the store); the phone launches it or shows it. As on Android the start is asynchronous: the event
        /// comes on the main thread after the caller's current work.</summary>
        public static event Action<Context, Intent> ActivityStartRequested;

        /// <summary>Raised when an activity calls Finish().</summary>
        public static event Action<Activity> ActivityFinished;

        public static IReadOnlyList<Intent> Started { get { lock (started) return started.ToArray(); } }

        internal static void Start(Context from, Intent intent)
        {
            lock (started) started.Add(intent);
            Android.Util.Log.Info("ActivityTaskManager", "START " + intent);
            MainLoop.Post(() => ActivityStartRequested?.Invoke(from, intent));
        }

        internal static void OnFinished(Activity activity) => ActivityFinished?.Invoke(activity);

        internal static void Register(Context context, BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers) receivers.Add((receiver, filter, context));
        }

        internal static void Unregister(BroadcastReceiver receiver)
        {
            lock (receivers) receivers.RemoveAll(r => r.receiver == receiver);
        }

        /// <summary>Delivers the broadcast to each receiver registered for its action, on the main thread.</summary>
        public static void Broadcast(Intent intent)
        {
            List<(BroadcastReceiver receiver, IntentFilter filter, Context context)> targets;
            lock (receivers) targets = receivers.Where(r => r.filter.Action == intent.Action).ToList();
            foreach (var t in targets) MainLoop.Post(() => t.receiver.OnReceive(t.context, intent));
        }
    }

    public static class Package
    {
        static string name;
        static readonly List<string> installed = new List<string>();

        /// <summary>The app's package name: the package attribute of the AndroidManifest.xml embedded in the
        /// app's assembly (the assembly of the Application subclass).</summary>
        public static string Name
        {
            get => name ??= ReadManifestPackage() ?? "";
            set => name = value;
        }

        static string dataDirectory;

        /// <summary>The app's private data folder (/data/data/PACKAGE on a phone): TORREVIA_DATA_DIR, as for the
        /// Xamarin.Essentials stand-in, else TorreVia in the temp folder; the phone may set it.</summary>
        public static string DataDirectory
        {
            get => dataDirectory ??= Environment.GetEnvironmentVariable("TORREVIA_DATA_DIR") is string d && d.Length > 0 ? d : Path.Combine(Path.GetTempPath(), "TorreVia");
            set => dataDirectory = value;
        }

        /// <summary>Other apps the phone has installed (the app's own package is always installed).</summary>
        public static IList<string> Installed => installed;

        internal static IEnumerable<string> InstalledPackages => new[] { Name }.Concat(installed).Distinct();
        internal static bool IsInstalled(string package) => InstalledPackages.Contains(package);

        static string ReadManifestPackage()
        {
            var assembly = Application.Current?.GetType().Assembly;
            if (assembly == null) return null;
            var resource = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("AndroidManifest.xml", StringComparison.OrdinalIgnoreCase));
            if (resource == null) return null;
            using var stream = assembly.GetManifestResourceStream(resource);
            return XDocument.Load(stream).Root?.Attribute("package")?.Value;
        }
    }

    /// <summary>The system services behind Context.GetSystemService: one of each per process.</summary>
    public static class SystemServices
    {
        public static Android.App.NotificationManager Notifications => Android.App.NotificationManager.Instance;
        public static Android.Views.InputMethods.InputMethodManager InputMethod { get; } = new Android.Views.InputMethods.InputMethodManager();
        public static Android.Net.Wifi.WifiManager Wifi { get; } = new Android.Net.Wifi.WifiManager();
        public static Android.Views.Accessibility.AccessibilityManager Accessibility { get; } = new Android.Views.Accessibility.AccessibilityManager();
        public static Android.Locations.LocationManager Location { get; } = new Android.Locations.LocationManager();

        internal static Java.Lang.Object Get(string name) => name switch
        {
            Context.NotificationService => Notifications,
            Context.InputMethodService => InputMethod,
            Context.WifiService => Wifi,
            Context.AccessibilityService => Accessibility,
            Context.ActivityService => ActivityManager.FromContext(null),
            Context.LocationService => Location,
            _ => null,
        };
    }
}

namespace Android.Host
{
    /// <summary>The app's resource ids by name (its Resource designer class, found in the assembly of the
    /// Application subclass), as the library parts of a real build get them; 0 when there is none.</summary>
    public static class AppResources
    {
        public static int Id(string name) => Get("Id", name);
        public static int Layout(string name) => Get("Layout", name);

        /// <summary>The name of a resource id (e.g. "ic_visibility_on"), as Resources.GetResourceEntryName gives it.</summary>
        public static string Name(int id) =>
            Application.Current?.GetType().Assembly.GetTypes().Where(t => t.DeclaringType?.Name == "Resource")
                .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static)).FirstOrDefault(f => f.GetValue(null) is int v && v == id)?.Name
            ?? id.ToString();

        public static int Get(string kind, string name)
        {
            var assembly = Application.Current?.GetType().Assembly;
            var type = assembly?.GetTypes().FirstOrDefault(t => t.Name == kind && t.DeclaringType?.Name == "Resource");
            var field = type?.GetField(name, BindingFlags.Public | BindingFlags.Static);
            return field?.GetValue(null) is int id ? id : 0;
        }
    }
}
