// Stands in for the phone's settings and the user's answers to the system's permission dialog: the phone's
// `set NAME on|off` command. Each is answered through the Android stand-in's own hooks: a permission request goes
// to the activity's OnRequestPermissionsResult (which hands it to Xamarin.Essentials), the location and WiFi
// switches and the screen reader are the system services' own state, an assistant app is in the package database,
// the internet (mobile data and the WiFi's way out) is Xamarin.Essentials' Connectivity: off, the phone has none
// (a WiFi still connected is local only).
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Content.PM;
using Android.Host;
using Xamarin.Essentials;

namespace TorreVia.Phone
{
    public static class DeviceSettings
    {
        static bool denyPermissions, noInternet;
        static int lastRequest;

        /// <summary>The system's permission dialog, which the phone's user answers (allow unless `set permissions off`).</summary>
        public static void Install() => Permissions.Ask = permission =>
        {
            var answer = new TaskCompletionSource<PermissionStatus>(TaskCreationOptions.RunContinuationsAsynchronously);
            MainLoop.Post(() =>
            {
                int code = ++lastRequest;
                PhoneOs.Top?.PerformRequestPermissionsResult(code, new[] { permission }, new[] { denyPermissions ? Permission.Denied : Permission.Granted });
                var handed = Xamarin.Essentials.Platform.ResultOf(code);
                answer.SetResult(handed?.FirstOrDefault() == Permission.Granted ? PermissionStatus.Granted : PermissionStatus.Denied);
            });
            return answer.Task;
        };

        public static string Set(string args)
        {
            var words = args.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            bool? on = words.Length == 2 ? words[1].ToLowerInvariant() switch { "on" => true, "off" => false, _ => null } : null;
            if (on == null) return "(set NAME on|off; NAME: permissions, location, wifi, internet, screenreader, alexa, googlehome)";
            switch (words[0].ToLowerInvariant())
            {
                case "permissions": denyPermissions = !on.Value; break;
                case "location": SystemServices.Location.IsLocationEnabled = on.Value; break;
                case "wifi": SystemServices.Wifi.SetEnabledByUser(on.Value); break;
                case "internet": noInternet = !on.Value; break;
                case "screenreader": SystemServices.Accessibility.IsEnabled = SystemServices.Accessibility.IsTouchExplorationEnabled = on.Value; break;
                case "alexa": Install("com.amazon.dee.app", on.Value); break;
                case "googlehome": Install("com.google.android.apps.chromecast.app", on.Value); break;
                default: return $"(no setting '{words[0]}')";
            }
            Connectivity.NetworkAccess = !noInternet ? NetworkAccess.Internet : SystemServices.Wifi.IsWifiEnabled ? NetworkAccess.Local : NetworkAccess.None;
            return null;
        }

        static void Install(string package, bool installed)
        {
            if (!installed) Package.Installed.Remove(package);
            else if (!Package.Installed.Contains(package)) Package.Installed.Add(package);
        }
    }
}
