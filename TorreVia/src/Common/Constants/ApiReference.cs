/*
 * Relative server API paths, kept as string constants grouped by area. Each path has the form
 * /api/<controller>/<action>, on the controllers DirectSite, DirectZones, DirectAppliance,
 * DirectSchedule, Identity, Notification, Hubs and FeatureToggles. The regions only fold code in
 * the editor: the Site APIs region wraps all the others, and a path's region does not always match
 * its controller. Only ApiGetZonesAndAppliancesForSiteId carries a placeholder, and it needs a
 * value put in for {0} before use.
 */
namespace TorreVia.Common.Constants
{
    /// <summary>
    /// Each value starts with '/' and has no host, so a request needs a base address to resolve it.
    /// </summary>
    public static class ApiReference
    {
        #region < Site APIs >

        public const string ApiGetUserSites = "/api/DirectSite/GetUserSites";
        public const string ApiGetConnectionStateOfSiteAppliances = "/api/DirectSite/GetConnectionStateOfSiteAppliances";
        public const string ApiGetAllSchedulesForSites = "/api/DirectSite/GetAllSchedulesForSites";
        public const string ApiCreateSite = "/api/DirectSite/CreateNewSite";
        /// <summary>
        /// This is the only path with a placeholder. For example,
        /// string.Format(ApiGetZonesAndAppliancesForSiteId, 42) gives
        /// /api/DirectZones/GetZonesAndAppliancesForSiteId?SiteId=42. Used unformatted, it sends
        /// the literal {0}.
        /// </summary>
        public const string ApiGetZonesAndAppliancesForSiteId = "/api/DirectZones/GetZonesAndAppliancesForSiteId?SiteId={0}";
        /// <summary>
        /// The endpoint name differs from the member name: this calls
        /// RegisterNewUserReturnHubsAndSites.
        /// </summary>
        public const string ApiUsersRegisterNewUser = "/api/Identity/RegisterNewUserReturnHubsAndSites";
        /// <summary>
        /// Served by the Hubs controller, unlike the other paths in this region.
        /// </summary>
        public const string ApiFetchTimezoneDetails = "/api/Hubs/FetchTimezoneDetails";
        public const string ApiFetchPredefinedZones = "/api/DirectSite/FetchPredefinedZones";
        public const string ApiRunVoiceReadinessTest = "/api/DirectSite/RunVoiceReadinessTest";
        public const string ApiApplyChangesAndRerunVoiceTest = "/api/DirectSite/ApplyChangesAndRerunVoiceTest";
        /// <summary>
        /// Despite the member name, this calls the GetUserContext action.
        /// </summary>
        public const string ApiUsersGetUser = "/api/Identity/GetUserContext";
        public const string ApiUpdateSite = "/api/DirectSite/UpdateSite";
        public const string ApiTranferOwnership = "/api/DirectSite/TransferOwnership";
        public const string ApiDeleteSite = "/api/DirectSite/DeleteSite";

        #region < Notification APIs >

        public const string ApiGetNotifications = "/api/Notification/GetNotifications";
        /// <summary>
        /// Calls GetUnreadInAppNotificationCount.
        /// </summary>
        public const string ApiGetUnreadNotificationCount = "/api/Notification/GetUnreadInAppNotificationCount";
        public const string ApiMarkNotificationAsRead = "/api/Notification/MarkNotificationAsRead";
        /// <summary>
        /// Calls the singular DeleteInAppNotification, while ApiDeleteNotifications on the next
        /// line calls the plural DeleteInAppNotifications.
        /// </summary>
        public const string ApiDeleteSingleNotification = "/api/Notification/DeleteInAppNotification";
        public const string ApiDeleteNotifications = "/api/Notification/DeleteInAppNotifications";
        public const string ApiMarkAllNotificationsAsRead = "/api/Notification/MarkAllNotificationsAsRead";
        /// <summary>
        /// Calls ClearInAppNotifications, a different action from both delete paths above.
        /// </summary>
        public const string ApiDeleteAllNotifications = "/api/Notification/ClearInAppNotifications";

        #endregion < Notification APIs >

        #region < User APIs >

        /// <summary>
        /// Though this sits in the User APIs region, it and ApiInviteUserToSite through
        /// ApiGetAllUsersForSites all go to DirectSite.
        /// </summary>
        public const string ApiAcceptOrRejectSiteInvitation = "/api/DirectSite/AcceptRejectInvitationToSite";
        /// <summary>
        /// The two push registration paths go to the Notification controller.
        /// </summary>
        public const string ApiUnregisterFromNotificationsByRegistrationId = "/api/Notification/UnregisterFromNotificationsByRegistrationId";
        public const string ApiRegisterForNotificationsAndGetRegistrationId = "/api/Notification/RegisterForNotificationsAndGetRegistrationId";
        public const string ApiInviteUserToSite = "/api/DirectSite/InviteUserToSite";
        public const string ApiRemoveUserFromSite = "/api/DirectSite/RemoveUserFromSite";
        public const string ApiRemoveUsersFromSites = "/api/DirectSite/RemoveUsersFromSites";
        public const string ApiGetAllUsersForSites = "/api/DirectSite/GetAllUsersForSites";

