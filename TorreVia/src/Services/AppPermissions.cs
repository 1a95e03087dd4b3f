/*
 * Checks the camera permission and, only when it is not already granted, asks the user for it; on
 * a virtual device it returns Disabled without checking or asking.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;
using TorreVia.Interfaces;

namespace TorreVia.Services
{
    public class AppPermissions : IAppPermissions
    {
        public bool IsSimulator => DeviceInfo.DeviceType == DeviceType.Virtual;

        public async Task<PermissionStatus> CheckAndRequestCameraPermissionAsync()
        {
            if (IsSimulator)
            {
                return PermissionStatus.Disabled;
            }

            var status = await Permissions.CheckStatusAsync<Permissions.Camera>();

            // Any status other than Granted, including Denied, leads to a request, so an already
            // granted permission never prompts the user.
            if (status != PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.Camera>();
            }

            return status;
        }
    }
}
