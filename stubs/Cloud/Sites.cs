// Stand-in for TorreVia's cloud: sites, their users and invitations (/api/DirectSite/...).
using System.Text.Json.Nodes;

namespace TorreVia.Cloud;

public static class Sites
{
    public static void Map(WebApplication app, Store store)
    {
        app.Get(store, "/api/DirectSite/GetUserSites", (u, _) => store.SitesOf(u).Select(s => store.SiteJson(s, u)).ToList());

        app.Post(store, "/api/DirectSite/CreateNewSite", (u, b) =>
        {
            var d = b?["SiteDetails"] ?? b;
            var name = d.Str("Name")?.Trim();
            if (string.IsNullOrEmpty(name)) throw new ApiError(400, "a site needs a name");
            // A retry after a lost answer gets the site the first attempt made.
            var site = (b.Int("RetryCount") ?? 0) > 0
                ? store.SitesOf(u).FirstOrDefault(s => s.Name == name && s.Members[u.Id] == "Primary" && s.CreatedOn > DateTime.UtcNow.AddMinutes(-5))
                : null;
            if (site == null)
            {
                site = new SiteRec { Id = Guid.NewGuid(), Name = name, TimeZoneId = int.Parse(store.Tz(d.Int("TimeZoneId") ?? 48).Id), Latitude = d.Dbl("Latitude"), Longitude = d.Dbl("Longitude"), CreatedOn = DateTime.UtcNow };
                site.Members[u.Id] = "Primary";
                store.SitesList.Add(site);
            }
            return store.SiteJson(site, u);
        });

        app.Post(store, "/api/DirectSite/UpdateSite", (u, b) =>
        {
            var site = store.Site(b.Guid("Id"), u);
            if (!string.IsNullOrWhiteSpace(b.Str("Name"))) site.Name = b.Str("Name").Trim();
            if (b.Int("TimeZoneId") is { } tz) site.TimeZoneId = int.Parse(store.Tz(tz).Id);
            if (b.Dbl("Latitude") is { } lat) site.Latitude = lat;
            if (b.Dbl("Longitude") is { } lon) site.Longitude = lon;
            return null;
        });

        app.Post(store, "/api/DirectSite/DeleteSite", (u, b) => { DeleteOrLeave(store, store.Site(b.Guid("Id"), u), u); return null; });

        app.Post(store, "/api/DirectSite/TransferOwnership", (u, b) =>
        {
            var site = store.Site(b.Guid("SiteId"), u);
            if (site.Members[u.Id] != "Primary") return 2;
            var to = b.Guid("ToUserId").ToString();
            if (to == u.Id || !site.Members.ContainsKey(to)) return 3;
            site.Members[u.Id] = "Secondary";
            site.Members[to] = "Primary";
            store.Notify(to, u.Id, site.Id, "General", "GeneralInfo", $"You now own {site.Name}", $"{u.FullName} made you the owner of {site.Name}.");
            return 1;
        });

        // Only shared sites are listed (the app shows "no users" for a site its owner alone is in).
        app.Get(store, "/api/DirectSite/GetAllUsersForSites", (u, _) => store.SitesOf(u)
            .Where(site => site.Members.Count > 1 || store.Invites.Any(i => i.SiteId == site.Id)).SelectMany(site =>
            site.Members.Select(m => store.Users.GetValueOrDefault(m.Key) is { } member
                    ? Row(site, member.Id, member.FirstName, member.LastName, member.FullName, member.Email, m.Value, false)
                    : null)
                .Where(r => r != null)
                .Concat(store.Invites.Where(i => i.SiteId == site.Id).Select(i => Row(site, null, null, null, i.Email, i.Email, "Secondary", true))))
            .ToList());

        app.Post(store, "/api/DirectSite/InviteUserToSite", (u, b) =>
        {
            var site = store.SitesList.FirstOrDefault(s => s.Id == b.Guid("SiteId"));
            var email = b.Str("EmailAddress")?.Trim().ToLowerInvariant();
            if (site == null || site.Members.GetValueOrDefault(u.Id) != "Primary" || string.IsNullOrEmpty(email) || !email.Contains('@')) return 0;
            if (email == u.Email.ToLowerInvariant()) return 4;
            var invitee = store.Users.Values.FirstOrDefault(x => x.Email.ToLowerInvariant() == email);
            if (invitee != null && site.Members.ContainsKey(invitee.Id)) return 3;
            if (store.Invites.Any(i => i.SiteId == site.Id && i.Email == email)) return 2;
            var invite = new InviteRec { Id = Guid.NewGuid(), SiteId = site.Id, InviterId = u.Id, Email = email };
            store.Invites.Add(invite);
            if (invitee != null) invite.NotificationId = InviteNotification(store, invite, invitee).Id;
            return 1;
        });

        app.Post(store, "/api/DirectSite/AcceptRejectInvitationToSite", (u, b) =>
        {
            var notificationId = b.Str("NotificationId") ?? b.Str("Id");
            var invite = store.Invites.FirstOrDefault(i => i.Id == b.Guid("InvitationId") || (notificationId != null && i.NotificationId == notificationId))
                ?? store.Invites.FirstOrDefault(i => i.SiteId == b.Guid("SiteId") && i.Email == u.Email.ToLowerInvariant());
            if (invite == null || invite.Email != u.Email.ToLowerInvariant()) return 0;
            var accepted = b.Bool("Accepted") || b.Bool("Accept") || b.Bool("IsAccepted") || b.Bool("Response") || b.Str("Response") == "1";
            var site = store.SitesList.First(s => s.Id == invite.SiteId);
            store.Invites.Remove(invite);
            store.NotificationsList.RemoveAll(n => n.Id == invite.NotificationId);
            if (accepted) site.Members.TryAdd(u.Id, "Secondary");
            var verb = accepted ? "accepted" : "declined";
            store.Notify(invite.InviterId, u.Id, site.Id, "UserInvitationResponse", accepted ? "SiteAccessInvitationAccepted" : "SiteAccessInvitationRejected",
                $"Invitation {verb}", $"{u.FullName} {verb} your invitation to {site.Name}.");
            return 1;
        });

        app.Post(store, "/api/DirectSite/RemoveUserFromSite", (u, b) => Remove(store, u, b));
        app.Post(store, "/api/DirectSite/RemoveUsersFromSites", (u, b) => b.Items().Count(row => Remove(store, u, row)));
    }

