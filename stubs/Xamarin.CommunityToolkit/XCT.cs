// Stands in for Xamarin.CommunityToolkit's start-up call (XCT.Init) and for the toolkit namespaces that the
// app imports but takes no type from. Nothing needs setting up on this host.
namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        public static void Init() { }
    }
}

namespace Xamarin.CommunityToolkit.Core
{
    // A type must exist for an imported namespace to exist.
    internal static class CoreNamespace { }
}

namespace Xamarin.CommunityToolkit.Converters
{
    internal static class ConvertersNamespace { }
}

namespace Xamarin.CommunityToolkit.ObjectModel
{
    internal static class ObjectModelNamespace { }
}
