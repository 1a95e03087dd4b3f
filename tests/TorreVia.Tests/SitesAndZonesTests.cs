// Sites and zones: one test per job, run through the app's own view models as the phone drives them,
// against the cloud stand-in; then the rules the jobs rest on (the 7 to 30 range, the override durations, the
// sort of zones, the names a site may take). Each test signs a new user in and makes what it starts from in the
// cloud through the app's own API client.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MobileControls.Models;
using MobileControls.Views;
using Syncfusion.XForms.Buttons;
using Prism.Ioc;
using TorreVia.Common.Constants;
using TorreVia.Interfaces;
using TorreVia.Model;
using TorreVia.ViewModels;
using TorreVia.Views;
using Xamarin.Forms;
using Xunit;
using Toasts = MobileControls.Android.MobileControls;

namespace TorreVia.Tests
{
    [Collection("app")]
    public class SitesAndZonesTests(AppFixture app)
    {
        /// <summary>
        /// Predefined zone ids as the cloud numbers them. Zones made from them take the cloud's
        /// names ("Kitchen", "Living room"), which the tests then look up by name; the sort test
        /// relies on Living room 1, Bedroom 3 and Office 7 coming in that order.
        /// </summary>
        const int LivingRoom = 1, Kitchen = 2, Bedroom = 3, Bathroom = 4, Office = 7;

        /// <summary>
        /// Resolved from the app's Prism container on every use, so the test calls go out with
        /// whatever session the app holds; after a second user signs in, they act as that user.
        /// </summary>
        static IApiService Api => Ui.App.Container.Resolve<IApiService>();
        /// <summary>
        /// The call runs on a pool thread and is blocked on with GetAwaiter().GetResult(), which
        /// rethrows the call's own exception rather than wrapping it in an AggregateException.
        /// </summary>
        static T Cloud<T>(Func<IApiService, Task<T>> call) => Task.Run(() => call(Api)).GetAwaiter().GetResult();
        static void Cloud(Func<IApiService, Task> call) => Task.Run(() => call(Api)).GetAwaiter().GetResult();
        /// <summary>
        /// Reads the zone again from the cloud by its site and id, so assertions see what was saved
        /// rather than the object the app holds.
        /// </summary>
        static DirectZone CloudZone(DirectZone z) => Cloud(a => a.GetZone(z.SiteId, z.Id));

        /// <summary>Waits, off the main thread, for what the app sent in the background to reach the cloud.</summary>
        static void Eventually(Func<bool> check, string what)
        {
            // The check runs before each deadline test and the loop sleeps 100 ms between tries,
            // so a 30 s wait makes about 300 checks; the failure message adds Ui.Describe() so a
            // timeout shows which screen the app was stuck on.
            for (var end = DateTime.UtcNow.AddSeconds(30); !check(); Thread.Sleep(100))
                if (DateTime.UtcNow > end) Assert.Fail("Waited 30 s for " + what + ". Screen: " + Ui.Describe());
        }

        /// <summary>
        /// Takes the sites tab by type from the main page's children rather than its selected tab,
        /// so this works whichever tab is open; the cast throws if that tab's BindingContext is
        /// another type.
        /// </summary>
        static SitesPageNewViewModel Overview => Ui.OnMain(() =>
            (SitesPageNewViewModel)Ui.Stack.OfType<MainPage>().Single().Children.First(p => p is SitesPageNew).BindingContext);

        /// <summary>Signs a new user in and makes a site (on UTC) with these predefined zones in the cloud; the overview
        /// shows it after a pull to refresh.</summary>
        static DirectSite UserWithSite(params int[] zones)
        {
            // The site is made through the API rather than the add-site screens, so each test
            // starts with zones and no setup screens to step through.
            SignIn(Ui.NewEmail("sites-a"));
            var site = AddSite("Home", zones);
            // Waits until the overview lists exactly as many zones as were asked for; a site made
            // with no zones waits for a count of 0.
            Refresh(zones.Length);
            return site;
        }

        /// <summary>Signs in and, as a new user does, leaves the welcome page for the sites tab.</summary>
        static void SignIn(string email)
        {
            Ui.SignIn(email);
            Ui.Until(() => Ui.Top is WelcomePage || Ui.Top is MainPage, "the welcome page or the main page");
            // The check runs on the main thread and NextCommand is tapped only when the welcome
            // page is on top, so the helper also works when the main page comes straight up.
            if (Ui.OnMain(() => Ui.Top is WelcomePage)) Ui.Tap(Ui.ViewModel<WelcomePageViewModel>().NextCommand);
            Ui.Until(() => Ui.Top is MainPage, "the sites tab");
        }

        static DirectSite AddSite(string name, params int[] zones)
        {
            // CreateSite returns the DirectSite whose Id later calls use; the site gets no
            // latitude or longitude here.
            var site = Cloud(a => a.CreateSite(new AddSiteRequest { SiteDetails = new AddEditDirectSite { Name = name, TimeZoneId = 46 } }));
            // Each predefined id adds one zone with no name of its own, so the cloud gives it the
            // predefined name.
            foreach (var z in zones) AddZone(site, z, null);
            return site;
        }

        /// <summary>
        /// Callers pass either a predefined id with a null name, or a null id with a name, as the
        /// sort test does to make named zones; every zone gets the same icon.
        /// </summary>
        static DirectZone AddZone(DirectSite site, int? predefined, string name) => Cloud(a => a.CreateZone(new AddZoneRequest
        { ZoneDetails = new AddEditDirectZone { SiteId = site.Id, PredefinedZoneId = predefined, ZoneName = name, Icon = "zones_room_24px" } }));

        static SitesPageNewViewModel Refresh(int zones)
        {
            // The view model is taken once so the wait polls the same instance the refresh
            // updates. Zones?.Count copes with a list that is still null before the first load.
            var overview = Overview;
            Ui.Tap(overview.RefreshDataCommand);
            Ui.Until(() => overview.SelectedSite != null && overview.Zones?.Count == zones, zones + " zones on the overview");
            return overview;
        }

        /// <summary>A heater the cloud knows, put in the zone through the API (the add-appliance job has its own tests).</summary>
        static DirectAppliance AddHeater(DirectZone zone, string id = "0A1B2C3D4E5F", string code = "1234")
        {
            // TakeOwnershipFromCurrentPrimaryUser lets the same default heater id be added again
            // in later tests. A second heater in one test needs another id and code, as the
            // overview test passes.
            var result = Cloud(a => a.AddAppliance(new AddApplianceRequest
            {
                Id = id, SecurityCode = code, SiteId = zone.SiteId, ZoneId = zone.Id,
                ApplianceFriendlyName = "Heater", TakeOwnershipFromCurrentPrimaryUser = true,
            }));
            // A ResultCode other than 1 fails the test here, before a later step can fail with a
            // less clear cause.
            Assert.Equal(1, result.ResultCode);
            return result.DirectAppliance;
        }

        static ZoneOverviewPageViewModel OpenZone(string name)
        {
            var overview = Overview;
            // The zone object passed to the command is the overview's own instance, found by name;
            // Single throws if no zone or two zones carry that name.
            Ui.Tap(overview.ZoneSelectedCommand, Ui.OnMain(() => overview.Zones.Single(z => z.ZoneName == name)));
            var zone = Ui.ViewModel<ZoneOverviewPageViewModel>();
            // The title matching the zone's name is taken as the sign that the zone page has
            // loaded that zone.
            Ui.Until(() => zone.PageTitle == name, "the zone page of " + name);
            return zone;
        }

