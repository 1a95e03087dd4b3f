// Stand-in for TorreVia's cloud: the state it keeps (in memory), the reference data it owns, seeded at
// start, and the JSON shapes the app reads (PascalCase, lists never null, ids as lowercase GUIDs).
namespace TorreVia.Cloud;

public class UserRec
{
    public string Id, Email, FirstName, LastName, Phone, Country, VoicePin = "";
    public bool TermsAccepted, AgreedToMarketing, AgreedToThirdPartyMarketing, AgreedToLogging;
    public int IsActive = 1; // 1 active, 0 blocked (an administrator's doing: the /test/users/status hook)
    public DateTime? LastAppLogin;
    public Dictionary<string, string> PushRegistrations = new(); // registration id -> push handle
    public string FullName => $"{FirstName} {LastName}";
}

public class SiteRec
{
    public Guid Id;
    public string Name;
    public int TimeZoneId;
    public double? Latitude, Longitude;
    public DateTime CreatedOn;
    public Dictionary<string, string> Members = new(); // user id -> "Primary" | "Secondary"
    public string Primary => Members.First(m => m.Value == "Primary").Key;
}

public class InviteRec { public Guid Id, SiteId; public string InviterId, Email, NotificationId; }

public class ZoneRec
{
    public Guid Id, SiteId, ScheduleId = Store.DefaultComfort;
    public string ZoneName, Icon, IconColor;
    public int? PredefinedZoneId;
    public short CurrentMode, ComfortTemp = 21, EcoTemp = 18, LockStatus;
    public DateTime? OverrideDateTo;
}

public class ApplianceRec
{
    public string Id, SecurityCode, BLEIdentifier, ProductModelName, SerialNumber, FirmwareVersion, FriendlyName;
    public Guid? SiteId, ZoneId;
    public DateTime? InstallationDate;
    public bool Online;
}

public class ScheduleRec
{
    public Guid Id;
    public Guid? SiteId;
    public string ScheduleName, ScheduleDescription;
    public bool IsDefault;
    public List<PeriodRec> Periods = new();
}

public record PeriodRec(short DayOfWeek, short StartTime, short Mode);

public class NotificationRec
{
    public string Id = Guid.NewGuid().ToString(), RecipientId, SenderId, NType, NSubtype, Title, Content;
    public Guid? SiteId;
    public DateTime CreatedOn = DateTime.UtcNow;
    public bool IsRead;
}

public record TimezoneRec(string Id, string DisplayName, string TimeZone);
public record PredefinedZoneRec(int Id, string Name, int Order);

public class Store
{
    public static readonly Guid DefaultComfort = Guid.Parse("2c280cea-af96-4c0b-9974-5d13b3ec5138");
    public readonly Dictionary<string, UserRec> Users = new();
    public readonly List<SiteRec> SitesList = new();
    public readonly List<InviteRec> Invites = new();
    public readonly List<ZoneRec> ZonesList = new();
    public readonly List<ApplianceRec> Appliances = new();
    public readonly List<ScheduleRec> SchedulesList = new();
    public readonly List<NotificationRec> NotificationsList = new();
    public string MinAppVersion; // also set by the /test/minimum-app-version hook
    public readonly bool TermsAcceptedAtStart;

