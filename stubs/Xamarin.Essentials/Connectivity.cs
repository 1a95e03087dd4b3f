// Stand-in for Xamarin.Essentials' Connectivity and Permissions (written from the calls of TorreVia, its
// Android project and the MobileControls stand-in): the phone's network state (online unless the host
// says otherwise) and its runtime permissions (the phone's user allows what is asked).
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

        /// <summary>The phone's user allows it.</summary>
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            lock (statuses)
                statuses[typeof(TPermission)] = PermissionStatus.Granted;
            return Task.FromResult(PermissionStatus.Granted);
        }
    }
}
