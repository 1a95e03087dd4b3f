using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TorreVia.Model;

namespace TorreVia.Interfaces
{
    /// <summary>
    /// Contract for every call the app makes to the backend API. Methods returning a count report
    /// how many records the server actioned, so callers can treat zero as "nothing changed" or
    /// "further action needed" rather than as a failure.
    /// </summary>
    public interface IApiService
    {
        /// <summary>This should only ever be called after login to ensure we create a record for a new user.
        /// </summary>
        /// <returns>LogonResult which contains all the users sites and other details.</returns>
        Task<LogonResult> SyncUserDetails(Microsoft.Identity.Client.AuthenticationResult ar);

        /// <summary>
        /// Performs a call to retrieve a List of DirectSites.
        /// </summary>
        /// <returns>Asynchronously returns a List of DirectSite containing the current users available sites. </returns>
        Task<List<DirectSite>> GetSites();

        /// <summary>
        /// Performs a call to check whether a direct appliance exists with the Id and code in the <paramref name="verifyRequest"/>.
        /// If there is a match, the details are then returned in VerifyOrAddDirectApplianceResult.
        /// </summary>
        /// <returns>Asynchronously returns a VerifyOrAddDirectApplianceResult including the appliance details of a match. </returns>
        Task<VerifyOrAddDirectApplianceResult> VerifyApplianceIdAndCode(DirectApplianceParameter verifyRequest);

        /// <returns>Asynchronously returns a VerifyOrAddDirectApplianceResult for the <paramref name="addApplianceRequest"/> supplied. </returns>
        Task<VerifyOrAddDirectApplianceResult> AddAppliance(AddApplianceRequest addApplianceRequest);

        /// <summary>
        /// Performs a call to retrieve a List of DirectZone for the DirectSite with the <paramref name="siteId"/> supplied .
        /// </summary>
        /// <returns>Asynchronously returns a List of DirectZone containing the zones of the site. </returns>
        Task<List<DirectZone>> GetZonesForSite(Guid siteId);

        /// <summary>
        /// Performs a call to retrieve a List of Timezone.
        /// </summary>
        /// <returns>Asynchronously returns a List of Timezone containing the possible timezones for a site. </returns>
        Task<List<Timezone>> GetTimezones();

        /// <summary>
        /// Performs a call to retrieve a List of PredefinedZone.
        /// </summary>
        /// <returns>Asynchronously returns a List of PredefinedZone containing the possible default zones for a site. </returns>
        Task<List<PredefinedZone>> GetPredefinedZones();

        /// <summary>
        /// Performs a call to remove a single user with the supplied <paramref name="user"/> returning a boolean to indicate success.
        /// </summary>
        /// <returns>Asynchronously returns success as a  boolean indicating success. </returns>
        Task<bool> RemoveUserFromSite(DirectSiteUser user);

        /// <summary>
        /// Performs a call to remove the supplied <paramref name="users"/>.
        /// </summary>
        /// <returns>Returns the number of users removed. </returns>
        Task<int> RemoveUsersFromSites(List<DirectSiteUser> users);

        /// <summary>
        /// Performs a call to invite the user with the email in <paramref name="invite"/>.
        /// </summary>
        /// <returns>Returns the number of users invited, which will be 0 if further action is required e.g. The user is a new user, thus will have been sent a registration invite email.</returns>
        Task<int> InviteUserToSite(DirectSiteInvitation invite);

        /// <summary>
        /// Performs a call to accept or reject the invite change contained in <paramref name="invResponse"/>.
        /// </summary>
        /// <returns>Returns the number of invites actioned, which should always be 1. </returns>
        Task<int> RespondToSiteInvite(DirectSiteInvitationResponse invResponse);

        /// <summary>
        /// Performs a call to retrieve a full list of the users in all sites
        /// </summary>
        /// <returns>Asynchronously returns a List of DirectSiteUser for all of the current users sites. </returns>
        Task<List<DirectSiteUser>> GetAllUsersForSites();

        /// <summary>
        /// Performs a call to get the notifications for the currently logged in user.
        /// </summary>
        /// <returns>Returns the List of Notification for the logged in user. Notification is includes flag to show whether it has been read. </returns>
        Task<List<Notification>> GetNotifications();
        /// <summary>
        /// Marks one notification as read by its id. The unread count from
        /// GetUnreadNotificationCount is expected to drop after this call completes.
        /// </summary>
        Task MarkNotificationRead(string notificationId);
        /// <summary>
        /// Deletes a single notification by its id.
        /// </summary>
        Task DeleteNotification(string notificationId);
        /// <summary>
        /// Deletes every notification whose id is in the list in one call, instead of one call per
        /// notification.
        /// </summary>
        Task DeleteMultipleNotifications(List<string> notificationsIds);
        /// <summary>
        /// Marks all of the logged in user's notifications as read, which should leave the unread
        /// count at zero.
        /// </summary>
        Task MarkAllNotificationsAsRead();
        /// <summary>
        /// Returns the number of unread notifications for the logged in user, which can back a
        /// badge without fetching the full list.
        /// </summary>
        Task<int> GetUnreadNotificationCount();

