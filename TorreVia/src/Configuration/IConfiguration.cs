/*
 * Settable settings: EnvironmentOverlay, AppCenterConfig, the main and guest API base URLs, and
 * B2CSettings.
 */
namespace TorreVia.Configuration
{
    public interface IConfiguration
    {
        string EnvironmentOverlay { get; set; }
        string AppCenterConfig { get; set; }
        string ApiBaseUrl { get; set; }
        string GuestApiBaseUrl { get; set; }
        B2CSettings B2CSettings { get; set; }
    }
}
