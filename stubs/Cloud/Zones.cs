// Stand-in for TorreVia's cloud: zones, the heaters (appliances) in them and the commands sent to them
// (modes, set-points, key lock), with the reference data the zone screens read (time zones, predefined zones).
using System.Text.Json.Nodes;

namespace TorreVia.Cloud;

public static class Zones
{
    public static void Map(WebApplication app, Store store)
    {
        app.Get(store, "/api/Hubs/FetchTimezoneDetails", (_, _) => store.Timezones);
        app.Get(store, "/api/DirectSite/FetchPredefinedZones", (_, _) => store.PredefinedZones);

        app.Get(store, "/api/DirectZones/GetZonesAndAppliancesForSiteId", (u, r) =>
        {
            var site = store.Site(Guid.TryParse(r.Query["SiteId"], out var id) ? id : Guid.Empty, u);
            return store.ZonesList.Where(z => z.SiteId == site.Id).Select(store.ZoneJson).ToList();
        });
        app.Post(store, "/api/DirectZones/GetZone", (u, b) => store.ZoneJson(store.Zone(b.Guid("SiteId"), b.Guid("ZoneId"), u)));

        app.Post(store, "/api/DirectZones/CreateNewZone", (u, b) =>
        {
            var d = b?["ZoneDetails"] ?? b;
            var site = store.Site(d.Guid("SiteId"), u);
            var zone = new ZoneRec { Id = Guid.NewGuid(), SiteId = site.Id };
            Edit(store, zone, d);
            store.ZonesList.Add(zone);
            return store.ZoneJson(zone);
        });
        app.Post(store, "/api/DirectZones/UpdateZone", (u, b) => { Edit(store, store.Zone(b.Guid("SiteId"), b.Guid("Id"), u), b); return null; });
        app.Post(store, "/api/DirectSite/DeleteZone", (u, b) =>
        {
            var zone = store.Zone(b.Guid("SiteId"), b.Guid("Id"), u);
            foreach (var a in store.Appliances.Where(a => a.ZoneId == zone.Id)) Unassign(a);
            store.ZonesList.Remove(zone);
            return null;
        });

        // ---- appliances ----
        app.Post(store, "/api/DirectAppliance/VerifyApplianceIdAndCode", (u, b) =>
        {
            var (code, a) = Verify(store, u, b);
            return new { ResultCode = code, DirectAppliance = code is 1 or 4 ? store.ApplianceJson(a) : null, ExtraVerificationInfo = (object)null };
        });
        app.Post(store, "/api/DirectAppliance/AddAppliance", (u, b) =>
        {
            var (code, a) = Verify(store, u, b);
            if (code == 4 && b.Bool("TakeOwnershipFromCurrentPrimaryUser"))
            {
                var from = store.SitesList.First(s => s.Id == a.SiteId);
                store.Notify(from.Primary, u.Id, from.Id, "General", "GeneralInfo", $"{a.FriendlyName} moved",
                    $"{a.FriendlyName} was added to another user's site and removed from {from.Name}.");
                code = 1;
            }
            if (code != 1) return new { ResultCode = code, DirectAppliance = (object)null };
            var zone = store.Zone(b.Guid("SiteId"), b.Guid("ZoneId"), u);
            a.SiteId = zone.SiteId;
            a.ZoneId = zone.Id;
            a.FriendlyName = b.Str("ApplianceFriendlyName")?.Trim() ?? a.ProductModelName;
            a.InstallationDate = DateTime.UtcNow;
            a.Online = true;
            return new { ResultCode = 1, DirectAppliance = store.ApplianceJson(a) };
        });
        app.Post(store, "/api/DirectAppliance/UpdateAppliance", (u, b) =>
        {
            var a = Assigned(store, u, b);
            var name = b?["DirectAppliance"].Str("FriendlyName");
            if (!string.IsNullOrWhiteSpace(name)) a.FriendlyName = name.Trim();
            return null;
        });
        app.Post(store, "/api/DirectAppliance/DeleteAppliance", (u, b) => { Unassign(Assigned(store, u, b)); return null; });
        app.Post(store, "/api/DirectZones/UpdateZoneForAppliances", (u, b) =>
        {
            var zone = store.Zone(b.Guid("SiteId"), b.Guid("NewZoneId"), u);
            foreach (var id in b.Items("ApplianceIds").Select(x => x.Str()))
                if (store.Appliances.FirstOrDefault(a => a.Id.Equals(id, StringComparison.OrdinalIgnoreCase) && a.SiteId == zone.SiteId) is { } a)
                    a.ZoneId = zone.Id;
            return null;
        });

        // ---- commands ----
        app.Post(store, "/api/DirectSite/UpdateSiteMode", (u, b) =>
        {
            var site = store.Site(b.Guid("SiteId"), u);
            var zones = store.ZonesList.Where(z => z.SiteId == site.Id).ToList();
            foreach (var z in zones) store.SetMode(z, site, b.Int("Mode") ?? -1, b.Date("OverrideDateTo"));
            return store.CommandResponse(site.Id, zones);
        });
        app.Post(store, "/api/DirectZones/UpdateZoneMode", (u, b) => Command(store, u, b, (z, site) => store.SetMode(z, site, b.Int("Mode") ?? -1, b.Date("OverrideDateTo"))));
        app.Post(store, "/api/DirectZones/UpdateZoneComfortTemperature", (u, b) => Command(store, u, b, (z, _) => z.ComfortTemp = Temperature(b)));
        app.Post(store, "/api/DirectZones/UpdateZoneEcoTemperature", (u, b) => Command(store, u, b, (z, _) => z.EcoTemp = Temperature(b)));
        app.Post(store, "/api/DirectZones/UpdateZoneLock", (u, b) => Command(store, u, b, (z, _) =>
            z.LockStatus = b.Int("LockStatus") is 0 or 1 ? (short)b.Int("LockStatus") : throw new ApiError(400, "LockStatus is 0 or 1")));
    }