    public readonly List<TimezoneRec> Timezones =
    [
        new("4", "(UTC-08:00) Pacific Time (US & Canada)", "Pacific Standard Time"),
        new("10", "(UTC-07:00) Mountain Time (US & Canada)", "Mountain Standard Time"),
        new("20", "(UTC-06:00) Central Time (US & Canada)", "Central Standard Time"),
        new("35", "(UTC-05:00) Eastern Time (US & Canada)", "Eastern Standard Time"),
        new("46", "(UTC) Coordinated Universal Time", "UTC"),
        new("48", "(UTC+00:00) Dublin, Edinburgh, Lisbon, London", "GMT Standard Time"),
        new("49", "(UTC+00:00) Monrovia, Reykjavik", "Greenwich Standard Time"),
        new("50", "(UTC+01:00) Amsterdam, Berlin, Bern, Rome, Stockholm, Vienna", "W. Europe Standard Time"),
        new("51", "(UTC+01:00) Belgrade, Bratislava, Budapest, Ljubljana, Prague", "Central Europe Standard Time"),
        new("52", "(UTC+01:00) Brussels, Copenhagen, Madrid, Paris", "Romance Standard Time"),
        new("53", "(UTC+01:00) Sarajevo, Skopje, Warsaw, Zagreb", "Central European Standard Time"),
        new("60", "(UTC+02:00) Athens, Bucharest", "GTB Standard Time"),
        new("65", "(UTC+02:00) Helsinki, Kyiv, Riga, Sofia, Tallinn, Vilnius", "FLE Standard Time"),
        new("70", "(UTC+03:00) Moscow, St. Petersburg", "Russian Standard Time"),
        new("85", "(UTC+05:30) Chennai, Kolkata, Mumbai, New Delhi", "India Standard Time"),
        new("110", "(UTC+09:00) Osaka, Sapporo, Tokyo", "Tokyo Standard Time"),
        new("120", "(UTC+10:00) Canberra, Melbourne, Sydney", "AUS Eastern Standard Time"),
    ];

    public readonly List<PredefinedZoneRec> PredefinedZones =
    [
        new(1, "Living room", 1), new(2, "Kitchen", 2), new(3, "Bedroom", 3), new(4, "Bathroom", 4),
        new(5, "Dining room", 5), new(6, "Hallway", 6), new(7, "Office", 7), new(8, "Kids room", 8),
        new(9, "Guest room", 9), new(10, "Conservatory", 10),
    ];

    public Store(IConfiguration cfg)
    {
        MinAppVersion = cfg["TORREVIA_MIN_APP_VERSION"] ?? "0.0.0";
        TermsAcceptedAtStart = cfg.GetValue("TORREVIA_TERMS_ACCEPTED", false);
        // The heaters: the i-th of each comma-separated list (TORREVIA_HEATER_ID, _CODE, _BLE_NAME) belong together.
        string[] List(string key, string fallback) => (cfg[key] ?? fallback).Split(',').Select(v => v.Trim()).ToArray();
        string[] ids = List("TORREVIA_HEATER_ID", "0A1B2C3D4E5F,1F2E3D4C5B6A"), codes = List("TORREVIA_HEATER_CODE", "1234,5678"),
            names = List("TORREVIA_HEATER_BLE_NAME", "");
        foreach (var (id, i) in ids.Select((id, i) => (id.ToUpperInvariant(), i)))
            Appliances.Add(new ApplianceRec
            {
                Id = id, SecurityCode = (codes.ElementAtOrDefault(i) ?? codes[^1]).ToUpperInvariant(),
                BLEIdentifier = string.IsNullOrEmpty(names.ElementAtOrDefault(i)) ? "TV-" + id[^4..] : names[i],
                ProductModelName = cfg["TORREVIA_HEATER_MODEL"] ?? "TV-1500", SerialNumber = "SN" + id, FirmwareVersion = "2.1.0",
            });
        // The default schedules: one period a day from midnight, in comfort (2), away (0) and off (3).
        foreach (var (sid, name, mode) in new[] { (DefaultComfort, "24h Comfort", 2), (Guid.Parse("d29c9a5c-2de5-42bb-b977-ad8418d6317b"), "24h Away", 0), (Guid.Parse("95799c85-8ac6-4053-9c86-6c778af333d3"), "24h Off", 3) })
            SchedulesList.Add(new ScheduleRec { Id = sid, ScheduleName = name, ScheduleDescription = name, IsDefault = true, Periods = AllDays((short)mode) });
    }

    public static List<PeriodRec> AllDays(short mode) => Enumerable.Range(0, 7).Select(d => new PeriodRec((short)d, 0, mode)).ToList();

    // ---- look-ups that answer 403/404 as the app expects ----

