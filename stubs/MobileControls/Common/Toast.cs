// Stand-in for the maker's MobileControls library, written from TorreVia's calls: how long and
// where a toast shows.
namespace MobileControls.Common
{
    public enum ToastDuration
    {
        Short,
        Long
    }

    public enum ToastLocation
    {
        Top,
        Center,
        Bottom
    }
}