        static void SkipInfoCards<T>()
        {
            // Waits for either the page whose view model is T or the info cards; typeof(T).Name
            // only names the wait in the failure message.
            Ui.Until(() => Ui.Top?.BindingContext is T || Ui.Top is InfoCardPage, typeof(T).Name);
            // The cards may be pushed over the page just after it shows.
            if (Ui.OnMain(() => Ui.Top is InfoCardPage) || Ui.TryUntil(() => Ui.Top is InfoCardPage, 2))
                Ui.Tap(Ui.ViewModel<InfoCardPageViewModel>().CloseCommand);
        }

        /// <summary>What a view shows: the texts of its visible labels and the files of its visible images, in order.</summary>
        static string[] Shown(Element view) => Ui.OnMain(() => Visible(view).Where(s => !string.IsNullOrEmpty(s)).ToArray());

        /// <summary>
        /// Walks the tree depth-first in logical-child order. A hidden element drops its whole
        /// subtree; a label yields its text and an image its file name, or null for a non-file
        /// source, which Shown then filters out. Any other element recurses into its logical
        /// children, so a label's or image's own children are never read.
        /// </summary>
        static IEnumerable<string> Visible(Element e) => e is VisualElement { IsVisible: false } ? Enumerable.Empty<string>()
            : e is Label label ? new[] { label.Text }
            : e is Image image ? new[] { (image.Source as FileImageSource)?.File }
            : ((IElementController)e).LogicalChildren.SelectMany(Visible);

        static SitesPageNew OverviewPage => Ui.OnMain(() => Ui.Stack.OfType<MainPage>().Single().Children.OfType<SitesPageNew>().Single());

        /// <summary>What the card of a zone shows on the overview, as its list builds the card.</summary>
        static string[] Card(string zone) => Shown(Ui.OnMain(() =>
        {
            // The ListView named "lstZones" is cast to ITemplatedItemsView<Cell> so the cells it
            // built can be reached; the card is the ViewCell bound to the zone with that name, and
            // Single fails if none or two match.
            var cells = ((ITemplatedItemsView<Cell>)OverviewPage.FindByName<ListView>("lstZones")).TemplatedItems;
            return Enumerable.Range(0, cells.Count).Select(i => (ViewCell)cells[i]).Single(c => ((DirectZone)c.BindingContext).ZoneName == zone).View;
        }));

        static void Pick(string item)
        {
            var menu = Ui.ViewModel<ContextDialogViewModel>();
            // The menu item is matched by its text, so callers pass the app's resource text, as
            // Text gives it.
            Ui.Tap(menu.ActionSelectedCommand, Ui.OnMain(() => menu.ContextDialogConfig.DialogItems.Single(i => i.Text == item)));
        }

        static CommonDialogConfig Dialog() => Ui.ViewModel<CommonDialogViewModel>().Config;

        static void Answer(string button)
        {
            var dialog = Ui.ViewModel<CommonDialogViewModel>();
            // The button is matched by its text; Single fails if the open dialog has no button
            // with that text.
            Ui.Tap(dialog.ButtonTappedCommand, Ui.OnMain(() => dialog.Config.Buttons.Single(b => b.ButtonText == button)));
        }

        /// <summary>Confirms the override dialog with a duration (0 continuous, 1 until the next change, 2 until a date).</summary>
        static DialogOverrideViewModel Override(int duration, DateTime? until = null)
        {
            var dialog = Ui.ViewModel<DialogOverrideViewModel>();
            // The duration goes to the command as a string, and the wait makes sure the view model
            // has taken it before a date is set or the choice confirmed.
            Ui.Tap(dialog.PeriodSelectedCommand, duration.ToString());
            Ui.Until(() => dialog.SelectedOverrideDuration == duration, "the duration");
            // Date and time of day are set separately from one DateTime, and only for an
            // until-a-date override; the other durations leave both fields as they were.
            if (until is DateTime end) Do(() => { dialog.SelectedDate = end.Date; dialog.SelectedTime = end.TimeOfDay; });
            Ui.Tap(dialog.ConfirmPeriodCommand);
            return dialog;
        }

        /// <summary>
        /// Wraps an action as a function returning true so it can run through Ui.OnMain, which
        /// takes a function.
        /// </summary>
        static void Do(Action action) => Ui.OnMain(() => { action(); return true; });

