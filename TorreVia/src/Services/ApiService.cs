/*
 * Wraps the back-end REST endpoints for sites, zones, appliances, schedules, notifications, voice
 * tests and the user identity in typed async methods. Each method either serialises its argument
 * to JSON with Json.NET and posts it through the authenticated client, or issues a GET, and
 * returns the deserialised result. Only the zone, predefined-zone and schedule lookups reshape
 * what comes back, by sorting or by dropping one fixed schedule. The two override methods convert
 * their end time through the app's site-time-zone helper before sending. Apart from the two
 * injected clients the class holds no state, so it imposes no order on calls.
 */
using TorreVia.Interfaces;
using TorreVia.Model;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace TorreVia.Services
{
    public class ApiService : IApiService
    {
       /// <summary>
       /// Authenticated client used by every method except the minimum-version lookup.
       /// </summary>
       private readonly IClient _client;
       /// <summary>
       /// Used only by GetMinimumAppVersionByMobileAppName.
       /// </summary>
       private readonly IGuestClient _guestClient;

        /// <summary>
        /// Stores the injected clients as given, with no null check, so a null client fails only
        /// when a method first uses it.
        /// </summary>
        public ApiService(IClient client, IGuestClient guestClient)
        {
            _client = client;
            _guestClient = guestClient;
        }

        /// <summary>
        /// Uses the GET overload that takes the MSAL AuthenticationResult in place of the numeric
        /// argument the other GET calls pass, and returns the LogonResult unchanged.
        /// </summary>
        public async Task<LogonResult> SyncUserDetails(AuthenticationResult ar)
        {        
            var result = await _client.GetSecureAsync<LogonResult>("/api/Identity/RegisterNewUserReturnHubsAndSites", ar, false);
            return result;
        }


        public async Task<List<DirectSite>> GetSites()
        {
           return await _client.GetSecureAsync<List<DirectSite>>("/api/DirectSite/GetUserSites", 50000, false);
        }

        /// <summary>
        /// Shares its result type with AddAppliance, so callers read verify and add outcomes the
        /// same way.
        /// </summary>
        public async Task<VerifyOrAddDirectApplianceResult> VerifyApplianceIdAndCode(DirectApplianceParameter verifyRequest)
        {
            string parms = JsonConvert.SerializeObject(verifyRequest);
            return await _client.PostSecureAsync<VerifyOrAddDirectApplianceResult>("/api/DirectAppliance/VerifyApplianceIdAndCode", parms);
        }

        public async Task<VerifyOrAddDirectApplianceResult> AddAppliance(AddApplianceRequest addApplianceRequest)
        {
            string parms = JsonConvert.SerializeObject(addApplianceRequest);
            return await _client.PostSecureAsync<VerifyOrAddDirectApplianceResult>("/api/DirectAppliance/AddAppliance", parms);
        }

        public async Task<List<DirectZone>> GetZonesForSite(Guid siteId)
        {
            // The Guid is interpolated with its default hyphenated format into the query string;
            // no other escaping is needed for a Guid.
            var zones = await _client.GetSecureAsync<List<DirectZone>>($"/api/DirectZones/GetZonesAndAppliancesForSiteId?SiteId={siteId}", 50000, false);

            // OrderBy on a nullable int puts null keys first, so custom zones (no PredefinedZone)
            // come before predefined ones, sorted by ZoneName; predefined zones sort by Order,
            // then Name. Example: custom "Garage", predefined order 2 "Kitchen", predefined order
            // 1 "Lounge" gives Garage, Lounge, Kitchen. The source must not be null, because
            // OrderBy throws ArgumentNullException on a null sequence.
            return zones
                .OrderBy(x => x.PredefinedZone?.Order)
                .ThenBy(x => x.PredefinedZone != null ? x.PredefinedZone?.Name : x.ZoneName)
                .ToList();
        }

        public async Task<List<Timezone>> GetTimezones()
        {
            return await _client.GetSecureAsync<List<Timezone>>("/api/Hubs/FetchTimezoneDetails", 50000, false);
        }

        public async Task<List<PredefinedZone>> GetPredefinedZones()
        {
            var predefinedZones = await _client.GetSecureAsync<List<PredefinedZone>>("/api/DirectSite/FetchPredefinedZones", 50000, false);

            // OrderBy is a stable sort, so zones with equal Order keep the order the server sent.
            return predefinedZones
                .OrderBy(x => x.Order)
                .ToList();
        }

        /// <summary>
        /// Returns the server's bool as is; RemoveUsersFromSites below sends the whole list in one
        /// request and returns an int instead.
        /// </summary>
        public async Task<bool> RemoveUserFromSite(DirectSiteUser user)
        {
            string parms = JsonConvert.SerializeObject(user);
            return await _client.PostSecureAsync<bool>("/api/DirectSite/RemoveUserFromSite", parms);
        }

        public async Task<int> RemoveUsersFromSites(List<DirectSiteUser> users)
        {
            string parms = JsonConvert.SerializeObject(users);
            return await _client.PostSecureAsync<int>("/api/DirectSite/RemoveUsersFromSites", parms);
        }

        public async Task<int> InviteUserToSite(DirectSiteInvitation invite)
        {
            string parms = JsonConvert.SerializeObject(invite);
            return await _client.PostSecureAsync<int>("/api/DirectSite/InviteUserToSite", parms);
        }

        /// <summary>
        /// The endpoint name differs from the method name; whatever the response object carries is
        /// posted whole.
        /// </summary>
        public async Task<int> RespondToSiteInvite(DirectSiteInvitationResponse invResponse)
        {
            string parms = JsonConvert.SerializeObject(invResponse);
            return await _client.PostSecureAsync<int>("/api/DirectSite/AcceptRejectInvitationToSite", parms);
        }

        public async Task<List<DirectSiteUser>> GetAllUsersForSites()
        {
            return await _client.GetSecureAsync<List<DirectSiteUser>>("/api/DirectSite/GetAllUsersForSites", 50000, false);
        }

        public async Task<List<DirectSchedule>> GetAllSchedulesForSites()
        {
            // Unlike GetZonesForSite, this lookup tolerates a null response and returns it as
            // null.
            var schedules = await _client.GetSecureAsync<List<DirectSchedule>>("/api/DirectSite/GetAllSchedulesForSites", 50000, false);

            // remove the default schedule, we don't need that one
            if (schedules != null)
            {
                // Guid.ToString gives lower-case hex, so ToUpper is what lets the upper-case
                // literal match. Only the first match is removed; if none matches, the list is
                // returned untouched.
                var scheduleToRemove = schedules.FirstOrDefault(s => s.Id.ToString().ToUpper() == "2C280CEA-AF96-4C0B-9974-5D13B3EC5138");
                if (scheduleToRemove != null)
                {
                    schedules.Remove(scheduleToRemove);
                }
            }
            return schedules;
        }

        public async Task<List<Notification>> GetNotifications()
        {
            return await _client.GetSecureAsync<List<Notification>>("/api/Notification/GetNotifications", 50000, false);
        }

        public async Task<int> GetUnreadNotificationCount()
        {
            return await _client.GetSecureAsync<int>("/api/Notification/GetUnreadInAppNotificationCount", 50000, false);
        }

        public async Task MarkNotificationRead(string notificationId)
        {
            // Serialising a bare string produces a JSON string literal, so an id abc is sent as
            // "abc" with the quotes.
            string parms = JsonConvert.SerializeObject(notificationId);
            await _client.PostSecureAsyncNoRes("/api/Notification/MarkNotificationAsRead", parms);
        }

        public async Task DeleteNotification(string notificationId)
        {
            var parms = JsonConvert.SerializeObject(notificationId);
            await _client.PostSecureAsyncNoRes("/api/Notification/DeleteInAppNotification", parms);
        }

        public async Task DeleteMultipleNotifications(List<string> notificationsIds)
        {
            var parms = JsonConvert.SerializeObject(notificationsIds);
            await _client.PostSecureAsyncNoRes("/api/Notification/DeleteInAppNotifications", parms);
        }

        /// <summary>
        /// Sends string.Empty as the body without serialising it, unlike DeleteAccount and the
        /// other Identity posts, which send a serialised empty string.
        /// </summary>
        public async Task MarkAllNotificationsAsRead()
        {
            await _client.PostSecureAsyncNoRes("/api/Notification/MarkAllNotificationsAsRead", string.Empty);
        }

        /// <summary>
        /// Packs both arguments into one RegisterNotificationRequest and returns the string the
        /// server sends back.
        /// </summary>
        public async Task<string> RegisterForNotificationsAndGetRegistrationId(string registrationId, string pnsHandle)
        {           
            string parms = JsonConvert.SerializeObject(new RegisterNotificationRequest()
            {
                RegistrationId = registrationId,
                PnsHandle = pnsHandle
            });
            return await _client.PostSecureAsync<string>("/api/Notification/RegisterForNotificationsAndGetRegistrationId", parms);
        }

        public async Task UnregisterFromNotificationsByRegistrationId(string pnsHandle)
        {  
            var parms = JsonConvert.SerializeObject(pnsHandle);
            // The argument named pnsHandle is posted as a JSON string literal; the typed result is
            // awaited and then discarded.
            await _client.PostSecureAsync<HttpResponseMessage>("/api/Notification/UnregisterFromNotificationsByRegistrationId", parms);
        }

        public async Task<DirectZone> CreateZone(AddZoneRequest zoneToAdd)
        {
            var parms = JsonConvert.SerializeObject(zoneToAdd);
            // Returns the created zone as deserialised from the server response.
            return await _client.PostSecureAsync<DirectZone>("/api/DirectZones/CreateNewZone", parms);                          
        }

        public async Task<DirectSite> CreateSite(AddSiteRequest siteToAdd)
        {
            var parms = JsonConvert.SerializeObject(siteToAdd);
            return await _client.PostSecureAsync<DirectSite>("/api/DirectSite/CreateNewSite", parms);
        }

        /// <summary>
        /// Changes OverrideDateTo on the caller's object in place, so passing the same request
        /// twice converts it twice. A null OverrideDateTo is left as is and sent as null.
        /// Application.Current must be the App class, or the as cast yields null and the call
        /// throws NullReferenceException before anything is posted.
        /// </summary>
        public async Task<DirectApplianceCommandResponse> ApplySiteOverride(SiteOverrideRequest siteOverrideRequest)
        {
            if (siteOverrideRequest.OverrideDateTo.HasValue)
            {
                siteOverrideRequest.OverrideDateTo = (Xamarin.Forms.Application.Current as App).GetUtcDateTimeForSiteTimeZone(siteOverrideRequest.OverrideDateTo.Value);
            }

            var parms = JsonConvert.SerializeObject(siteOverrideRequest);
            return await _client.PostSecureAsync<DirectApplianceCommandResponse>("/api/DirectSite/UpdateSiteMode", parms);
        }

        /// <summary>
        /// Same in-place conversion and App requirement as ApplySiteOverride, posted to the zone
        /// endpoint.
        /// </summary>
        public async Task<DirectApplianceCommandResponse> ApplyZoneOverride(ZoneOverrideRequest zoneOverrideRequest)
        {
            if (zoneOverrideRequest.OverrideDateTo.HasValue)
            {
                zoneOverrideRequest.OverrideDateTo = (Xamarin.Forms.Application.Current as App).GetUtcDateTimeForSiteTimeZone(zoneOverrideRequest.OverrideDateTo.Value);
            }

            var parms = JsonConvert.SerializeObject(zoneOverrideRequest);
            return await _client.PostSecureAsync<DirectApplianceCommandResponse>("/api/DirectZones/UpdateZoneMode", parms);
        }

        public async Task<DirectApplianceCommandResponse> UpdateZoneComfortTemperature(UpdateZoneTempRequest zoneTempRequest)
        {
            var parms = JsonConvert.SerializeObject(zoneTempRequest);
            return await _client.PostSecureAsync<DirectApplianceCommandResponse>("/api/DirectZones/UpdateZoneComfortTemperature", parms);
        }

        /// <summary>
        /// Takes the same request type as UpdateZoneComfortTemperature; only the endpoint differs.
        /// </summary>
        public async Task<DirectApplianceCommandResponse> UpdateZoneEcoTemperature(UpdateZoneTempRequest zoneTempRequest)
        {
            var parms = JsonConvert.SerializeObject(zoneTempRequest);
            return await _client.PostSecureAsync<DirectApplianceCommandResponse>("/api/DirectZones/UpdateZoneEcoTemperature", parms);
        }

        public async Task<DirectApplianceCommandResponse> UpdateZoneLock(UpdateZoneLockRequest zoneLockRequest)
        {
            var parms = JsonConvert.SerializeObject(zoneLockRequest);
            return await _client.PostSecureAsync<DirectApplianceCommandResponse>("/api/DirectZones/UpdateZoneLock", parms);
        }

        /// <summary>
        /// Fetches a single zone by POST with both ids in the JSON body rather than by GET with a
        /// query string.
        /// </summary>
        public async Task<DirectZone> GetZone(Guid siteId, Guid zoneId)
        {
            var parms = JsonConvert.SerializeObject(new DirectZoneParameter()
            {
                SiteId = siteId,
                ZoneId = zoneId
            });
            var zone = await _client.PostSecureAsync<DirectZone>("/api/DirectZones/GetZone", parms);
            return zone;
        }

        public async Task<DirectSchedule> CreateSchedule(AddScheduleRequest addScheduleRequest)
        {
            var parms = JsonConvert.SerializeObject(addScheduleRequest);
            return await _client.PostSecureAsync<DirectSchedule>("/api/DirectSchedule/CreateSchedule", parms);
        }

        public async Task DeleteSchedule(DirectSchedule directSchedule)
        {
            // Sends only the schedule Id and SiteId. SiteId.Value throws InvalidOperationException
            // when SiteId is null, before any request is made.
            var parms = JsonConvert.SerializeObject(new DirectScheduleParameter() { DirectScheduleId = directSchedule.Id, SiteId = directSchedule.SiteId.Value });
            await _client.PostSecureAsyncNoRes("/api/DirectSchedule/DeleteSchedule", parms);
        }

        public async Task UpdateSchedulePeriods(UpdateSchedulePeriodsRequest updateRequest)
        {
            var parms = JsonConvert.SerializeObject(updateRequest);
            await _client.PostSecureAsyncNoRes("/api/DirectSchedule/UpdateSchedulePeriods", parms);
        }

        public async Task UpdateScheduleForZones(UpdateScheduleForZonesRequest updateRequest)
        {
            var parms = JsonConvert.SerializeObject(updateRequest);
            await _client.PostSecureAsyncNoRes("/api/DirectZones/UpdateScheduleForZones", parms);
        }

        public async Task UpdateZoneForAppliances(UpdateZoneForAppliancesRequest updateRequest)
        {
            var parms = JsonConvert.SerializeObject(updateRequest);
            await _client.PostSecureAsyncNoRes("/api/DirectZones/UpdateZoneForAppliances", parms);
        }

        /// <summary>
        /// The whole AddEditDirectSite object is serialised, so every property it carries reaches
        /// the server.
        /// </summary>
        public async Task UpdateSite(AddEditDirectSite site)
        {
            string parms = JsonConvert.SerializeObject(site);
            await _client.PostSecureAsyncNoRes("/api/DirectSite/UpdateSite", parms);
        }

        public async Task<int> TransferOwnership(TransferOwnershipRequest transferRequest)
        {
            string parms = JsonConvert.SerializeObject(transferRequest);
            return await _client.PostSecureAsync<int>("/api/DirectSite/TransferOwnership", parms);
        }

        public async Task DeleteSite(DirectSite site)
        {
            // Posts the full DirectSite object, not just its id.
            var parms = JsonConvert.SerializeObject(site);
            await _client.PostSecureAsyncNoRes("/api/DirectSite/DeleteSite", parms);
        }

        /// <summary>
        /// Posts to the general UpdateAppliance endpoint; the parameter object is sent whole, so
        /// the new name must already be set on it.
        /// </summary>
        public async Task RenameAppliance(DirectApplianceParameter appliance)
        {
            var parms = JsonConvert.SerializeObject(appliance);
            await _client.PostSecureAsyncNoRes("/api/DirectAppliance/UpdateAppliance", parms);
        }

        public async Task DeleteAppliance(DirectApplianceParameter appliance)
        {
            var parms = JsonConvert.SerializeObject(appliance);
            await _client.PostSecureAsyncNoRes("/api/DirectAppliance/DeleteAppliance", parms);          
        }

        public async Task DeleteZone(DeleteDirectZoneRequest zone)
        {
            var parms = JsonConvert.SerializeObject(zone);
            // This endpoint sits under DirectSite, not DirectZones like the other zone calls.
            await _client.PostSecureAsyncNoRes("/api/DirectSite/DeleteZone", parms);
        }

        public async Task UpdateZone(AddEditDirectZone zone)
        {
            var parms = JsonConvert.SerializeObject(zone);
            await _client.PostSecureAsyncNoRes("/api/DirectZones/UpdateZone", parms);
        }

        public async Task OverwriteSchedules(OverwriteSchedulesRequest updateRequest)
        {
            var parms = JsonConvert.SerializeObject(updateRequest);
            await _client.PostSecureAsyncNoRes("/api/DirectSchedule/OverwriteSchedules", parms);
        }

        /// <summary>
        /// Sends a serialised empty string as the body and returns the server's int unchanged.
        /// </summary>
        public async Task<int> DeleteAccount()
        {
            var parms = JsonConvert.SerializeObject(string.Empty);
            return await _client.PostSecureAsync<int>("/api/Identity/DeleteUser", parms);
        }

        public async Task AcceptTermsAndConditions()
        {
            var parms = JsonConvert.SerializeObject(string.Empty);
            await _client.PostSecureAsyncNoRes("/api/Identity/AcceptTermsAndConditions", parms);
        }

        public async Task AddOrUpdateMobileAppUserRecord()
        {
            var parms = JsonConvert.SerializeObject(string.Empty);
            await _client.PostSecureAsyncNoRes("/api/Identity/AddOrUpdateMobileAppUserRecord", parms);
        }

        public async Task<VoiceTestResponse> RunVoiceReadinessTest()
        {
            return await _client.GetSecureAsync<VoiceTestResponse>("/api/DirectSite/RunVoiceReadinessTest", 50000, false);
        }

        /// <summary>
        /// Returns a list of results, whereas RunVoiceReadinessTest returns a single
        /// VoiceTestResponse.
        /// </summary>
        public async Task<List<VoiceTestResult>> ApplyChangesAndRerunVoiceTest(List<VoiceTestChange> voiceTestChanges)
        {
            string parms = JsonConvert.SerializeObject(voiceTestChanges);
            return await _client.PostSecureAsync<List<VoiceTestResult>>("/api/DirectSite/ApplyChangesAndRerunVoiceTest", parms);
        }

        public async Task EditProfile(EditProfileRequest request)
        {
            var parms = JsonConvert.SerializeObject(request);
            await _client.PostSecureAsyncNoRes("/api/Identity/EditProfile", parms);
        }

        /// <summary>
        /// This is the only method that goes through _guestClient, and it passes a different
        /// numeric argument than the 50000 used by the other GET calls.
        /// </summary>
        public async Task<string> GetMinimumAppVersionByMobileAppName()
        {
            // we use the guest client for this because the account might be disabled
            return await _guestClient.GetSecureAsync<string>("/api/Identity/GetMinimumAppVersionByMobileAppName", 15000, false);
        }

        /// <summary>
        /// The GetUserContext endpoint is read into User here, while UpdatePhoneNumber reads its
        /// response into UserContext.
        /// </summary>
        public async Task<User> GetUserDetails()
        {         
            return await _client.GetSecureAsync<User>("/api/Identity/GetUserContext", 50000, false);
        }

        public async Task<UserContext> UpdatePhoneNumber(string phoneNumber)
        {
            // The phone number is sent as a JSON string literal, not wrapped in a request object.
            var parms = JsonConvert.SerializeObject(phoneNumber);          
            var userContext = await _client.PostSecureAsync<UserContext>("/api/Identity/UpdatePhoneNumber", parms);
            return userContext;
        }

        public async Task UpdateMarketingPreferences(UpdateMarketingPreferencesRequest request)
        {
            var parms = JsonConvert.SerializeObject(request);
            await _client.PostSecureAsyncNoRes("/api/Identity/UpdateMarketingPreferences", parms);
        }

        public async Task UpdateVoicePin(string voicePin)
        {
            // Posted as a JSON string literal like the other single-string bodies.
            var parms = JsonConvert.SerializeObject(voicePin);
            await _client.PostSecureAsyncNoRes("/api/Identity/UpdateVoicePin", parms);
        }

        public async Task UpdateLoggingPreferences(UpdateLoggingPreferencesRequest request)
        {
            var parms = JsonConvert.SerializeObject(request);
            await _client.PostSecureAsyncNoRes("/api/Identity/UpdateLoggingPreferences", parms);
        }

        public async Task<List<FeatureToggleGroup>> GetFeatureToggles()
        {
            // Returns the toggle groups as deserialised, with no sorting or filtering.
            return await _client.GetSecureAsync<List<FeatureToggleGroup>>("/api/FeatureToggles/GetFeatureToggles", 50000, false);
        }
    }
}