        /// <summary>
        /// Performs a call to register for notifications providing the <paramref name="registrationId"/> (Azure Hub Registration Id) , and the <paramref name="pnsHandle"/> (GCM or Apple Hub Id) .
        /// The PNS Hub Id identifies the installation of the app on the device and could potentially result in multiple registrations for the same user (if they log in and out repeatedly).
        /// </summary>
        /// <returns>Returns the newly generated registrationId to confirm that the user is now registered for notifications via the API. </returns>
        Task<string> RegisterForNotificationsAndGetRegistrationId(string registrationId, string pnsHandle);
        /// <summary>
        /// Performs a call to unregister for notifications for the supplied <paramref name="pnsHandle"/>.
        /// </summary>
        Task UnregisterFromNotificationsByRegistrationId(string pnsHandle);

        /// <summary>
        /// Performs a call to create a zone with the passed properties in <paramref name="zoneToAdd"/> returning a DirectZone to represent the new zone.
        /// </summary>
        /// <returns>Returns a DirectZone with the added zone details. </returns>
        Task<DirectZone> CreateZone(AddZoneRequest zoneToAdd);

        /// <summary>
        /// Performs a call to create a site with the passed name in <paramref name="siteToAdd"/> returning a DirectSite to represent the new site.
        /// </summary>
        /// <returns>Asynchronously returns a DirectSite representing the new site. </returns>
        Task<DirectSite> CreateSite(AddSiteRequest siteToAdd);

        /// <summary>
        /// Performs a call to update a site with the passed name in <paramref name="site"/>.
        /// </summary>
        Task UpdateSite(AddEditDirectSite site);

        /// <summary>
        /// Performs a call to transfer ownership of appliances to the user matching the email in <paramref name="transferRequest"/>.
        /// The email address provided MUST be for a valid account. 
        /// </summary>
        /// <returns>Asynchronously returns a count of the number of appliances to which ownerhip has been transferred. </returns>
        Task<int> TransferOwnership(TransferOwnershipRequest transferRequest);

        /// <summary>
        /// Performs a call to delete a site for the calling user with the supplied <paramref name="site"/>.
        /// </summary>
        Task DeleteSite(DirectSite site);

        /// <summary>
        /// Performs a call to update the 'comfort' set temperature for a zone with the passed properties in <paramref name="zoneTempRequest"/>.
        /// </summary>
        /// <returns>Asynchronously returns a DirectApplianceCommandResponse containing the response from the command. </returns>
        Task<DirectApplianceCommandResponse> UpdateZoneComfortTemperature(UpdateZoneTempRequest zoneTempRequest);

        /// <summary>
        /// Performs a call to update the 'eco' set temperature for a zone with the passed properties in <paramref name="zoneTempRequest"/>.
        /// </summary>
        /// <returns>Asynchronously returns a DirectApplianceCommandResponse containing the response from the command. </returns>
        Task<DirectApplianceCommandResponse> UpdateZoneEcoTemperature(UpdateZoneTempRequest zoneTempRequest);

        /// <summary>
        /// Performs a call to update the lock state for a zone with the passed properties in <paramref name="zoneLockRequest"/>.
        /// </summary>
        /// <returns>Asynchronously returns a DirectApplianceCommandResponse containing the response from the command. </returns>
        Task<DirectApplianceCommandResponse> UpdateZoneLock(UpdateZoneLockRequest zoneLockRequest);

        /// <summary>
        /// Performs a call to get a zone for the supplied <paramref name="siteId"/> and <paramref name="zoneId"/>.
        /// </summary>
        /// <returns>Asynchronously returns a DirectZone representing the matching zone from the database. </returns>
        Task<DirectZone> GetZone(Guid siteId, Guid zoneId);

        /// <summary>
        /// Performs a call to get all the schedules for the users sites.
        /// </summary>
        /// <returns>Asynchronously returns all the users schedules. </returns>
        Task<List<DirectSchedule>> GetAllSchedulesForSites();

        /// <summary>
        /// Performs a call to create a schedule with the passed name in <paramref name="addScheduleRequest"/>.
        /// </summary>
        /// <returns>Asynchronously returns a DirectSchedule representing the new schedule. </returns>
        Task<DirectSchedule> CreateSchedule(AddScheduleRequest addScheduleRequest);

        /// <summary>
        /// Performs a call to delete a given schedule for the calling user with the supplied <paramref name="directSchedule"/>.
        /// </summary>
        Task DeleteSchedule(DirectSchedule directSchedule);

        /// <summary>
        /// Performs a call to update the periods for a given schedule for the calling user with the supplied <paramref name="updateRequest"/>.
        /// </summary>
        Task UpdateSchedulePeriods(UpdateSchedulePeriodsRequest updateRequest);