        /// <summary>The app's own text (its resources are internal to it).</summary>
        static string Text(string key) => (string)typeof(App).Assembly.GetType("TorreVia.Resx.LanguageResources").GetProperty(key, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(null);

        /// <summary>Whether the app toasted the message after the earlier count of toasts.</summary>
        static bool Toasted(string message, int after) => Toasts.Toasts.Skip(after).Any(t => t.Message == message);

        // ---------------------------------------------------------------- sites

        [Fact]
        public void The_overview_shows_the_selected_site_with_its_zones_and_their_state()
        {
            var site = UserWithSite(LivingRoom, Kitchen);
            var zones = Cloud(a => a.GetZonesForSite(site.Id));
            var kitchen = zones.Single(z => z.ZoneName == "Kitchen");
            AddHeater(kitchen);
            AddHeater(zones.Single(z => z.ZoneName == "Living room"), "1F2E3D4C5B6A", "5678");
            // The kitchen alone is put in constant eco, so the two zones differ in mode and their
            // cards can be told apart below.
            Cloud(a => a.ApplyZoneOverride(new ZoneOverrideRequest { SiteId = site.Id, ZoneId = kitchen.Id, Mode = (short)ApplianceMode.EcoConstant }));
            var overview = Refresh(2);
            Ui.Until(() => overview.AtLeastOneZoneHasAppliances, "the heaters on the overview");
            Do(() =>
            {
                Assert.Equal(site.Id, overview.SelectedSite.Id);
                Assert.True(overview.ShowSiteOverview && !overview.HasNoZones && !overview.HasNoSites);
                // New zones are expected to start with a comfort temperature of 21; later tests
                // rely on this default as well.
                Assert.All(overview.Zones, z => Assert.Equal(21, z.DirectZoneSetting.ComfortTemp));
            });
            // Skip(2) passes over the card's first two strings; the eco mode icon, label, 18° set
            // point, override icon and "Continuous" text must then follow in that order, with
            // nothing after them.
            Assert.Equal(new[] { "mode_eco_18px", "Eco", "18°", "override_18px", Text("Continuous") }, Card("Kitchen").Skip(2));
            Assert.Equal(new[] { "mode_comfort_18px", "Comfort", "21°", "schedule_18px" }, Card("Living room").Skip(2).Take(4));
            var shown = Shown(OverviewPage);
            // With the zones in different modes, the overview is expected to offer the switch-mode
            // row and no current-mode heading, the reverse of the whole-site override test below.
            Assert.Contains(Text("SwitchMode"), shown);
            Assert.DoesNotContain(Text("CurrentModeUppercase"), shown);
        }

        [Fact]
        public void Switching_site_shows_the_other_sites_zones()
        {
            UserWithSite(LivingRoom);
            // With a single site the drop-down arrow is hidden; it is expected to appear once a
            // second site exists.
            Assert.DoesNotContain("arrow_drop_down_24px", Shown(OverviewPage));
            var farm = AddSite("Farm", Kitchen, Office);
            // The refresh keeps "Home" selected, so the overview still shows its one zone while
            // the farm becomes the second site.
            var overview = Refresh(1);
            Ui.Until(() => overview.HasMoreThanOneSite, "a second site");
            Assert.Contains("arrow_drop_down_24px", Shown(OverviewPage));
            Ui.Tap(overview.SwitchSiteCommand);
            var select = Ui.ViewModel<SelectSiteViewModel>();
            // The site picker lists only the site not selected, so it is expected to hold the farm
            // alone.
            Ui.Until(() => select.Sites?.Count == 1, "the other site in the list");
            Ui.Tap(select.SiteSelectedCommand, Ui.OnMain(() => select.Sites.Single()));
            Ui.Until(() => overview.SelectedSite?.Id == farm.Id && overview.Zones?.Count == 2, "the farm's zones");
            // Kitchen is expected before Office, in the predefined order the sort rule test
            // covers.
            Assert.Equal(new[] { "Kitchen", "Office" }, Ui.OnMain(() => overview.Zones.Select(z => z.ZoneName).ToArray()));
        }

        [Fact]
        public void A_site_created_from_the_plus_menu_gets_its_time_zone_and_location_and_opens_from_its_success_page()
        {
            UserWithSite(LivingRoom);
            Ui.Tap(Overview.AddProductZoneCommand, true);
            Pick(Text("CreateNewSite"));
            SkipInfoCards<AddEditSiteViewModel>();
            var name = Ui.ViewModel<AddEditSiteViewModel>();
            Do(() => name.SiteDetails.Name = "Beach");
            Ui.Tap(name.NextCommand);
            var zones = Ui.ViewModel<TimeZonePickerViewModel>();
            Ui.Until(() => zones.ListItems?.Count > 0, "the time zones");
            Ui.Tap(zones.TimeZoneSelectedCommand, Ui.OnMain(() => zones.ListItems.First(z => z.TimeZone == "Romance Standard Time")));
            // "OK" keeps a location with the time zone; the skip test below passes "Skip" to the
            // same command and gets none.
            Ui.Tap(zones.OKCommand, "OK");
            Ui.Tap(Ui.ViewModel<AddSiteSuccessViewModel>().CloseCommand);
            var overview = Overview;
            // Closing the success page is expected to select the new site, which has no zones yet.
            Ui.Until(() => overview.SelectedSite?.Name == "Beach" && overview.HasNoZones, "the new site on the overview");
            var beach = Cloud(a => a.GetSites()).Single(s => s.Name == "Beach");
            // The test expects exactly this time zone id, latitude and longitude to be stored for
            // the site made with "Romance Standard Time".
            Assert.Equal((52, 51.5, -0.12), (beach.TimeZoneId, beach.Latitude, beach.Longitude));
        }

        [Fact]
        public void Skipping_the_location_creates_the_site_with_no_position()
        {
            UserWithSite(LivingRoom);
            Ui.Tap(Overview.OpenAddSiteCommand);
            SkipInfoCards<AddEditSiteViewModel>();
            var name = Ui.ViewModel<AddEditSiteViewModel>();
            Do(() => name.SiteDetails.Name = "Barn");
            Ui.Tap(name.NextCommand);
            var zones = Ui.ViewModel<TimeZonePickerViewModel>();
            Ui.Until(() => zones.ListItems?.Count > 0, "the time zones");
            Ui.Tap(zones.OKCommand, "Skip");
            Ui.ViewModel<AddSiteSuccessViewModel>();
            var barn = Cloud(a => a.GetSites()).Single(s => s.Name == "Barn");
            // Skipping is expected to leave both coordinates null in the cloud.
            Assert.Equal((null, null), (barn.Latitude, barn.Longitude));
        }

        [Fact]
        public void The_plus_menu_offers_product_zone_invitation_and_site_and_opens_the_new_zone_screen()
        {
            var site = UserWithSite(LivingRoom);
            Ui.Tap(Overview.AddProductZoneCommand, true);
            var menu = Ui.ViewModel<ContextDialogViewModel>();
            // The plus menu is expected to offer exactly these four items, in this order.
            Assert.Equal(new[] { Text("SetUpProduct"), Text("CreateNewZone"), Text("InviteSiteMembers"), Text("CreateNewSite") },
                Ui.OnMain(() => menu.ContextDialogConfig.DialogItems.Select(i => i.Text).ToArray()));
            Pick(Text("CreateNewZone"));
            SkipInfoCards<AddZoneViewModel>();
            var add = Ui.ViewModel<AddZoneViewModel>();
            // "Living room" is already used on the site, so the picker is expected to offer 9
            // predefined names.
            Ui.Until(() => add.PredefinedZones?.Count == 9, "the unused predefined zones");
            Assert.Equal(site.Id, Ui.OnMain(() => add.ZoneDetails.SiteId));
        }

        [Fact]
        public void The_site_settings_hub_opens_on_the_selected_site_for_its_owner()
        {
            var site = UserWithSite(LivingRoom);
            Ui.Tap(Overview.OpenSiteSettingsCommand);
            var settings = Ui.ViewModel<SiteSettingsPageViewModel>();
            // The user who made the site is expected to be its primary user, so the hub opens with
            // owner rights.
            Ui.Until(() => settings.SelectedSite?.Id == site.Id && settings.IsPrimaryUser, "the owner's site settings");
        }

        [Fact]
        public void Renaming_a_site_saves_the_name_and_shows_it_on_its_details()
        {
            var site = UserWithSite(LivingRoom);
            Ui.Tap(Overview.OpenSiteSettingsCommand);
            Ui.Tap(Ui.ViewModel<SiteSettingsPageViewModel>().NavigateToSiteDetailsCommand);
            var details = Ui.ViewModel<SiteDetailsPageViewModel>();
            Ui.Tap(details.NavigateToEditNameCommand);
            var edit = Ui.ViewModel<AddEditSiteViewModel>();
            Do(() => edit.SiteDetails.Name = "Cabin");
            Ui.Tap(edit.NextCommand);
            // Saving returns to the same details view model, which is expected to show the new
            // name before the cloud is checked.
            Ui.Until(() => Ui.Top?.BindingContext == details && details.SelectedSite?.Name == "Cabin", "the new name on the site details");
            Assert.Equal("Cabin", Cloud(a => a.GetSites()).Single(s => s.Id == site.Id).Name);
        }

        [Fact]
        public void Changing_a_sites_time_zone_saves_it()
        {
            var site = UserWithSite(LivingRoom);
            Ui.Tap(Overview.OpenSiteSettingsCommand);
            Ui.Tap(Ui.ViewModel<SiteSettingsPageViewModel>().NavigateToSiteDetailsCommand);
            var details = Ui.ViewModel<SiteDetailsPageViewModel>();
            Ui.Tap(details.NavigateToEditTimeZoneNameCommand);
            var zones = Ui.ViewModel<TimeZonePickerViewModel>();
            Ui.Until(() => zones.ListItems?.Count > 0, "the time zones");
            Ui.Tap(zones.TimeZoneSelectedCommand, Ui.OnMain(() => zones.ListItems.First(z => z.TimeZone == "Tokyo Standard Time")));
            Ui.Tap(zones.OKCommand, "OK");
            // The test expects "Tokyo Standard Time" to be saved as time zone id 110, first on the
            // details page and then in the cloud.
            Ui.Until(() => Ui.Top?.BindingContext == details && details.SelectedSite?.TimeZoneId == 110, "the new time zone on the site details");
            Assert.Equal(110, Cloud(a => a.GetSites()).Single(s => s.Id == site.Id).TimeZoneId);
        }

        [Fact]
        public void The_zone_list_of_a_site_shows_each_zone()
        {
            UserWithSite(Kitchen, LivingRoom);
            Ui.Tap(Overview.OpenSiteSettingsCommand);
            Ui.Tap(Ui.ViewModel<SiteSettingsPageViewModel>().NavigateToZonesListCommand);
            var list = Ui.ViewModel<ZoneListPageViewModel>();
            Ui.Until(() => list.Zones?.Count == 2 && !list.HasNoZones, "the zone list");
            // The names are sorted before comparing, so the check doesn't depend on the order the
            // list shows them in.
            Assert.Equal(new[] { "Kitchen", "Living room" }, Ui.OnMain(() => list.Zones.Select(z => z.ZoneName).OrderBy(n => n).ToArray()));
        }

        [Fact]
        public void The_owner_deletes_a_site_and_a_member_leaves_one_shared_with_them()
        {
            var site = UserWithSite(LivingRoom);
            var farm = AddSite("Farm");
            var member = Ui.NewEmail("sites-b");
            // Returns 1 when the cloud accepts the invitation; the member is only signed in later.
            Assert.Equal(1, Cloud(a => a.InviteUserToSite(new DirectSiteInvitation { SiteId = farm.Id, EmailAddress = member })));
            Ui.Tap(Overview.OpenSiteSettingsCommand);
            Ui.Tap(Ui.ViewModel<SiteSettingsPageViewModel>().DeleteSiteCommand);
            // The owner's dialog text differs from a member's, which the second half of the test
            // checks.
            Assert.Equal(Text("DeleteSiteDetail"), Dialog().ContentText);
            Answer(Text("YesDelete"));
            // Deleting the selected "Home" is expected to move the overview to the farm, the only
            // site left.
            Ui.Until(() => Overview.SelectedSite?.Id == farm.Id, "the overview on the remaining site");
            Assert.Equal(new[] { farm.Id }, Cloud(a => a.GetSites()).Select(s => s.Id));

            SignIn(member);
            // The member accepts through the API under their own session, since SignIn has just
            // switched users.
            Assert.Equal(1, Cloud(a => a.RespondToSiteInvite(new DirectSiteInvitationResponse { SiteId = farm.Id, Accepted = true })));
            // The farm was made with no zones, so the refresh waits for 0.
            Refresh(0);
            Ui.Tap(Overview.OpenSiteSettingsCommand);
            Ui.Tap(Ui.ViewModel<SiteSettingsPageViewModel>().DeleteSiteCommand);
            Assert.Equal(Text("DeleteSiteDetailSecondary"), Dialog().ContentText);
            Answer(Text("YesDelete"));
            Ui.Until(() => Overview.HasNoSites, "no site left for the member");
            // For a member, deleting is expected to remove the site only from their own list.
            Assert.Empty(Cloud(a => a.GetSites()));
        }

        [Fact]
        public void Overriding_a_whole_site_reaches_every_zone_and_auto_sends_it_back_to_its_schedule()
        {
            var site = UserWithSite(LivingRoom, Kitchen);
            // One heater in any zone is enough for the overview to show the switch-mode row.
            AddHeater(Cloud(a => a.GetZonesForSite(site.Id)).First());
            var overview = Refresh(2);
            Ui.Until(() => overview.AtLeastOneZoneHasAppliances, "the switch mode row");
            // As in the mode table below, "3" is comfort; "1" sends zones back to their schedule,
            // Timer in the cloud.
            Ui.Tap(overview.OpenOverridePopupCommand, "3");
            Override(0);
            Ui.Until(() => overview.Zones.All(z => z.DirectZoneSetting.CurrentMode == (short)ApplianceMode.ComfortConstant), "comfort on every tile");
            Ui.Until(() => overview.AllZonesInSameMode, "the site's mode");
            var shown = Shown(OverviewPage);
            // The current-mode heading appears once all zones share a mode, and the label after it
            // is expected to name that mode.
            Assert.Equal(Text("comfort"), shown[Array.IndexOf(shown, Text("CurrentModeUppercase")) + 1]);
            Eventually(() => Cloud(a => a.GetZonesForSite(site.Id)).All(z => z.DirectZoneSetting.CurrentMode == (short)ApplianceMode.ComfortConstant), "comfort in the cloud");
            Ui.Tap(overview.OpenOverridePopupCommand, "1");
            Eventually(() => Cloud(a => a.GetZonesForSite(site.Id)).All(z => z.DirectZoneSetting.CurrentMode == (short)ApplianceMode.Timer), "the schedule in the cloud");
        }

        // ---------------------------------------------------------------- zones: controlling heat

        [Fact]
        public void Opening_a_zone_shows_its_set_point_and_schedule()
        {
            UserWithSite(Kitchen);
            var zone = OpenZone("Kitchen");
            Do(() =>
            {
                Assert.Equal(21, zone.CurrentModeTemp);
                Assert.Equal(21, zone.TemperatureList[zone.SelectedTemperatureIndex]);
                Assert.True(zone.InComfortMode && zone.DisplayScheduleDetails && !zone.DisplayOverrideDetails && !zone.DisplayModeImage);
                Assert.Equal(Text("ComfortTemperature"), zone.PageSubtitle);
            });
            Assert.Contains("+", Shown(Ui.Top));
            Cloud(a => a.UpdateZoneComfortTemperature(new UpdateZoneTempRequest { SiteId = zone.SelectedZone.SiteId, ZoneId = zone.SelectedZone.Id, NewTemperature = 23 }));
            // The comfort temperature was changed behind the app, so the page's pull-to-refresh
            // control is pulled on the main thread to make the page load it again.
            Do(() => Ui.Top.FindByName<Syncfusion.SfPullToRefresh.XForms.SfPullToRefresh>("pullToRefresh").Pull());
            // Both the shown temperature and the selected entry of the temperature list must reach
            // 23.
            Ui.Until(() => zone.CurrentModeTemp == 23 && zone.TemperatureList[zone.SelectedTemperatureIndex] == 23, "the cloud's 23 degrees after a pull");
        }

        [Fact]
        public void A_zone_overridden_from_the_overview_takes_the_mode_and_duration_picked_and_auto_ends_it()
        {
            UserWithSite(Kitchen, Office);
            var overview = Overview;
            var office = Ui.OnMain(() => overview.Zones.Single(z => z.ZoneName == "Office"));
            // This command takes the zone's id and opens the dialog on the mode buttons, without
            // the confirm button until a mode is chosen.
            Ui.Tap(overview.OpenNowOverridePopupCommand, office.Id);
            var dialog = Ui.ViewModel<DialogOverrideViewModel>();
            Ui.Until(() => dialog.ModeSelectionVisible, "the mode buttons");
            Assert.DoesNotContain(Text("ConfirmPeriod"), Shown(Ui.Top));
            Ui.Tap(dialog.SelectModeCommand, "2");
            Ui.Until(() => !dialog.ModeSelectionVisible, "the durations");
            Assert.Contains(Text("ConfirmPeriod"), Shown(Ui.Top));
            Override(1);
            Eventually(() => CloudZone(office).DirectZoneSetting.CurrentMode == (short)ApplianceMode.EcoNow, "eco until the next change");
            // Only the office is overridden, so the kitchen is expected to stay on its schedule.
            Assert.Equal((short)ApplianceMode.Timer, Cloud(a => a.GetZonesForSite(office.SiteId)).Single(z => z.ZoneName == "Kitchen").DirectZoneSetting.CurrentMode);
            Ui.Tap(overview.OpenNowOverridePopupCommand, office.Id);
            // Choosing "1" on the mode buttons sends the zone back to its schedule without asking
            // for a duration.
            Ui.Tap(Ui.ViewModel<DialogOverrideViewModel>().SelectModeCommand, "1");
            Eventually(() => CloudZone(office).DirectZoneSetting.CurrentMode == (short)ApplianceMode.Timer, "the schedule again");
        }

        [Fact]
        public void A_zone_overridden_from_its_page_shows_the_override_and_auto_sends_it_back()
        {
            UserWithSite(Kitchen);
            var zone = OpenZone("Kitchen");
            Ui.Tap(zone.OpenOverridePopupCommand, "4");
            var until = DateTime.UtcNow.AddDays(2);
            Override(2, until);
            Ui.Until(() => zone.DisplayOverrideDetails && zone.DisplayModeImage, "the away override on the zone page");
            Eventually(() => CloudZone(zone.SelectedZone).DirectZoneSetting.CurrentMode == (short)ApplianceMode.AwayTimed, "away until a date");
            // The expected end drops the seconds and fractions of until, so the saved end is
            // expected to keep the date, hour and minute only.
            Assert.Equal(until.Date.AddHours(until.Hour).AddMinutes(until.Minute), CloudZone(zone.SelectedZone).DirectZoneSetting.OverrideDateTo?.ToUniversalTime());
            Ui.Tap(zone.OpenOverridePopupCommand, "1");
            Ui.Until(() => zone.DisplayScheduleDetails && !zone.DisplayOverrideDetails, "the schedule on the zone page");
            Eventually(() => CloudZone(zone.SelectedZone).DirectZoneSetting.CurrentMode == (short)ApplianceMode.Timer, "the schedule in the cloud");
        }

        [Fact]
        public void The_end_of_a_timed_override_is_no_longer_shown_once_the_zone_is_overridden_until_the_next_change()
        {
            UserWithSite(Kitchen);
            var zone = OpenZone("Kitchen");
            Ui.Tap(zone.OpenOverridePopupCommand, "3");
            // The site is on UTC, so an end of tomorrow at 11:30 UTC is expected to read 11:30 in
            // the zone's next-period text.
            Override(2, DateTime.UtcNow.Date.AddDays(1).AddHours(11).AddMinutes(30));
            Ui.Until(() => zone.SelectedZone.DirectZoneSetting.CurrentMode == (short)ApplianceMode.ComfortTimed, "comfort until tomorrow 11:30");
            var end = Ui.OnMain(() => zone.SelectedZone.DirectZoneSetting.NextPeriodString);
            Assert.Contains("11:30", end);
            // The zone page is expected to show the same end text the zone's setting gives.
            Ui.Until(() => zone.UntilNextModeChangeString.Contains(end), "the end on the zone page");
            Ui.Tap(zone.OpenOverridePopupCommand, "3");
            Override(1);
            Ui.Until(() => zone.SelectedZone.DirectZoneSetting.CurrentMode == (short)ApplianceMode.ComfortNow, "comfort until the next change");
            // Once the override lasts until the next change, the earlier end must be gone from the
            // zone page and, below, from the overview's tile.
            Assert.DoesNotContain(end, Ui.OnMain(() => zone.UntilNextModeChangeString));
            Ui.Tap(zone.BackCommand);
            var overview = Overview;
            Ui.Until(() => Ui.Top is MainPage && overview.Zones.Single().DirectZoneSetting.CurrentMode == (short)ApplianceMode.ComfortNow, "the overview");
            Assert.DoesNotContain(end, Ui.OnMain(() => overview.Zones.Single().DirectZoneSetting.UntilNextModeChangeString));
        }

        [Fact]
        public void A_timed_override_ends_at_the_time_picked_in_the_sites_own_time_zone()
        {
            SignIn(Ui.NewEmail("sites-tokyo"));
            var site = Cloud(a => a.CreateSite(new AddSiteRequest { SiteDetails = new AddEditDirectSite { Name = "Tokyo", TimeZoneId = 110 } }));
            AddZone(site, Kitchen, null);
            Refresh(1);
            var zone = OpenZone("Kitchen");
            // The test takes the site's offset as nine hours ahead of UTC and picks an end three
            // hours ahead in site time, dropping seconds. For example, 10:15:40 UTC gives 22:15
            // site time.
            var local = DateTime.UtcNow.AddHours(9 + 3);
            local = new DateTime(local.Year, local.Month, local.Day, local.Hour, local.Minute, 0);
            Ui.Tap(zone.OpenOverridePopupCommand, "3");
            Override(2, local);
            Eventually(() => CloudZone(zone.SelectedZone).DirectZoneSetting.CurrentMode == (short)ApplianceMode.ComfortTimed, "comfort until a date");
            var setting = CloudZone(zone.SelectedZone).DirectZoneSetting;
            // The stored end goes back nine hours to UTC (22:15 becomes 13:15), while the
            // next-period text is expected to show the site's local 22:15.
            Assert.Equal(local.AddHours(-9), setting.OverrideDateTo?.ToUniversalTime());
            Assert.Contains(local.ToString("HH:mm"), setting.NextPeriodString);
        }

        [Fact]
        public void The_set_point_changes_with_plus_and_minus_and_by_typing()
        {
            UserWithSite(Kitchen);
            var zone = OpenZone("Kitchen");
            Ui.Tap(zone.IncreaseTemperatureCommand);
            Ui.Tap(zone.IncreaseTemperatureCommand);
            Ui.Tap(zone.DecreaseTemperatureCommand);
            // From the default 21, two steps up and one down leave 22; the cloud is polled because
            // the value is sent after the taps.
            Eventually(() => CloudZone(zone.SelectedZone).DirectZoneSetting.ComfortTemp == 22, "22 degrees after a second's pause");
            Ui.Tap(zone.EnterEditTempModeCommand);
            Ui.Tap(zone.NumberInputCommand, 1);
            Ui.Tap(zone.NumberInputCommand, 9);
            Ui.Tap(zone.TemperatureInputCommand);
            // Typing 1 then 9 and confirming gives 19 and is expected to leave edit mode.
            Ui.Until(() => !zone.InEditTempMode && zone.CurrentModeTemp == 19, "19 degrees typed");
            Eventually(() => CloudZone(zone.SelectedZone).DirectZoneSetting.ComfortTemp == 19, "19 degrees in the cloud");
        }

        [Fact]
        public void A_zone_in_away_shows_its_image_and_no_set_point_or_keypad_so_its_comfort_temperature_stays()
        {
            UserWithSite(Kitchen);
            var zone = OpenZone("Kitchen");
            // Edit mode is entered before the away override so the test can check that away hides
            // the keypad.
            Ui.Tap(zone.EnterEditTempModeCommand);
            Ui.Tap(zone.OpenOverridePopupCommand, "4");
            Override(0);
            Ui.Until(() => zone.DisplayModeImage && zone.SelectedZone.DirectZoneSetting.CurrentMode == (short)ApplianceMode.AwayConstant, "away on the zone page");
            var shown = Shown(Ui.Top);
            Assert.Contains("mode_away_24px", shown);
            Assert.DoesNotContain("+", shown);
            Assert.DoesNotContain("-", shown);
            // "5" would be shown by the keypad's digit button, so its absence shows the keypad is
            // hidden.
            Assert.DoesNotContain("5", shown);
            Eventually(() => CloudZone(zone.SelectedZone).DirectZoneSetting.CurrentMode == (short)ApplianceMode.AwayConstant, "away in the cloud");
            Ui.Tap(zone.NumberInputCommand, 2);
            Ui.Tap(zone.NumberInputCommand, 5);
            Ui.Tap(zone.TemperatureInputCommand);
            // TryUntil is false if the check never holds within 3 s, so typed digits in away must
            // leave the cloud's comfort temperature at 21.
            Assert.False(Ui.TryUntil(() => CloudZone(zone.SelectedZone).DirectZoneSetting.ComfortTemp != 21, 3), "the comfort temperature changed in away");
        }

        [Fact]
        public void The_comfort_and_eco_temperatures_are_set_on_their_own_page()
        {
            UserWithSite(Kitchen);
            var zone = OpenZone("Kitchen");
            Ui.Tap(zone.ZoneSettingsCommand);
            var settings = Ui.ViewModel<ZoneSettingsPageViewModel>();
            // Mode 0 sets comfort and mode 1 sets eco. Each value is typed as two digits: 24 gives
            // 2 then 4, 16 gives 1 then 6.
            foreach (var (mode, typed) in new[] { (0, 24), (1, 16) })
            {
                Ui.Tap(settings.SetZoneTemperatureCommand, mode);
                var page = Ui.ViewModel<SetZoneTemperaturePageViewModel>();
                Ui.Tap(page.NumberInputCommand, typed / 10);
                Ui.Tap(page.NumberInputCommand, typed % 10);
                Ui.Tap(page.TemperatureInputCommand);
                Ui.Until(() => Ui.Top?.BindingContext == settings, "the zone settings again");
            }
            var setting = CloudZone(zone.SelectedZone).DirectZoneSetting;
            Assert.Equal((24, 16), ((int)setting.ComfortTemp, (int)setting.EcoTemp));
        }

        [Fact]
        public void The_keypads_lock_and_unlock()
        {
            UserWithSite(Kitchen);
            var zone = OpenZone("Kitchen");
            // The command takes the wanted lock state; the cloud is expected to store it as
            // LockStatus 1 when locked and 0 when unlocked.
            Ui.Tap(zone.ToggleLockCommand, true);
            Ui.Until(() => zone.SelectedZone.DirectZoneSetting.IsApplianceChildLocked, "the lock on the zone page");
            Eventually(() => CloudZone(zone.SelectedZone).DirectZoneSetting.LockStatus == 1, "the lock in the cloud");
            Ui.Tap(zone.ToggleLockCommand, false);
            Eventually(() => CloudZone(zone.SelectedZone).DirectZoneSetting.LockStatus == 0, "the unlock in the cloud");
        }

        [Fact]
        public void A_zone_follows_the_schedule_picked_and_shows_it_on_todays_day()
        {
            UserWithSite(Kitchen);
            var zone = OpenZone("Kitchen");
            Ui.Tap(zone.ChangeScheduleCommand);
            var select = Ui.ViewModel<SelectScheduleViewModel>();
            var offId = Guid.Parse("95799c85-8ac6-4053-9c86-6c778af333d3"); // the cloud's default "24h Off"
            Ui.Until(() => select.Schedules?.Any(s => s.Id == offId) == true, "the default schedules");
            var off = Ui.OnMain(() => select.Schedules.Single(s => s.Id == offId));
            Ui.Tap(select.ScheduleSelectedCommand, off);
            Ui.Until(() => Ui.Top?.BindingContext == zone && zone.SelectedZone.DirectZoneSetting.ScheduleId == off.Id, "the zone on the new schedule");
            Assert.Equal(off.Id, CloudZone(zone.SelectedZone).DirectZoneSetting.ScheduleId);
            Ui.Tap(zone.OpenCurrentScheduleCommand);
            var details = Ui.ViewModel<ScheduleDetailsPageViewModel>();
            Ui.Until(() => details.DirectSchedule?.Id == off.Id, "the schedule's page");
            // DayOfWeek counts Sunday as 0, and (d + 6) % 7 moves Monday to 0 and Sunday to 6, so
            // Wednesday (3) gives 2; UtcNow is used because the site is on UTC.
            Assert.Equal(((int)DateTime.UtcNow.DayOfWeek + 6) % 7, Ui.OnMain(() => (int)details.SelectedDay));
        }

        // ---------------------------------------------------------------- zones: managing

        [Fact]
        public void A_zone_created_with_a_predefined_name_and_icon_joins_the_overview()
        {
            var site = UserWithSite(LivingRoom);
            Ui.Tap(Overview.AddProductZoneCommand, true);
            Pick(Text("CreateNewZone"));
            SkipInfoCards<AddZoneViewModel>();
            var add = Ui.ViewModel<AddZoneViewModel>();
            Ui.Until(() => add.PredefinedZones?.Any(p => p.Name == "Bedroom") == true, "the predefined zones");
            // "Living room" is already used on the site, so the picker must not offer it again.
            Assert.DoesNotContain(Ui.OnMain(() => add.PredefinedZones.ToList()), p => p.Name == "Living room");
            Ui.Tap(add.PredefinedZoneSelectedCommand, Ui.OnMain(() => add.PredefinedZones.Single(p => p.Name == "Bedroom")));
            Ui.Tap(add.IconSelectedCommand, "zones_bed_24px");
            // The toast count is taken before Next, so only the toast the creation raises can
            // satisfy the wait.
            var toasts = Toasts.Toasts.Count;
            Ui.Tap(add.NextCommand);
            Ui.Until(() => Overview.Zones?.Count == 2 && Toasted(Text("ZoneCreated"), toasts), "the new zone on the overview");
            // The new zone is found by its predefined id, so the check holds whatever order the
            // cloud returns the zones in.
            var bedroom = Cloud(a => a.GetZonesForSite(site.Id)).Single(z => z.PredefinedZoneId == Bedroom);
            Assert.Equal(("Bedroom", "zones_bed_24px"), (bedroom.ZoneName, bedroom.Icon));
        }

        [Fact]
        public void The_zone_settings_hub_opens_on_the_zone_with_its_products()
        {
            var site = UserWithSite(Kitchen, Office);
            AddHeater(Cloud(a => a.GetZonesForSite(site.Id)).Single(z => z.ZoneName == "Office"));
            Refresh(2);
            var zone = OpenZone("Kitchen");
            Ui.Tap(zone.ZoneSettingsCommand);
            var settings = Ui.ViewModel<ZoneSettingsPageViewModel>();
            // The heater is in the office, so the kitchen's settings are expected to offer
            // products from other zones while the kitchen has none.
            Ui.Until(() => settings.SelectedZone?.ZoneName == "Kitchen" && settings.OtherZonesHaveAppliances, "the settings of the kitchen");
            Assert.False(Ui.OnMain(() => settings.SelectedZone.HasAppliances));
        }

        [Fact]
        public void Renaming_a_zone_and_changing_its_icon_saves_both()
        {
            UserWithSite(Kitchen);
            var zone = OpenZone("Kitchen");
            Ui.Tap(zone.ZoneSettingsCommand);
            var settings = Ui.ViewModel<ZoneSettingsPageViewModel>();
            Ui.Tap(settings.RenameZoneCommand);
            var edit = Ui.ViewModel<AddZoneViewModel>();
            Ui.Until(() => edit.PredefinedZones?.Any(p => p.Name == "Bathroom") == true, "the predefined zones");
            Ui.Tap(edit.PredefinedZoneSelectedCommand, Ui.OnMain(() => edit.PredefinedZones.Single(p => p.Name == "Bathroom")));
            Ui.Tap(edit.IconSelectedCommand, "zones_bath_24px");
            Ui.Tap(edit.NextCommand);
            Ui.Until(() => Ui.Top?.BindingContext == settings && settings.SelectedZone.ZoneName == "Bathroom", "the new name on the zone settings");
            var saved = CloudZone(zone.SelectedZone);
            // Picking a predefined name is expected to save its predefined id along with the name
            // and icon.
            Assert.Equal(("Bathroom", Bathroom, "zones_bath_24px"), (saved.ZoneName, saved.PredefinedZoneId, saved.Icon));
        }

        [Fact]
        public void Deleting_a_zone_moves_its_products_to_the_zone_picked()
        {
            var site = UserWithSite(Kitchen, Office);
            var zones = Cloud(a => a.GetZonesForSite(site.Id));
            var heater = AddHeater(zones.Single(z => z.ZoneName == "Kitchen"));
            Refresh(2);
            Ui.Tap(OpenZone("Kitchen").ZoneSettingsCommand);
            Ui.Tap(Ui.ViewModel<ZoneSettingsPageViewModel>().DeleteZoneCommand);
            // Two dialogs follow each other: the first confirms the delete, the second chooses to
            // move the zone's products rather than dropping them.
            Answer(Text("DeleteZone"));
            Answer(Text("Move"));
            var select = Ui.ViewModel<SelectZoneViewModel>();
            // The zone being deleted isn't offered, so the picker is expected to hold only the
            // office.
            Ui.Until(() => select.Zones?.Count == 1, "the zone to move to");
            Ui.Tap(select.ZonePickedCommand, Ui.OnMain(() => select.Zones.Single()));
            // ZonePickedCommand marks the office and ZoneSelectedCommand confirms the choice; the
            // cloud is then polled for the delete.
            Ui.Tap(select.ZoneSelectedCommand);
            Eventually(() => Cloud(a => a.GetZonesForSite(site.Id)).Count == 1, "the kitchen deleted");
            Assert.Equal(heater.Id, Cloud(a => a.GetZonesForSite(site.Id)).Single().DirectAppliances.Single().Id);
            Ui.Until(() => Overview.Zones?.Count == 1, "one zone on the overview");
        }

        [Fact]
        public void Move_is_enabled_only_while_the_open_tab_has_a_choice_and_sends_nothing_without_one()
        {
            var site = UserWithSite(Kitchen, Office);
            var heater = AddHeater(Cloud(a => a.GetZonesForSite(site.Id)).Single(z => z.ZoneName == "Kitchen"));
            Refresh(2);
            Ui.Tap(OpenZone("Kitchen").ZoneSettingsCommand);
            Ui.Tap(Ui.ViewModel<ZoneSettingsPageViewModel>().DeleteZoneCommand);
            Answer(Text("DeleteZone"));
            Answer(Text("Move"));
            var select = Ui.ViewModel<SelectZoneViewModel>();
            Ui.Until(() => select.Zones?.Count == 1, "the zone to move to");
            // The move button is found by name so the test can press it directly with SendClicked
            // while nothing is chosen.
            var move = Ui.OnMain(() => Xamarin.Forms.NameScopeExtensions.FindByName<SfButton>(Ui.Top, "btnSelectZone"));
            foreach (var tab in new[] { ESelectOrCreateZone.CreateZone, ESelectOrCreateZone.MyZones })
            {
                Ui.Tap(select.SwitchSelectOrCreateZoneCommand, tab);
                Do(() => move.SendClicked());
                // With nothing chosen on either tab, a press must keep the picker on top for 2 s,
                // and the check below confirms the cloud still has both zones with the heater in
                // the kitchen.
                Assert.False(Ui.TryUntil(() => Ui.Top?.BindingContext != select, 2), "left the zone picker: " + Ui.Describe());
            }
            var kept = Cloud(a => a.GetZonesForSite(site.Id));
            Assert.Equal((2, "Kitchen"), (kept.Count, kept.Single(z => z.DirectAppliances.Any(a => a.Id == heater.Id)).ZoneName));
            Ui.Tap(select.ZonePickedCommand, Ui.OnMain(() => select.Zones.Single()));
            Assert.True(Ui.OnMain(() => move.IsEnabled));
            // On the create tab the move button is expected to stay disabled until a predefined
            // name is chosen there.
            Ui.Tap(select.SwitchSelectOrCreateZoneCommand, ESelectOrCreateZone.CreateZone);
            Assert.False(Ui.OnMain(() => move.IsEnabled));
            Ui.Until(() => select.PredefinedZones?.Any() == true, "the names offered");
            Ui.Tap(select.PredefinedZoneSelectedCommand, Ui.OnMain(() => select.PredefinedZones.First()));
            Assert.True(Ui.OnMain(() => move.IsEnabled));
            Ui.Tap(select.SwitchSelectOrCreateZoneCommand, ESelectOrCreateZone.MyZones);
            // Back on the first tab, the office chosen earlier is expected to still be chosen, so
            // the button stays enabled and the press moves the heater there.
            Assert.True(Ui.OnMain(() => move.IsEnabled), "the zone restored after a tab switch can't be picked");
            Do(() => move.SendClicked());
            Eventually(() => Cloud(a => a.GetZonesForSite(site.Id)).Any(z => z.ZoneName == "Office" && z.DirectAppliances.Any(a => a.Id == heater.Id)), "the heater moved to the office");
        }

        [Fact]
        public void Products_moved_out_of_a_zone_reach_the_zone_picked()
        {
            var site = UserWithSite(Kitchen, Office);
            var zones = Cloud(a => a.GetZonesForSite(site.Id));
            var heater = AddHeater(zones.Single(z => z.ZoneName == "Kitchen"));
            Refresh(2);
            Ui.Tap(OpenZone("Kitchen").ZoneSettingsCommand);
            Ui.Tap(Ui.ViewModel<ZoneSettingsPageViewModel>().MoveApplianceCommand);
            var move = Ui.ViewModel<MoveAppliancesPageViewModel>();
            Ui.Until(() => move.Appliances?.Count == 1, "the kitchen's heater");
            // The heater is marked first; SelectZoneCommand then opens the same zone picker the
            // delete flow uses.
            Ui.Tap(move.ApplianceSelectedCommand, Ui.OnMain(() => move.Appliances.Single()));
            Ui.Tap(move.SelectZoneCommand);
            var select = Ui.ViewModel<SelectZoneViewModel>();
            Ui.Until(() => select.Zones?.Count == 1, "the office to pick");
            Ui.Tap(select.ZonePickedCommand, Ui.OnMain(() => select.Zones.Single()));
            Ui.Tap(select.ZoneSelectedCommand);
            Eventually(() => Cloud(a => a.GetZonesForSite(site.Id)).Single(z => z.ZoneName == "Office").DirectAppliances.Any(a => a.Id == heater.Id), "the heater in the office");
        }

        [Fact]
        public void Products_imported_from_another_zone_move_into_this_one()
        {
            var site = UserWithSite(Kitchen, Office);
            var zones = Cloud(a => a.GetZonesForSite(site.Id));
            var heater = AddHeater(zones.Single(z => z.ZoneName == "Office"));
            Refresh(2);
            Ui.Tap(OpenZone("Kitchen").ZoneSettingsCommand);
            var settings = Ui.ViewModel<ZoneSettingsPageViewModel>();
            Ui.Until(() => settings.OtherZonesHaveAppliances, "the import offered");
            Ui.Tap(settings.ImportAppliancesCommand);
            var import = Ui.ViewModel<ImportAppliancesViewModel>();
            // The import list groups products by zone, so the heaters are flattened across zones;
            // only the office's heater is expected.
            Ui.Until(() => import.Zones?.SelectMany(z => z.DirectAppliances).Any() == true, "the office's heater");
            Ui.Tap(import.ApplianceSelectedCommand, Ui.OnMain(() => import.Zones.SelectMany(z => z.DirectAppliances).Single()));
            Ui.Tap(import.MoveAppliancesToZoneCommand);
            Eventually(() => Cloud(a => a.GetZonesForSite(site.Id)).Single(z => z.ZoneName == "Kitchen").DirectAppliances.Any(a => a.Id == heater.Id), "the heater in the kitchen");
        }

        // ---------------------------------------------------------------- rules

        [Fact]
        public void Zones_sort_by_their_predefined_order_then_name_with_named_zones_first()
        {
            SignIn(Ui.NewEmail("sites-a"));
            var site = AddSite("Home", Office, Bedroom);
            AddZone(site, null, "Attic");
            AddZone(site, LivingRoom, null);
            AddZone(site, null, "Annex");
            var overview = Refresh(5);
            // Zones with no predefined id come first, sorted by name (Annex, Attic), then
            // predefined zones by their id: Living room 1, Bedroom 3, Office 7.
            Assert.Equal(new[] { "Annex", "Attic", "Living room", "Bedroom", "Office" }, Ui.OnMain(() => overview.Zones.Select(z => z.ZoneName).ToArray()));
        }

        /// <summary>
        /// Both cases type two digits starting with 3, giving 35 and 31, each above the top of the
        /// range.
        /// </summary>
        [Theory]
        [InlineData(3, 5)]
        [InlineData(3, 1)]
        public void A_typed_set_point_outside_7_to_30_is_refused_with_the_range_message(int first, int second)
        {
            UserWithSite(Kitchen);
            var zone = OpenZone("Kitchen");
            Ui.Tap(zone.EnterEditTempModeCommand);
            var toasts = Toasts.Toasts.Count;
            Ui.Tap(zone.NumberInputCommand, first);
            Ui.Tap(zone.NumberInputCommand, second);
            // A refused entry is expected to reset the field to two placeholders; the toast holds
            // the range message filled with 7 and 30.
            Ui.Until(() => zone.TempTemperature == "__", "the entry cleared");
            Assert.True(Toasted(string.Format(Text("TemperatureRangeMessage"), 7, 30), toasts));
            Assert.Equal(21, CloudZone(zone.SelectedZone).DirectZoneSetting.ComfortTemp);
        }

        [Fact]
        public void Plus_stops_at_30_and_minus_at_7()
        {
            UserWithSite(Kitchen);
            var zone = OpenZone("Kitchen");
            // Twelve steps up from 21 would give 33 without a limit, so stopping at 30 shows the
            // cap; thirty steps down from 30 would give 0, so stopping at 7 shows the floor.
            for (int i = 0; i < 12; i++) Ui.Tap(zone.IncreaseTemperatureCommand);
            Assert.Equal(30, Ui.OnMain(() => zone.CurrentModeTemp));
            Eventually(() => CloudZone(zone.SelectedZone).DirectZoneSetting.ComfortTemp == 30, "30 degrees saved");
            for (int i = 0; i < 30; i++) Ui.Tap(zone.DecreaseTemperatureCommand);
            Assert.Equal(7, Ui.OnMain(() => zone.CurrentModeTemp));
            Eventually(() => CloudZone(zone.SelectedZone).DirectZoneSetting.ComfortTemp == 7, "7 degrees saved");
        }

        [Fact]
        public void Each_mode_and_duration_gives_its_own_override_and_a_past_end_is_refused()
        {
            UserWithSite(Kitchen);
            var zone = OpenZone("Kitchen");
            // The string is the mode's button in the dialog; the three modes after it are the ones
            // expected for continuous, until-the-next-change and until-a-date overrides.
            var expected = new[]
            {
                ("2", ApplianceMode.EcoConstant, ApplianceMode.EcoNow, ApplianceMode.EcoTimed),
                ("3", ApplianceMode.ComfortConstant, ApplianceMode.ComfortNow, ApplianceMode.ComfortTimed),
                ("4", ApplianceMode.AwayConstant, ApplianceMode.AwayNow, ApplianceMode.AwayTimed),
                ("5", ApplianceMode.ShutdownConstant, ApplianceMode.ShutdownNow, ApplianceMode.ShutdownTimed),
            };
            // Four buttons times three durations give twelve overrides, each applied to the same
            // zone and checked in the cloud before the next one starts.
            foreach (var (button, continuous, untilChange, untilDate) in expected)
                foreach (var (duration, mode) in new[] { (0, continuous), (1, untilChange), (2, untilDate) })
                {
                    Ui.Tap(zone.OpenOverridePopupCommand, button);
                    // Only the until-a-date duration needs an end, and three hours ahead keeps it
                    // in the future.
                    Override(duration, duration == 2 ? DateTime.UtcNow.AddHours(3) : null);
                    Ui.Until(() => Ui.Top?.BindingContext == zone, "the zone page");
                    Eventually(() => CloudZone(zone.SelectedZone).DirectZoneSetting.CurrentMode == (short)mode, mode.ToString());
                }
            Ui.Tap(zone.OpenOverridePopupCommand, "2");
            // An end 30 hours in the past is expected to be refused with the invalid-date dialog.
            Override(2, DateTime.UtcNow.AddHours(-30));
            Assert.Equal(Text("InvalidUntilDateTitle"), Dialog().TitleText);
        }

        [Fact]
        public void A_site_name_must_be_given_and_unused()
        {
            UserWithSite(Kitchen);
            Ui.Tap(Overview.OpenAddSiteCommand);
            SkipInfoCards<AddEditSiteViewModel>();
            var add = Ui.ViewModel<AddEditSiteViewModel>();
            Ui.Tap(add.NextCommand);
            // An empty name is expected to add an entry under "Name" in the details' errors and
            // keep the add-site page on top.
            Ui.Until(() => add.SiteDetails.Errors["Name"].Count > 0, "the name marked as missing");
            Assert.Same(add, Ui.OnMain(() => Ui.Top.BindingContext));
            // The test expects "home " to count as the existing "Home", so a name differing only
            // in case and a trailing space is refused as already used.
            Do(() => add.SiteDetails.Name = "home ");
            Ui.Tap(add.NextCommand);
            Assert.Equal(Text("SiteNameAlreadyExistsTitle"), Dialog().TitleText);
        }
    }
}
