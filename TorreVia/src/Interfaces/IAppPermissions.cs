/*
 * Abstracts checking and requesting camera permission, returning the resulting Xamarin.Essentials
 * status.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace TorreVia.Interfaces
{
    public interface IAppPermissions
    {
        Task<PermissionStatus> CheckAndRequestCameraPermissionAsync();
    }
}
