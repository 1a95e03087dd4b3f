// Stand-in for Xamarin.Essentials' AppInfo, DeviceInfo and DeviceDisplay (written from the calls of
// TorreVia and its Android project): facts about the app and the phone it runs on.
using System;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        /// <summary>
        /// The app's version: TORREVIA_APP_VERSION when set, else the version of the assembly that holds
        /// the running Xamarin.Forms Application (else of the entry assembly), as major.minor.build.
        /// </summary>
        public static string VersionString
        {
            get
            {
                var setting = Environment.GetEnvironmentVariable("TORREVIA_APP_VERSION");
                if (!string.IsNullOrEmpty(setting)) return setting;
                var current = Type.GetType("Xamarin.Forms.Application, Xamarin.Forms.Core")?.GetProperty("Current")?.GetValue(null);
                var assembly = current?.GetType().Assembly ?? System.Reflection.Assembly.GetEntryAssembly();
                return (assembly?.GetName().Version ?? new Version(1, 0, 0)).ToString(3);
            }
        }
    }

    public enum DeviceType { Unknown, Physical, Virtual }

    public static class DeviceInfo
    {
        /// <summary>The stand-in plays a physical phone (Android 13).</summary>
        public static DeviceType DeviceType => DeviceType.Physical;

        public static Version Version { get; } = new Version(13, 0);
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        /// <summary>In pixels.</summary>
        public double Width { get; }

        /// <summary>In pixels.</summary>
        public double Height { get; }

        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>The phone's screen; the host may set it to match its display metrics.</summary>
        public static DisplayInfo MainDisplayInfo { get; set; } = new DisplayInfo(1080, 2340, 2.75);
    }
}
