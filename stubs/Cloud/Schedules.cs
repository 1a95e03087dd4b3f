// Stand-in for TorreVia's cloud: weekly schedules (the default ones and each site's own) and which
// schedule each zone follows.
using System.Text.Json.Nodes;

namespace TorreVia.Cloud;

public static class Schedules
{
    public static void Map(WebApplication app, Store store)
    {
        app.Get(store, "/api/DirectSite/GetAllSchedulesForSites", (u, _) =>
        {
            var sites = store.SitesOf(u).Select(s => s.Id).ToHashSet();
            return store.SchedulesList.Where(s => s.IsDefault || (s.SiteId is { } id && sites.Contains(id))).Select(store.ScheduleJson).ToList();
        });

        app.Post(store, "/api/DirectSchedule/CreateSchedule", (u, b) =>
        {
            var site = store.Site(b.Guid("SiteId"), u);
            var name = b.Str("ScheduleName")?.Trim();
            if (string.IsNullOrEmpty(name)) throw new ApiError(400, "a schedule needs a name");
            var copyFrom = b.Guid("CopyScheduleFromId");
            var source = copyFrom == Guid.Empty ? null : Visible(store, site, copyFrom);
            var schedule = new ScheduleRec
            {
                Id = Guid.NewGuid(), SiteId = site.Id, ScheduleName = name, ScheduleDescription = b.Str("ScheduleDescription"),
                Periods = source?.Periods.ToList() ?? Store.AllDays(2),
            };
            store.SchedulesList.Add(schedule);
            return store.ScheduleJson(schedule);
        });

        app.Post(store, "/api/DirectSchedule/DeleteSchedule", (u, b) =>
        {
            var schedule = Own(store, u, b.Guid("SiteId"), b.Guid("DirectScheduleId"));
            foreach (var z in store.ZonesList.Where(z => z.ScheduleId == schedule.Id)) z.ScheduleId = Store.DefaultComfort;
            store.SchedulesList.Remove(schedule);
            return null;
        });

        app.Post(store, "/api/DirectSchedule/UpdateSchedulePeriods", (u, b) =>
        {
            var schedule = Own(store, u, b.Guid("SiteId"), b.Guid("ScheduleId"));
            var periods = b.Items("Periods").Select(p => new PeriodRec((short)(p.Int("DayOfWeek") ?? -1), (short)(p.Int("StartTime") ?? -1), (short)(p.Int("Mode") ?? -1))).ToList();
            if (periods.Any(p => p.DayOfWeek is < 0 or > 6 || p.StartTime is < 0 or >= 1440 || p.Mode is < 0 or > 3))
                throw new ApiError(400, "a period has day 0-6, start 0-1439 minutes and mode 0-3");
            schedule.Periods = periods.DistinctBy(p => (p.DayOfWeek, p.StartTime)).OrderBy(p => p.DayOfWeek).ThenBy(p => p.StartTime).ToList();
            return null;
        });

        app.Post(store, "/api/DirectZones/UpdateScheduleForZones", (u, b) =>
        {
            var site = store.Site(b.Guid("SiteId"), u);
            var schedule = Visible(store, site, b.Guid("NewScheduleId"));
            foreach (var id in b.Items("ZoneIds").Select(x => Guid.TryParse(x.Str(), out var g) ? g : Guid.Empty))
                if (store.ZonesList.FirstOrDefault(z => z.Id == id && z.SiteId == site.Id) is { } zone) zone.ScheduleId = schedule.Id;
            return null;
        });

        app.Post(store, "/api/DirectSchedule/OverwriteSchedules", (u, b) =>
        {
            var site = store.Site(b.Guid("SiteId"), u);
            var source = Visible(store, site, b.Guid("ScheduleId"));
            foreach (var id in b.Items("ScheduleIdsToOverwrite").Select(x => Guid.TryParse(x.Str(), out var g) ? g : Guid.Empty))
                Own(store, u, site.Id, id).Periods = source.Periods.ToList();
            return null;
        });
    }

    /// <summary>A default schedule, or one of the site's.</summary>
    static ScheduleRec Visible(Store store, SiteRec site, Guid id) =>
        store.SchedulesList.FirstOrDefault(s => s.Id == id && (s.IsDefault || s.SiteId == site.Id)) ?? throw new ApiError(404, "no such schedule");

    /// <summary>One of the site's own schedules (the default ones cannot be changed).</summary>
    static ScheduleRec Own(Store store, UserRec u, Guid siteId, Guid id)
    {
        var site = store.Site(siteId, u);
        var schedule = Visible(store, site, id);
        return schedule.IsDefault ? throw new ApiError(400, "a default schedule cannot be changed") : schedule;
    }
}
