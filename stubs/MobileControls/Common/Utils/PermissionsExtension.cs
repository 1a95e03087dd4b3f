// Stand-in for the maker's MobileControls library, written from TorreVia's calls: the location
// permission check before the app uses the device's location.
using System.Threading.Tasks;
using MobileControls.Common.DependancyService;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MobileControls.Common.Utils
{
    public static class PermissionsExtension
    {
        /// <summary>
        /// Disabled when location is off for the whole device; otherwise the when-in-use location
        /// permission, asked for when it is not granted yet and request is true.
        /// </summary>
        public static async Task<PermissionStatus> CheckAndRequestLocationPermission(bool request)
        {
            var locationService = DependencyService.Get<ILocationService>();
            if (locationService != null && !locationService.IsGlobalLocationServiceEnabled())
                return PermissionStatus.Disabled;

            var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            if (status != PermissionStatus.Granted && request)
                status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            return status;
        }
    }
}