    public SiteRec Site(Guid id, UserRec user)
    {
        var site = SitesList.FirstOrDefault(s => s.Id == id) ?? throw new ApiError(404, "no such site");
        return site.Members.ContainsKey(user.Id) ? site : throw new ApiError(403, "not a member of the site");
    }

    public ZoneRec Zone(Guid siteId, Guid zoneId, UserRec user)
    {
        Site(siteId, user);
        return ZonesList.FirstOrDefault(z => z.Id == zoneId && z.SiteId == siteId) ?? throw new ApiError(404, "no such zone");
    }

    public IEnumerable<SiteRec> SitesOf(UserRec user) => SitesList.Where(s => s.Members.ContainsKey(user.Id));

    public TimezoneRec Tz(int id) => Timezones.FirstOrDefault(t => t.Id == id.ToString()) ?? Timezones.First(t => t.Id == "48");

    public TimeZoneInfo TzInfo(SiteRec site)
    {
        try { return TimeZoneInfo.FindSystemTimeZoneById(Tz(site.TimeZoneId).TimeZone); }
        catch (Exception) { return TimeZoneInfo.Utc; }
    }

    public NotificationRec Notify(string recipientId, string senderId, Guid? siteId, string type, string subtype, string title, string content)
    {
        var n = new NotificationRec { RecipientId = recipientId, SenderId = senderId, SiteId = siteId, NType = type, NSubtype = subtype, Title = title, Content = content };
        NotificationsList.Add(n);
        return n;
    }

    // ---- the JSON shapes ----

    public object UserJson(UserRec u) => new
    {
        u.Id, u.FirstName, u.LastName, EmailAddress = u.Email, PhoneNumber = u.Phone, u.Country, u.IsActive,
        Group = new { Name = "Consumers", GroupType = new { Name = "Consumer" } },
        u.TermsAccepted, u.AgreedToMarketing, u.AgreedToLogging, NoDbRecord = false, u.VoicePin,
    };

    public object SiteJson(SiteRec s, UserRec u)
    {
        var tz = Tz(s.TimeZoneId);
        var appliances = Appliances.Where(a => a.SiteId == s.Id).ToList();
        int state = appliances.Count == 0 ? -2 : appliances.All(a => a.Online) ? 0 : appliances.Any(a => a.Online) ? 1 : 2;
        return new
        {
            s.Id, s.Name, s.TimeZoneId, Timezone = tz.DisplayName, TimeZoneName = tz.TimeZone, s.Latitude, s.Longitude,
            RoleName = s.Members[u.Id], PrimaryUserEmail = Users.GetValueOrDefault(s.Primary)?.Email,
            NumberOfZones = ZonesList.Count(z => z.SiteId == s.Id), ConnectionState = state,
        };
    }

    public object ApplianceJson(ApplianceRec a) => new
    {
        a.Id, a.ZoneId, ZoneName = ZoneName(ZonesList.FirstOrDefault(z => z.Id == a.ZoneId)), a.FriendlyName, a.SecurityCode,
        a.BLEIdentifier, a.ProductModelName, IsConnected = a.Online, a.InstallationDate, a.SerialNumber, a.FirmwareVersion,
        SeriesIdentifier = (string)null,
    };

    public string ZoneName(ZoneRec z) => z == null ? null : z.ZoneName ?? PredefinedZones.FirstOrDefault(p => p.Id == z.PredefinedZoneId)?.Name;

    public ScheduleRec ScheduleOf(ZoneRec z) =>
        SchedulesList.FirstOrDefault(s => s.Id == z.ScheduleId) ?? SchedulesList.First(s => s.Id == DefaultComfort);

    public object ScheduleJson(ScheduleRec s) => new
    {
        s.Id, s.SiteId, SiteName = SitesList.FirstOrDefault(x => x.Id == s.SiteId)?.Name, s.ScheduleName, s.ScheduleDescription,
        s.IsDefault, IsReadOnly = false,
        DirectSchedulePeriods = s.Periods.Select(p => new { ScheduleId = s.Id, p.DayOfWeek, p.StartTime, p.Mode }).ToList(),
    };

