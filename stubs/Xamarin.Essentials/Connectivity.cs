// Stand-in for Xamarin.Essentials' Connectivity and Permissions (written from the calls of TorreVia, its
// Android project and the MobileControls stand-in): the phone's network state (online unless the host
// says otherwise) and its runtime permissions (the phone's user answers what is asked: see Ask).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public static class Connectivity
    {
        /// <summary>Internet unless the host (phone stand-in or a test) takes the phone offline.</summary>
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }

    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public static class Permissions
    {
        static readonly Dictionary<Type, PermissionStatus> statuses = new Dictionary<Type, PermissionStatus>();

        public abstract class BasePermission { }

        public class Camera : BasePermission { }

        public class LocationWhenInUse : BasePermission { }

        /// <summary>Denied until the permission has been asked for, as on Android.</summary>
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            lock (statuses)
                return Task.FromResult(statuses.TryGetValue(typeof(TPermission), out var status) ? status : PermissionStatus.Denied);
        }

        /// <summary>Set by the platform (the phone): shows the system's dialog for an Android permission and answers
        /// through the activity, as Essentials asks on Android. Without it the user allows.</summary>
        public static Func<string, Task<PermissionStatus>> Ask { get; set; }

        public static async Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            var android = typeof(TPermission) == typeof(Camera) ? "android.permission.CAMERA" : "android.permission.ACCESS_FINE_LOCATION";
            var status = Ask == null ? PermissionStatus.Granted : await Ask(android);
            lock (statuses)
                statuses[typeof(TPermission)] = status;
            return status;
        }
    }
}
