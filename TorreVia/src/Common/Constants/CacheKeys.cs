/*
 * Names under which values are stored and looked up. A key containing {0} is a format template,
 * filled with a caller's value to make one key per value, while each other key names a single
 * entry.
 */
namespace TorreVia.Common.Constants
{
    public static class CacheKeys
    {
        public const string CurrentUser = "CurrentUser";
        public const string Sites = "Sites";
        public const string Schedules = "Schedules";
        /// <summary>
        /// For example, string.Format(ZonesInSite, 7) gives "Zones7"; the caller decides what the
        /// number identifies.
        /// </summary>
        public const string ZonesInSite = "Zones{0}";
        public const string LastSiteOpened = "LastSiteOpened{0}";
        public const string TemperatureUnit = "TemperatureUnit";
        public const string AddApplianceRequest = "AddApplianceRequest";
        public const string Timezones = "Timezones";
        public const string PredefinedZones = "PredefinedZones"; 
        public const string SiteUsers = "SiteUsers";
        public const string Notifications = "Notifications";
        public const string HasUnreadNotifications = "HasUnreadNotifications";
        public const string UserCountry = "UserCountry";
        public const string FeatureToggles = "FeatureToggles";
        /// <summary>
        /// Each of the SHOW_ templates with {0} yields a separate flag per supplied value, for
        /// example "ShowWelcome" plus that value.
        /// </summary>
        public const string SHOW_HELP_CARDS_SITE_KEY = "ShowSiteInfoCards{0}";
        public const string SHOW_HELP_CARDS_ZONE_KEY = "ShowZoneInfoCards{0}";
        public const string SHOW_HELP_CARDS_APPLIANCE_KEY = "ShowApplianceInfoCards{0}";
        public const string SHOW_VOICE_ANNOUNCEMENT_KEY = "ShowVoiceAnnouncement{0}";
        public const string SHOW_WELCOME_KEY = "ShowWelcome{0}";
        public const string SHOW_ENVIRONMENT_OVERLAY = "ShowEnvironmentOverlay";
        /// <summary>
        /// The stored name is "AzureNotificationToken", not the member name. Changing any value
        /// here leaves entries saved under the old text unread.
        /// </summary>
        public const string AzureRegistrationId = "AzureNotificationToken";
        public const string PnsHandle = "pnsHandle";
        public const string UnreadNotifications = "UnreadNotifications";
        public const string ShowGoogleActions = "ShowGoogleActions";
        public const string SHOW_FAQ_KEY = "ShowFaqs{0}";
    }
}
