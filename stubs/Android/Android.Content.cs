// Stands in for Android.Content (Context, Intent, broadcasts, dialogs), Android.Content.PM (package manager,
// manifest enums) and Android.Content.Res (resources, configuration, colour state lists). Activity starts and
// broadcasts go to the host (Android.Host.Intents) that the phone stand-in serves.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string InputMethodService = "input_method";
        public const string WifiService = "wifi";
        public const string AccessibilityService = "accessibility";
        public const string ActivityService = "activity";
        public const string LocationService = "location";

        public virtual Java.Lang.Object GetSystemService(string name) => Android.Host.SystemServices.Get(name);
        public virtual Context ApplicationContext => (Context)Android.App.Application.Context ?? this;
        public virtual Resources Resources => Resources.System;
        public virtual PackageManager PackageManager => PackageManager.Instance;
        public virtual string PackageName => Android.Host.Package.Name;

        public virtual void StartActivity(Intent intent)
        {
            if (intent == null) throw new ArgumentNullException(nameof(intent));
            Android.Host.Intents.Start(this, intent);
        }

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Android.Host.Intents.Register(this, receiver, filter);
            // Always null here; Android returns the first sticky broadcast that matches the
            // filter, or null when there is none.
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver) => Android.Host.Intents.Unregister(receiver);
        public void SendBroadcast(Intent intent) => Android.Host.Intents.Broadcast(intent);
    }

    public class ContextWrapper : Context { }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000, ClearTop = 0x04000000, NoHistory = 0x40000000, ExcludeFromRecents = 0x00800000,
        SingleTop = 0x20000000,
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        Bundle extras;
        readonly List<string> categories = new List<string>();

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        /// <summary>
        /// The context is ignored and only the class is kept; Android also takes the package name
        /// from the context for the component it sets.
        /// </summary>
        public Intent(Context packageContext, Type type) { Component = type; }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string DataString => Data?.ToString();
        /// <summary>The activity (or service) class this intent names, when it is explicit.</summary>
        public Type Component { get; set; }
        public string Package { get; set; }
        public ActivityFlags Flags { get; private set; }
        public IReadOnlyList<string> Categories => categories;
        public Bundle Extras => extras;

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent SetAction(string action) { Action = action; return this; }
        public Intent AddCategory(string category) { categories.Add(category); return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetPackage(string package) { Package = package; return this; }

        public Intent PutExtra(string name, string value) { (extras ??= new Bundle()).Put(name, value); return this; }
        public Intent PutExtra(string name, bool value) { (extras ??= new Bundle()).Put(name, value); return this; }
        public string GetStringExtra(string name) => extras?.Get(name) as string;
        public bool GetBooleanExtra(string name, bool defaultValue) => extras?.Get(name) is bool b ? b : defaultValue;

        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null) parts.Add("act=" + Action);
            if (Data != null) parts.Add("dat=" + Data);
            if (Component != null) parts.Add("cmp=" + Component.Name);
            if (Package != null) parts.Add("pkg=" + Package);
            if (extras != null) parts.Add("extras={" + string.Join(", ", extras.Keys.Select(k => k + "=" + extras.Get(k))) + "}");
            return "Intent { " + string.Join(" ", parts) + " }";
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action) { Action = action; }
        public string Action { get; }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public interface IDialogInterface
    {
        void Dismiss();
    }

    public interface IDialogInterfaceOnDismissListener
    {
        void OnDismiss(IDialogInterface dialog);
    }
}

namespace Android.Content.PM
{
    [Flags] public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
    public enum Permission { Granted = 0, Denied = -1 }
    [Flags] public enum PackageInfoFlags { MetaData = 0x80 }

    public class ApplicationInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
    }

    /// <summary>Knows the app's own package and the other packages the phone has installed (Android.Host.Package).</summary>
    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();

        public Intent GetLaunchIntentForPackage(string packageName)
        {
            if (!Android.Host.Package.IsInstalled(packageName)) return null;
            // Android's launch intent also names the package's launcher activity as its component
            // and carries the NewTask flag; this one names only the package.
            return new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher).SetPackage(packageName);
        }

        /// <summary>
        /// The flags are ignored, so asking for MetaData adds nothing to the returned entries.
        /// </summary>
        public IList<ApplicationInfo> GetInstalledApplications(PackageInfoFlags flags) =>
            Android.Host.Package.InstalledPackages.Select(p => new ApplicationInfo { PackageName = p }).ToList();
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public static Resources System { get; } = new Resources();
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
        public Configuration Configuration { get; } = new Configuration();
    }

    public class Configuration : Java.Lang.Object
    {
        /// <summary>The user's font size setting (1 = normal); the phone may change it.</summary>
        public float FontScale { get; set; } = 1f;
    }

    public class ColorStateList : Java.Lang.Object
    {
        readonly int[][] states;
        readonly int[] colors;

        public ColorStateList(int[][] states, int[] colors) { this.states = states; this.colors = colors; }

        /// <summary>The colour of the first entry whose states are all in <paramref name="stateSet"/>.</summary>
        public int GetColorForState(int[] stateSet, int defaultColor)
        {
            // Every state is matched by presence here; Android treats a negative state id in an
            // entry as one that must be absent from the state set.
            for (int i = 0; i < states.Length; i++)
                if (states[i].All(s => stateSet.Contains(s))) return colors[i];
            return defaultColor;
        }

        public int DefaultColor => colors.Length > 0 ? colors[colors.Length - 1] : 0;
    }
}