        #endregion < User APIs >

        #region < Zone APIs >

        public const string ApiCreateZone = "/api/DirectZones/CreateNewZone";
        public const string ApiGetZone = "/api/DirectZones/GetZone";
        /// <summary>
        /// Zone deletion goes to DirectSite, while the other zone paths use DirectZones.
        /// </summary>
        public const string ApiDeleteZone = "/api/DirectSite/DeleteZone";
        public const string ApiUpdateZone = "/api/DirectZones/UpdateZone";

        #endregion < Zone APIs >

        #region < Appliance APIs >

        public const string ApiVerifyApplianceIdAndCode = "/api/DirectAppliance/VerifyApplianceIdAndCode";
        public const string ApiAddAppliance = "/api/DirectAppliance/AddAppliance";

        #endregion < Appliance APIs >

        #region < Evergreen APIs >

        /// <summary>
        /// The site and zone override members call the UpdateSiteMode and UpdateZoneMode actions.
        /// </summary>
        public const string ApiApplySiteOverride = "/api/DirectSite/UpdateSiteMode";
        public const string ApiApplyZoneOverride = "/api/DirectZones/UpdateZoneMode";

        #endregion < Evergreen APIs >

        #region < Settings APIs >

        /// <summary>
        /// All three zone settings paths go to DirectZones.
        /// </summary>
        public const string ApiUpdateZoneEcoTemperature = "/api/DirectZones/UpdateZoneEcoTemperature";
        public const string ApiUpdateZoneComfortTemperature = "/api/DirectZones/UpdateZoneComfortTemperature";
        public const string ApiUpdateZoneLock = "/api/DirectZones/UpdateZoneLock";

        #endregion < Settings APIs >

        #region < Schedule APIs >

        /// <summary>
        /// Schedule create, delete, period update and overwrite use DirectSchedule.
        /// </summary>
        public const string ApiCreateSchedule = "/api/DirectSchedule/CreateSchedule";
        public const string ApiDeleteSchedule = "/api/DirectSchedule/DeleteSchedule";
        public const string ApiUpdateSchedulePeriods = "/api/DirectSchedule/UpdateSchedulePeriods";
        /// <summary>
        /// These two schedule-region paths go to DirectZones, not DirectSchedule.
        /// </summary>
        public const string ApiUpdateScheduleForZones = "/api/DirectZones/UpdateScheduleForZones";
        public const string ApiUpdateZoneForAppliances = "/api/DirectZones/UpdateZoneForAppliances";
        public const string ApiOverwriteSchedules = "/api/DirectSchedule/OverwriteSchedules";

        #endregion < Schedule APIs >

        #region < Profile APIs >

        /// <summary>
        /// Appliance update and delete sit in the Profile region but call DirectAppliance.
        /// </summary>
        public const string ApiUpdateAppliance = "/api/DirectAppliance/UpdateAppliance";
        public const string ApiDeleteAppliance = "/api/DirectAppliance/DeleteAppliance";
        /// <summary>
        /// The remaining profile paths all use the Identity controller.
        /// </summary>
        public const string ApiDeleteUser = "/api/Identity/DeleteUser";
        public const string ApiAcceptTermsAndConditions = "/api/Identity/AcceptTermsAndConditions";
        public const string ApiAddOrUpdateMobileAppUserRecord = "/api/Identity/AddOrUpdateMobileAppUserRecord";
        public const string ApiEditProfile = "/api/Identity/EditProfile";
        public const string ApiGetMinimumAppVersionByMobileAppName = "/api/Identity/GetMinimumAppVersionByMobileAppName";
        public const string ApiUpdatePhoneNumber = "/api/Identity/UpdatePhoneNumber";
        public const string ApiUpdateMarketingPreferences = "/api/Identity/UpdateMarketingPreferences";
        public const string ApiUpdateVoicePin = "/api/Identity/UpdateVoicePin";
        public const string ApiUpdateLoggingPreferences = "/api/Identity/UpdateLoggingPreferences";

        #endregion < Profile APIs >

        #region < Settings APIs >

        /// <summary>
        /// The only path on the FeatureToggles controller.
        /// </summary>
        public const string ApiGetFeatureToggles = "/api/FeatureToggles/GetFeatureToggles";

        #endregion < Settings APIs >

        #endregion < Site APIs >
    }
}
