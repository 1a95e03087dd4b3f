// Stand-in for the maker's MobileControls library, written from TorreVia's calls: the toast
// service the app resolves through DependencyService (the platform part implements it).
namespace MobileControls.Common.DependancyService
{
    public interface IToast
    {
        void ShowToast(string message, ToastDuration duration = ToastDuration.Short, string backgroundHex = "#323232",
            ToastLocation location = ToastLocation.Bottom);
    }
}
