/*
 * Holds the settings loaded from JSON: environment, App Center, the API base URLs and the nested
 * B2C settings.
 */
using TorreVia.Interfaces;
using Akavache;
using Newtonsoft.Json;

namespace TorreVia.Configuration
{
    public class Configuration : IConfiguration
    {
        /// <summary>
        /// Tells Newtonsoft.Json to use this constructor and then fill the properties.
        /// </summary>
        [JsonConstructor]
        public Configuration()
        {
        }

        public string EnvironmentOverlay { get; set; }

        public string AppCenterConfig { get; set; }

        public string ApiBaseUrl { get; set; }

        public string GuestApiBaseUrl { get; set; }

        public B2CSettings B2CSettings { get; set; }
    }
}