    static object Row(SiteRec site, string userId, string first, string last, string fullName, string email, string role, bool pending) => new
    {
        SiteId = site.Id, SiteName = site.Name, UserId = userId, FirstName = first, LastName = last, FullName = fullName,
        Email = email, EmailAddress = email, RoleName = role, IsPendingInvitation = pending,
    };

    public static NotificationRec InviteNotification(Store store, InviteRec invite, UserRec invitee)
    {
        var site = store.SitesList.First(s => s.Id == invite.SiteId);
        var inviter = store.Users.GetValueOrDefault(invite.InviterId);
        return store.Notify(invitee.Id, invite.InviterId, site.Id, "UserInvitation", "SiteAccessInvitation",
            $"Invitation to {site.Name}", $"{inviter?.FullName} invited you to {site.Name}.");
    }

    /// <summary>A member row or a pending invitation leaves the site: the owner removes anyone but the
    /// owner, a member removes only themself.</summary>
    static bool Remove(Store store, UserRec u, JsonNode row)
    {
        var site = store.SitesList.FirstOrDefault(s => s.Id == row.Guid("SiteId"));
        if (site == null || !site.Members.TryGetValue(u.Id, out var role)) return false;
        var userId = row.Str("UserId");
        if (row.Bool("IsPendingInvitation") || string.IsNullOrEmpty(userId))
        {
            var email = (row.Str("Email") ?? row.Str("EmailAddress"))?.ToLowerInvariant();
            var invite = role == "Primary" ? store.Invites.FirstOrDefault(i => i.SiteId == site.Id && i.Email == email) : null;
            if (invite == null) return false;
            store.Invites.Remove(invite);
            store.NotificationsList.RemoveAll(n => n.Id == invite.NotificationId);
            return true;
        }
        userId = userId.ToLowerInvariant();
        if (site.Members.GetValueOrDefault(userId) != "Secondary" || (role != "Primary" && userId != u.Id)) return false;
        site.Members.Remove(userId);
        if (userId != u.Id)
            store.Notify(userId, u.Id, site.Id, "General", "GeneralInfo", $"Access to {site.Name} removed", $"{u.FullName} removed your access to {site.Name}.");
        return true;
    }

    /// <summary>The owner deletes the site with its zones, schedules and invitations (its appliances go
    /// back to being unassigned); any other member only leaves it.</summary>
    public static void DeleteOrLeave(Store store, SiteRec site, UserRec u)
    {
        if (site.Members[u.Id] != "Primary") { site.Members.Remove(u.Id); return; }
        foreach (var member in site.Members.Keys.Where(m => m != u.Id))
            store.Notify(member, u.Id, null, "General", "GeneralInfo", $"{site.Name} deleted", $"{u.FullName} deleted the site {site.Name}.");
        foreach (var a in store.Appliances.Where(a => a.SiteId == site.Id)) Zones.Unassign(a);
        store.ZonesList.RemoveAll(z => z.SiteId == site.Id);
        store.SchedulesList.RemoveAll(s => s.SiteId == site.Id);
        var notes = store.Invites.Where(i => i.SiteId == site.Id).Select(i => i.NotificationId).ToHashSet();
        store.NotificationsList.RemoveAll(n => notes.Contains(n.Id));
        store.Invites.RemoveAll(i => i.SiteId == site.Id);
        store.SitesList.Remove(site);
    }
}
