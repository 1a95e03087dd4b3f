// Stands in for Syncfusion's licence registration (assembly Syncfusion.Licensing).
// The key the app registers is recorded; it is never checked or treated as valid, and no key is made here.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        internal static string RegisteredKey { get; private set; }

        public static void RegisterLicense(string licenseKey) => RegisteredKey = licenseKey;
    }
}