    static short Temperature(JsonNode b) => (short)Math.Clamp(b.Int("NewTemperature") ?? throw new ApiError(400, "NewTemperature missing"), 7, 30);

    static object Command(Store store, UserRec u, JsonNode b, Action<ZoneRec, SiteRec> change)
    {
        var zone = store.Zone(b.Guid("SiteId"), b.Guid("ZoneId"), u);
        change(zone, store.SitesList.First(s => s.Id == zone.SiteId));
        return store.CommandResponse(zone.SiteId, [zone]);
    }

    /// <summary>Name, icon, colour and predefined zone; a predefined zone names at most one zone of a site.</summary>
    static void Edit(Store store, ZoneRec zone, JsonNode d)
    {
        var predefined = d.Int("PredefinedZoneId");
        if (predefined != null && store.PredefinedZones.All(p => p.Id != predefined)) throw new ApiError(400, "unknown predefined zone");
        if (predefined != null && store.ZonesList.Any(z => z.SiteId == zone.SiteId && z.Id != zone.Id && z.PredefinedZoneId == predefined))
            throw new ApiError(400, "the predefined zone is in use in this site");
        zone.PredefinedZoneId = predefined;
        zone.ZoneName = string.IsNullOrWhiteSpace(d.Str("ZoneName")) ? (predefined == null ? zone.ZoneName ?? "Zone" : null) : d.Str("ZoneName").Trim();
        zone.Icon = d.Str("Icon") ?? zone.Icon;
        zone.IconColor = d.Str("IconColor") ?? zone.IconColor;
    }

    /// <summary>Codes: 0 wrong id or PIN, 1 free, 2 in a zone of this site, 3 in another of the caller's sites, 4 in another user's site.</summary>
    static (int, ApplianceRec) Verify(Store store, UserRec u, JsonNode b)
    {
        string id = b.Str("Id")?.Trim(), code = b.Str("SecurityCode")?.Trim();
        var a = store.Appliances.FirstOrDefault(x => x.Id.Equals(id, StringComparison.OrdinalIgnoreCase));
        if (a == null || !a.SecurityCode.Equals(code, StringComparison.OrdinalIgnoreCase)) return (0, a);
        if (a.SiteId == null) return (1, a);
        if (a.SiteId == b.Guid("SiteId")) return (2, a);
        return store.SitesList.First(s => s.Id == a.SiteId).Members.ContainsKey(u.Id) ? (3, a) : (4, a);
    }

    static ApplianceRec Assigned(Store store, UserRec u, JsonNode b)
    {
        var site = store.Site(b.Guid("SiteId"), u);
        var id = b.Str("Id") ?? b?["DirectAppliance"].Str("Id");
        return store.Appliances.FirstOrDefault(a => a.SiteId == site.Id && a.Id.Equals(id, StringComparison.OrdinalIgnoreCase))
            ?? throw new ApiError(404, "no such appliance in the site");
    }

    public static void Unassign(ApplianceRec a)
    {
        a.SiteId = a.ZoneId = null;
        a.FriendlyName = null;
        a.InstallationDate = null;
        a.Online = false;
    }
}