    public object ZoneJson(ZoneRec z)
    {
        var site = SitesList.First(s => s.Id == z.SiteId);
        ExpireOverride(z, site);
        var appliances = Appliances.Where(a => a.ZoneId == z.Id).Select(ApplianceJson).ToList();
        var until = z.CurrentMode is 2 or 5 or 8 or 13 ? null : z.OverrideDateTo ?? NextChangeUtc(site, ScheduleOf(z));
        var predefined = PredefinedZones.FirstOrDefault(p => p.Id == z.PredefinedZoneId);
        return new
        {
            z.Id, z.SiteId, ZoneName = ZoneName(z), z.Icon, z.IconColor, z.PredefinedZoneId, PredefinedZone = predefined,
            HasAppliances = appliances.Count > 0, NumberOfAppliances = appliances.Count,
            DirectZoneSetting = new
            {
                z.CurrentMode, z.OverrideDateTo, z.ComfortTemp, z.EcoTemp, z.LockStatus, IsApplianceChildLocked = z.LockStatus == 1,
                z.ScheduleId, DirectSchedule = ScheduleJson(ScheduleOf(z)),
                NextPeriodString = until == null ? "" : TimeZoneInfo.ConvertTimeFromUtc(until.Value, TzInfo(site)).ToString("HH:mm"),
            },
            DirectAppliances = appliances,
        };
    }

    // ---- modes and schedules in the site's local time ----

    /// <summary>A "now" (1, 4, 7, 12) or timed (3, 6, 9, 14) override ends at OverrideDateTo; then the zone follows its schedule (0).</summary>
    public void ExpireOverride(ZoneRec z, SiteRec site)
    {
        if (z.OverrideDateTo is { } to && to <= DateTime.UtcNow) { z.CurrentMode = 0; z.OverrideDateTo = null; }
    }

    /// <summary>Start (UTC) of the schedule's next period after now; periods are (day 0 = Monday, minutes after midnight).</summary>
    public DateTime? NextChangeUtc(SiteRec site, ScheduleRec schedule)
    {
        if (schedule.Periods.Count == 0) return null;
        var tz = TzInfo(site);
        var local = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, tz);
        local = new DateTime(local.Year, local.Month, local.Day, local.Hour, local.Minute, 0);
        int now = ((int)local.DayOfWeek + 6) % 7 * 1440 + local.Hour * 60 + local.Minute;
        var starts = schedule.Periods.Select(p => p.DayOfWeek * 1440 + p.StartTime).OrderBy(x => x).ToList();
        int next = starts.FirstOrDefault(x => x > now, starts[0] + 7 * 1440);
        var nextLocal = local.AddMinutes(next - now);
        while (tz.IsInvalidTime(nextLocal)) nextLocal = nextLocal.AddMinutes(30);
        return TimeZoneInfo.ConvertTimeToUtc(nextLocal, tz);
    }

    /// <summary>Sets a zone's mode; the answer of a command lists every appliance of the zones it reached.</summary>
    public void SetMode(ZoneRec z, SiteRec site, int mode, DateTime? overrideTo)
    {
        if (mode is < 0 or > 14 or 10 or 11) throw new ApiError(400, "unknown mode");
        z.CurrentMode = (short)mode;
        z.OverrideDateTo = mode switch
        {
            1 or 4 or 7 or 12 => NextChangeUtc(site, ScheduleOf(z)),
            3 or 6 or 9 or 14 => overrideTo ?? throw new ApiError(400, "a timed override needs OverrideDateTo"),
            _ => null,
        };
    }

    public object CommandResponse(Guid siteId, IEnumerable<ZoneRec> zones)
    {
        var ids = zones.Select(z => z.Id).ToHashSet();
        return new
        {
            SiteId = siteId, DatabaseUpdated = true,
            DirectApplianceCommandResults = Appliances.Where(a => a.ZoneId is { } id && ids.Contains(id))
                .Select(a => new { ApplianceId = a.Id, Result = a.Online ? "Success" : "ApplianceOffline", IsException = !a.Online }).ToList(),
        };
    }
}