        /// <summary>
        /// Performs a call to apply a schedule to a list of zones  for the calling user with the supplied <paramref name="updateRequest"/>.
        /// </summary>
        Task UpdateScheduleForZones(UpdateScheduleForZonesRequest updateRequest);

        /// <summary>
        /// Performs a call to apply a zone to a list of appliances  for the calling user with the supplied <paramref name="updateRequest"/>.
        /// </summary>
        Task UpdateZoneForAppliances(UpdateZoneForAppliancesRequest updateRequest);

        /// <summary>
        /// Performs a call to apply a site override to a list of zones  for the calling user with the supplied <paramref name="siteOverrideRequest"/>.
        /// </summary>
        /// <returns>Returns a DirectApplianceCommandResponse containing the result of the override application. </returns>
        Task<DirectApplianceCommandResponse> ApplySiteOverride(SiteOverrideRequest siteOverrideRequest);
        /// <summary>
        /// Performs a call to apply a zone override to a list of appliances  for the calling user with the supplied <paramref name="zoneOverrideRequest"/>.
        /// </summary>
        /// <returns>Returns a DirectApplianceCommandResponse containing the result of the override application. </returns>
        Task<DirectApplianceCommandResponse> ApplyZoneOverride(ZoneOverrideRequest zoneOverrideRequest);

        /// <summary>
        /// Performs a call to rename the <paramref name="appliance"/> with the supplied name.
        /// </summary>
        Task RenameAppliance(DirectApplianceParameter appliance);

        /// <summary>
        /// Performs a call to delete the <paramref name="appliance"/> provided.
        /// </summary>
        Task DeleteAppliance(DirectApplianceParameter appliance);

        /// <summary>
        /// Performs a call to delete the <paramref name="zone"/> with the Id provided.
        /// </summary>
        Task DeleteZone(DeleteDirectZoneRequest zone);

        /// <summary>
        /// Performs a call to update the name or location of the <paramref name="zone"/> with the Id provided.
        /// </summary>
        Task UpdateZone(AddEditDirectZone zone);

        /// <summary>
        /// Performs a call to overwrite the schedule days provided in the <paramref name="updateRequest"/>.
        /// </summary>
        Task OverwriteSchedules(OverwriteSchedulesRequest updateRequest);
        /// <summary>
        /// Performs a call to delete the account
        /// </summary>
        Task<int> DeleteAccount();

        /// <summary>
        /// Performs a call to accept the terms of servicem which may have been updated
        /// </summary>
        Task AcceptTermsAndConditions();

        /// <summary>
        /// Performs a call to initially create a mobile app user record and account for feature toggles, else to update the most recent login date
        /// </summary>
        Task AddOrUpdateMobileAppUserRecord();

        /// <summary>
        /// Performs a call to run the first stage of the voice readiness test
        /// </summary>
        Task<VoiceTestResponse> RunVoiceReadinessTest();

        /// <summary>
        /// Performs a call to apply the changes list supplied and re-run the voice readiness test
        /// </summary>
        /// <returns>Returns a list of voice test results from the test run. </returns>
        Task<List<VoiceTestResult>> ApplyChangesAndRerunVoiceTest(List<VoiceTestChange> voiceTestChanges);
        /// <summary>
        /// Sends the profile changes in the request to the API. The signed-in user context is not
        /// returned here; UpdatePhoneNumber returns one and this method does not.
        /// </summary>
        Task EditProfile(EditProfileRequest request);
        /// <summary>
        /// Performs a call to receive the latest required version of the mobile app
        /// </summary>
        Task<string> GetMinimumAppVersionByMobileAppName();

        /// <summary>
        /// Performs a call to return user details, based on the default user context.
        /// </summary>
        /// <returns>Asynchronously returns user details as a User object.</returns>
        Task<User> GetUserDetails();

        /// <summary>
        /// Updates the user's phone number and returns the resulting UserContext, so the caller can
        /// replace its cached context with the one the server sends back.
        /// </summary>
        Task<UserContext> UpdatePhoneNumber(string phoneNumber);

        /// <summary>
        /// Saves the marketing preferences carried in the request.
        /// </summary>
        Task UpdateMarketingPreferences(UpdateMarketingPreferencesRequest request);

        /// <summary>
        /// Sets the PIN used for voice access, which is passed as a string so any leading zeros are
        /// kept.
        /// </summary>
        Task UpdateVoicePin(string voicePin);

        /// <summary>
        /// Saves the logging preferences carried in the request.
        /// </summary>
        Task UpdateLoggingPreferences(UpdateLoggingPreferencesRequest request);
        /// <summary>
        /// Performs a call to returns a collections of toggles
        /// </summary>
        /// <returns>Asynchronously returns a list of FeatureToggleGroup object.</returns>
        Task<List<FeatureToggleGroup>> GetFeatureToggles();
    }
}
