// Stands in for Android.Runtime, Android.OS, Android.Util and Android.Provider: the Xamarin.Android runtime
// hooks, Build.VERSION (settable by the phone; Android 13 by default), Bundle, Parcel, Log, DisplayMetrics,
// and the settings screens' action names.
using System;
using System.Collections.Generic;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception) { Exception = exception; }
        public Exception Exception { get; }
        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;
        internal static void Raise(RaiseThrowableEventArgs args) => UnhandledExceptionRaiser?.Invoke(null, args);
    }

    /// <summary>The designer classes call this from their static constructors; here ids are constants already.</summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { M = 23, N = 24, NMr1 = 25, O = 26, OMr1 = 27, P = 28, Q = 29, R = 30, S = 31, SV2 = 32, Tiramisu = 33 }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Tiramisu;
        }
    }

    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        internal void Put(string key, object value) => values[key] = value;
        internal object Get(string key) => values.TryGetValue(key, out var v) ? v : null;
        internal IEnumerable<string> Keys => values.Keys;
    }

    public interface IBinder { }
    internal sealed class Binder : Java.Lang.Object, IBinder { }

    [Flags] public enum ParcelableWriteFlags { None = 0, ReturnValue = 1 }

    public interface IParcelable
    {
        int DescribeContents();
        void WriteToParcel(Parcel dest, ParcelableWriteFlags flags);
    }

    public sealed class Parcel : Java.Lang.Object
    {
        readonly List<long> longs = new List<long>();
        /// <summary>
        /// Reads keep their own cursor starting at the first value written, so no rewind is needed
        /// between writing and reading, and reading past the last value throws; Android's Parcel
        /// shares one position for both and needs setDataPosition(0) before reading back.
        /// </summary>
        int read;
        public void WriteLong(long value) => longs.Add(value);
        public long ReadLong() => longs[read++];
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string msg) => Write("D", tag, msg);
        public static int Info(string tag, string msg) => Write("I", tag, msg);
        public static int Warn(string tag, string msg) => Write("W", tag, msg);
        public static int Error(string tag, string msg) => Write("E", tag, msg);

        static int Write(string level, string tag, string msg)
        {
            var line = $"{level}/{tag}: {msg}";
            System.Diagnostics.Debug.WriteLine(line);
            Android.Host.Logcat.Add(line);
            return line.Length;
        }
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 2.75f;
        public float ScaledDensity { get; set; } = 2.75f;
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 2340;
    }

    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5 }
}

namespace Android.Provider
{
    public class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ActionBluetoothSettings = "android.settings.BLUETOOTH_SETTINGS";
        public const string ActionWifiSettings = "android.settings.WIFI_SETTINGS";
    }
}

namespace Android.Host
{
    /// <summary>What Android.Util.Log wrote (the device log), newest last, for the phone or a test to read.</summary>
    public static class Logcat
    {
        static readonly List<string> lines = new List<string>();
        internal static void Add(string line) { lock (lines) { lines.Add(line); if (lines.Count > 2000) lines.RemoveAt(0); } }
        public static IReadOnlyList<string> Lines { get { lock (lines) return lines.ToArray(); } }
    }
}
