// Stand-in for TorreVia's cloud: in-app notifications and push registration, the voice-readiness test,
// and the feature toggles. POST /test/notifications is its test hook: it leaves a notification for
// a user, as the cloud does before it sends a push (the phone plays the push itself).
using System.Text.Json.Nodes;

namespace TorreVia.Cloud;

public static class Notifications
{
    public static readonly object[] FeatureToggles =
        [new { Name = "Voice", FeatureToggles = new[] { new { Name = "ShowGoogleActions", Status = 1 } } }];

    public static void Map(WebApplication app, Store store)
    {
        app.Get(store, "/api/Notification/GetNotifications", (u, _) => store.NotificationsList.Where(n => n.RecipientId == u.Id)
            .OrderByDescending(n => n.CreatedOn).Select(n =>
            {
                var sender = n.SenderId == null ? null : store.Users.GetValueOrDefault(n.SenderId);
                return new
                {
                    n.Id, n.RecipientId, n.SenderId, n.SiteId, n.CreatedOn, n.NType, n.NSubtype, n.Title, n.Content,
                    SenderFirstName = sender?.FirstName, SenderLastName = sender?.LastName, n.IsRead,
                };
            }).ToList());
        app.Get(store, "/api/Notification/GetUnreadInAppNotificationCount", (u, _) => store.NotificationsList.Count(n => n.RecipientId == u.Id && !n.IsRead));
        app.Post(store, "/api/Notification/MarkNotificationAsRead", (u, b) => { Mark(store, u, [b.Str()]); return null; });
        app.Post(store, "/api/Notification/MarkAllNotificationsAsRead", (u, _) => { Mark(store, u, null); return null; });
        app.Post(store, "/api/Notification/DeleteInAppNotification", (u, b) => { Delete(store, u, [b.Str()]); return null; });
        app.Post(store, "/api/Notification/DeleteInAppNotifications", (u, b) => { Delete(store, u, b.Items().Select(x => x.Str()).ToList()); return null; });

        app.Post(store, "/api/Notification/RegisterForNotificationsAndGetRegistrationId", (u, b) =>
        {
            var id = b.Str("RegistrationId");
            if (string.IsNullOrEmpty(id) || !u.PushRegistrations.ContainsKey(id)) id = Guid.NewGuid().ToString();
            u.PushRegistrations[id] = b.Str("PnsHandle");
            return Results.Json(id);
        });
        app.Post(store, "/api/Notification/UnregisterFromNotificationsByRegistrationId", (u, b) => { u.PushRegistrations.Remove(b.Str() ?? ""); return null; });

        app.Get(store, "/api/DirectSite/RunVoiceReadinessTest", (u, _) => new { NumberOfSites = store.SitesOf(u).Count(), VoiceTestResults = VoiceTest(store, u) });
        app.Post(store, "/api/DirectSite/ApplyChangesAndRerunVoiceTest", (u, b) =>
        {
            foreach (var change in b.Items())
            {
                var site = store.Site(change.Guid("SiteId"), u);
                if (change.Int("TestRowType") == 0 && !string.IsNullOrWhiteSpace(change.Str("NewSiteName"))) site.Name = change.Str("NewSiteName").Trim();
                if (change.Int("TestRowType") == 1 && change?["NewPredefinedZone"].Int("Id") is { } predefined)
                {
                    var zone = store.Zone(site.Id, change.Guid("ZoneId"), u);
                    if (store.PredefinedZones.Any(p => p.Id == predefined)) { zone.PredefinedZoneId = predefined; zone.ZoneName = null; }
                }
            }
            return VoiceTest(store, u);
        });

        app.Get(store, "/api/FeatureToggles/GetFeatureToggles", (_, _) => FeatureToggles);

        app.MapPost("/test/notifications", async (HttpContext ctx) =>
        {
            var b = await Api.Body(ctx.Request);
            lock (store)
            {
                var email = b.Str("Email")?.ToLowerInvariant();
                var user = store.Users.Values.FirstOrDefault(x => x.Id == b.Str("RecipientId") || x.Email.ToLowerInvariant() == email);
                if (user == null) return Results.NotFound("no such user");
                var n = store.Notify(user.Id, b.Str("SenderId"), b.Guid("SiteId") is var s && s != Guid.Empty ? s : null,
                    b.Str("NType") ?? "General", b.Str("NSubtype") ?? "GeneralInfo", b.Str("Title") ?? "", b.Str("Content") ?? "");
                return Results.Json(new { n.Id });
            }
        });
    }

    static void Mark(Store store, UserRec u, List<string> ids)
    {
        foreach (var n in store.NotificationsList.Where(n => n.RecipientId == u.Id && (ids == null || ids.Contains(n.Id)))) n.IsRead = true;
    }

    static void Delete(Store store, UserRec u, List<string> ids) => store.NotificationsList.RemoveAll(n => n.RecipientId == u.Id && ids.Contains(n.Id));

    /// <summary>A site row (error: no name, or a name another of the caller's sites has) then its zone rows
    /// (error: no predefined zone, or one another zone of the site has): voice assistants name sites and zones so.</summary>
    static List<object> VoiceTest(Store store, UserRec u)
    {
        var sites = store.SitesOf(u).ToList();
        var rows = new List<object>();
        foreach (var site in sites)
        {
            var zones = store.ZonesList.Where(z => z.SiteId == site.Id).ToList();
            var siteError = string.IsNullOrWhiteSpace(site.Name) || sites.Any(s => s != site && s.Name.Trim().Equals(site.Name.Trim(), StringComparison.OrdinalIgnoreCase));
            rows.Add(Row(site, zones.Count, Guid.Empty, null, null, siteError, 0));
            foreach (var z in zones)
                rows.Add(Row(site, zones.Count, z.Id, store.ZoneName(z), store.PredefinedZones.FirstOrDefault(p => p.Id == z.PredefinedZoneId),
                    z.PredefinedZoneId == null || zones.Count(x => x.PredefinedZoneId == z.PredefinedZoneId) > 1, 1));
        }
        return rows;
    }

    static object Row(SiteRec site, int zoneCount, Guid zoneId, string zoneName, PredefinedZoneRec predefined, bool error, int type) => new
    {
        SiteId = site.Id, SiteName = site.Name, NumberOfZonesInSite = zoneCount, ZoneId = zoneId, ZoneName = zoneName,
        PredefinedZone = predefined, IsError = error, TestRowType = type, NewSiteName = (string)null, NewPredefinedZone = (object)null,
    };
}
