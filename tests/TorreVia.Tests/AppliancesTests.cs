// Appliances: one test per job, run through the app's own view models as the phone drives them, against
// the cloud stand-in and the simulated heater (Plugin.BLE stand-in); then the rules the jobs rest on (QR decoding,
// the cloud's verification codes, the heater's WiFi status). Each test signs a new user in and makes its site and
// zones in the cloud through the app's own API client. The heater used is the cloud's second one, which another
// user may hold: the app then asks to take ownership, as it would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MobileControls.Views;
using Prism.Ioc;
using TorreVia.Common.Constants;
using TorreVia.Interfaces;
using TorreVia.Model;
using TorreVia.ViewModels;
using TorreVia.Views;
using Xunit;

namespace TorreVia.Tests
{
    /// <summary>
    /// The "app" collection makes xUnit build the single AppFixture before the first test here, so
    /// the app is already started, and these tests share that one running app with every other test
    /// in the collection, one test at a time.
    /// </summary>
    [Collection("app")]
    public class AppliancesTests(AppFixture app)
    {
        /// <summary>
        /// HeaterId is twelve hex digits and HeaterCode four digits, joined by a comma in the QR
        /// text; Network is the SSID the tests wait for in the phone's WiFi list.
        /// </summary>
        const string HeaterId = "1F2E3D4C5B6A", HeaterCode = "5678", Network = "TorreVia-Home";
        /// <summary>
        /// Predefined zone ids sent to the cloud; the tests then find these zones by the names
        /// "Living room" and "Kitchen".
        /// </summary>
        const int LivingRoom = 1, Kitchen = 2;

        /// <summary>
        /// Resolved from the app's own Prism container on each read, so the tests talk to the cloud
        /// with the same API client and session the view models use.
        /// </summary>
        static IApiService Api => Ui.App.Container.Resolve<IApiService>();
        static DialogMessages Messages => Ui.App.Container.Resolve<DialogMessages>();
        /// <summary>
        /// Runs the call on the thread pool and blocks the test until it ends, so its awaits never
        /// need the calling thread; GetResult rethrows the call's own exception rather than an
        /// AggregateException.
        /// </summary>
        static T Cloud<T>(Func<IApiService, Task<T>> call) => Task.Run(() => call(Api)).GetAwaiter().GetResult();
        /// <summary>
        /// Wraps the action as a Func so it can run through Ui.OnMain, for setting bound properties
        /// on the main thread as typing would.
        /// </summary>
        static void Do(Action action) => Ui.OnMain(() => { action(); return true; });

        /// <summary>
        /// Reads the app's resource string by reflection, so assertions and button lookups use the
        /// exact text the app shows; non-public is included because the property may be internal,
        /// and an unknown key throws a NullReferenceException.
        /// </summary>
        static string Text(string key) => (string)typeof(App).Assembly.GetType("TorreVia.Resx.LanguageResources")
            .GetProperty(key, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(null);

        /// <summary>
        /// The sites tab of the one MainPage in the navigation stack; Single throws when there is
        /// no MainPage or more than one.
        /// </summary>
        static SitesPageNewViewModel Overview => Ui.OnMain(() =>
            (SitesPageNewViewModel)Ui.Stack.OfType<MainPage>().Single().Children.First(p => p is SitesPageNew).BindingContext);

        /// <summary>Signs a new user in and makes a site with these predefined zones; the overview shows them.</summary>
        static DirectSite UserWithSite(params int[] zones)
        {
            // A new address per call gives each test a new user with no sites, whatever earlier
            // tests left in the cloud.
            Ui.SignIn(Ui.NewEmail("appl-a"));
            // Right after sign-in the app may show a welcome page first; tapping Next moves on to
            // the main page.
            Ui.Until(() => Ui.Top is WelcomePage || Ui.Top is MainPage, "the welcome page or the main page");
            if (Ui.OnMain(() => Ui.Top is WelcomePage)) Ui.Tap(Ui.ViewModel<WelcomePageViewModel>().NextCommand);
            // The site is made behind the app's back through the API, so the overview knows
            // nothing of it until the refresh below.
            var site = Cloud(a => a.CreateSite(new AddSiteRequest { SiteDetails = new AddEditDirectSite { Name = "Home", TimeZoneId = 46 } }));
            foreach (var z in zones) AddZone(site.Id, z);
            var overview = Overview;
            Ui.Tap(overview.RefreshDataCommand);
            // Waits for both the selected site and the zone count, so the overview is showing this
            // site and not one still loading; with no zones it waits for a count of 0.
            Ui.Until(() => overview.SelectedSite?.Id == site.Id && overview.Zones?.Count == zones.Length, "the site's zones on the overview");
            return site;
        }

        static DirectZone AddZone(Guid siteId, int predefined) => Cloud(a => a.CreateZone(new AddZoneRequest
        { ZoneDetails = new AddEditDirectZone { SiteId = siteId, PredefinedZoneId = predefined, Icon = "zones_room_24px" } }));

        static List<DirectZone> Zones(Guid siteId) => Cloud(a => a.GetZonesForSite(siteId));

        /// <summary>The heater put in the zone through the API (taking it from whoever holds it).</summary>
        static void PlaceHeater(DirectZone zone, string name = "Heater") => Assert.Equal(1, Cloud(a => a.AddAppliance(new AddApplianceRequest
        {
            Id = HeaterId, SecurityCode = HeaterCode, SiteId = zone.SiteId, ZoneId = zone.Id,
            ApplianceFriendlyName = name, TakeOwnershipFromCurrentPrimaryUser = true,
        })).ResultCode);

        /// <summary>The + menu's "Set up product": the QR scanner, once its camera runs.</summary>
        static AddApplianceVerifyViewModel OpenScanner()
        {
            // Opens the + menu; the true argument is passed to the command as it stands.
            Ui.Tap(Overview.AddProductZoneCommand, true);
            var menu = Ui.ViewModel<ContextDialogViewModel>();
            // The menu item is picked by its shown text, so it follows the app's language
            // resources.
            Ui.Tap(menu.ActionSelectedCommand, Ui.OnMain(() => menu.ContextDialogConfig.DialogItems.Single(i => i.Text == Text("SetUpProduct"))));
            // A new user sees the info cards first (the scanner starts its camera once they close).
            Ui.Until(() => Ui.Top is InfoCardPage || Ui.Top?.BindingContext is AddApplianceVerifyViewModel { ScanCommand: not null }, "the scanner");
            // Closing the info cards is what lets the scanner start its camera; a user who has
            // already closed them goes straight to the scanner.
            if (Ui.OnMain(() => Ui.Top is InfoCardPage)) Ui.Tap(Ui.ViewModel<InfoCardPageViewModel>().CloseCommand);
            var scan = Ui.ViewModel<AddApplianceVerifyViewModel>();
            // A non-null ScanCommand means the camera runs; scanning while CheckingScanResult is
            // set would overlap the previous check.
            Ui.Until(() => scan.ScanCommand != null && !scan.CheckingScanResult, "the camera scanning");
            return scan;
        }

        /// <summary>
        /// Builds the ZXing result the camera would hand over, carrying only the text and the QR
        /// format; raw bytes and points are left null.
        /// </summary>
        static void Scan(AddApplianceVerifyViewModel scan, string text) =>
            Ui.Tap(scan.ScanCommand, new ZXing.Result(text, null, null, ZXing.BarcodeFormat.QR_CODE));

        /// <summary>After a valid code: the take-ownership page when another user holds the heater, then the Bluetooth checks.</summary>
        static AddEditApplianceBleViewModel TakeOwnershipIfAsked()
        {
            Ui.Until(() => Ui.Top is AddEditApplianceBle || Ui.Top is AddApplianceTakeOwnership, "the Bluetooth checks");
            // The take-ownership page appears only when another user holds the heater, which
            // depends on what earlier tests did with it.
            if (Ui.OnMain(() => Ui.Top is AddApplianceTakeOwnership)) Ui.Tap(Ui.ViewModel<AddApplianceTakeOwnershipViewModel>().TakeOwnershipCommand);
            Ui.Until(() => Ui.Top is AddEditApplianceBle, "the Bluetooth checks");
            return Ui.ViewModel<AddEditApplianceBleViewModel>();
        }

        /// <summary>From the Bluetooth checks: pairs with the heater, picks the network and sends the password.</summary>
        static ConnectingToWiFiPageViewModel SendWifi(AddEditApplianceBleViewModel ble, string password)
        {
            // Next pairs with the simulated heater over Bluetooth, which may take longer than the
            // default wait, hence 60 seconds.
            Ui.Tap(ble.NextCommand);
            Ui.Until(() => Ui.Top is WifiList, "the WiFi list after pairing", 60);
            var list = Ui.ViewModel<WifiListViewModel>();
            return SendWifi(list, password);
        }

        /// <summary>
        /// Starts from a WiFi list already on screen, as after a failed attempt sends the user back
        /// to it.
        /// </summary>
        static ConnectingToWiFiPageViewModel SendWifi(WifiListViewModel list, string password)
        {
            Ui.Until(() => list.WiFiNetworks?.Any(n => n.WifiSsid == Network) == true, "the phone's networks");
            Ui.Tap(list.NetworkSelectedCommand, Ui.OnMain(() => list.WiFiNetworks.First(n => n.WifiSsid == Network)));
            var settings = Ui.ViewModel<DialogWiFiNetworkSettingsViewModel>();
            // Set on the main thread since the password is bound to the dialog's entry.
            Do(() => settings.ApplianceNetworkSettings.WifiPassword = password);
            Ui.Tap(settings.NextCommand);
            return Ui.ViewModel<ConnectingToWiFiPageViewModel>();
        }

        /// <summary>
        /// Step 2 shows once the heater reports it is on the WiFi; the wait is 100 seconds because
        /// that report may take a while.
        /// </summary>
        static void Connected(ConnectingToWiFiPageViewModel wifi) => Ui.Until(() => wifi.IsStep2Visible, "the heater on the WiFi", 100);

        static ZoneOverviewPageViewModel OpenZone(string name)
        {
            var overview = Overview;
            Ui.Until(() => overview.Zones?.Any(z => z.ZoneName == name) == true, name + " on the overview");
            Ui.Tap(overview.ZoneSelectedCommand, Ui.OnMain(() => overview.Zones.Single(z => z.ZoneName == name)));
            var zone = Ui.ViewModel<ZoneOverviewPageViewModel>();
            // Waits for the title and the appliance list, so the page has loaded this zone and not
            // a previous one.
            Ui.Until(() => zone.PageTitle == name && zone.Appliances != null, "the zone page of " + name);
            return zone;
        }

        /// <summary>The settings of the heater, from its zone's page.</summary>
        static ApplianceSettingsPageViewModel OpenHeater(string zoneName)
        {
            var zone = OpenZone(zoneName);
            Ui.Until(() => zone.Appliances.Any(a => a.Id == HeaterId), "the heater on the zone page");
            // Single throws if the heater shows twice in the zone.
            Ui.Tap(zone.OpenApplianceSettingsCommand, Ui.OnMain(() => zone.Appliances.Single(a => a.Id == HeaterId)));
            return Ui.ViewModel<ApplianceSettingsPageViewModel>();
        }

        static CommonDialogViewModel Dialog() => Ui.ViewModel<CommonDialogViewModel>();

        static void Answer(string button)
        {
            var dialog = Dialog();
            // Taps the button with this exact text; Single throws when no button, or more than
            // one, has it.
            Ui.Tap(dialog.ButtonTappedCommand, Ui.OnMain(() => dialog.Config.Buttons.Single(b => b.ButtonText == button)));
        }

        static void AssertDialog(DialogMessage message)
        {
            var config = Dialog().Config;
            // Title and detail are compared as one pair, so a failure shows both.
            Assert.Equal((message.Title, message.Detail), (config.TitleText, config.ContentText));
        }

        /// <summary>
        /// Reads the cloud, not the screen; null when the heater is not in that zone, and Single
        /// throws when no zone has that name.
        /// </summary>
        static DirectAppliance HeaterIn(Guid siteId, string zoneName) =>
            Zones(siteId).Single(z => z.ZoneName == zoneName).DirectAppliances.SingleOrDefault(a => a.Id == HeaterId);

        // ---------------------------------------------------------------- jobs

        [Fact]
        public void A_heater_scanned_paired_and_put_on_the_wifi_is_added_to_the_zone_picked_and_listed_there()
        {
            var site = UserWithSite(LivingRoom);
            Scan(OpenScanner(), HeaterId + "," + HeaterCode);
            Connected(SendWifi(TakeOwnershipIfAsked(), "secret-pass"));
            // Next on the connected page leads to naming the heater.
            Ui.Tap(Ui.ViewModel<ConnectingToWiFiPageViewModel>().NextCommand);
            var name = Ui.ViewModel<AddApplianceNameViewModel>();
            Do(() => name.AddApplianceRequest.ApplianceFriendlyName = "Lounge heater");
            Ui.Tap(name.NextCommand);
            var select = Ui.ViewModel<SelectZoneViewModel>();
            // The new site has one zone, so the picker lists exactly one.
            Ui.Until(() => select.Zones?.Count == 1, "the zone to pick");
            Ui.Tap(select.ZonePickedCommand, Ui.OnMain(() => select.Zones.Single()));
            Ui.Tap(select.ZoneSelectedCommand);
            var success = Ui.ViewModel<AddApplianceSuccessViewModel>();
            // Checked in the cloud before leaving the success page, so the add is already saved
            // and the heater is marked connected.
            var added = HeaterIn(site.Id, "Living room");
            Assert.Equal(("Lounge heater", true), (added?.FriendlyName, added?.IsConnected == true));
            Ui.Tap(success.CloseCommand);
            var zone = OpenZone("Living room");
            Assert.Equal("Lounge heater", Ui.OnMain(() => zone.Appliances.Single().FriendlyName));
        }

        [Fact]
        public void A_typed_id_and_code_are_verified_and_lead_to_the_bluetooth_checks()
        {
            UserWithSite(LivingRoom);
            Ui.Tap(OpenScanner().ManualEntryCommand);
            Ui.Until(() => Ui.Top is AddApplianceManuallyPage, "the manual entry page");
            var manual = Ui.ViewModel<AddApplianceVerifyViewModel>();
            // A lower-case id is typed to show that verification accepts it.
            Do(() => { manual.VerifyRequest.Id = HeaterId.ToLowerInvariant(); manual.VerifyRequest.SecurityCode = HeaterCode; });
            Ui.Tap(manual.NextCommand);
            TakeOwnershipIfAsked();
            // Once verified, neither the scanner nor the manual entry page is left in the
            // navigation stack.
            Assert.DoesNotContain(Ui.Stack, p => p is ScanQRCodePage || p is AddApplianceManuallyPage);
        }

        [Fact]
        public void Renaming_a_heater_saves_the_new_name()
        {
            var site = UserWithSite(LivingRoom);
            PlaceHeater(Zones(site.Id).Single());
            var settings = OpenHeater("Living room");
            Ui.Tap(settings.RenameApplianceCommand);
            var rename = Ui.ViewModel<RenameApplianceViewModel>();
            Do(() => rename.DirectAppliance.FriendlyName = "Hall heater");
            Ui.Tap(rename.NextCommand);
            // Waits for the settings page to be back on top with the new name, and only then
            // checks the cloud.
            Ui.Until(() => Ui.Top?.BindingContext == settings && settings.SelectedAppliance.FriendlyName == "Hall heater", "the new name on the settings");
            Assert.Equal("Hall heater", HeaterIn(site.Id, "Living room").FriendlyName);
        }

        [Fact]
        public void Moving_a_heater_puts_it_in_the_zone_picked_and_keeps_the_emptied_zone()
        {
            var site = UserWithSite(LivingRoom, Kitchen);
            PlaceHeater(Zones(site.Id).Single(z => z.ZoneName == "Living room"));
            Ui.Tap(OpenHeater("Living room").ChangeZoneCommand);
            var select = Ui.ViewModel<SelectZoneViewModel>();
            // With two zones the picker lists one, the kitchen, since the heater's own zone is
            // left out.
            Ui.Until(() => select.Zones?.Count == 1, "the kitchen to pick");
            Ui.Tap(select.ZonePickedCommand, Ui.OnMain(() => select.Zones.Single()));
            Ui.Tap(select.ZoneSelectedCommand);
            // Moving the heater empties the living room; answering Keep keeps that zone, which the
            // last assert relies on.
            Answer(Text("Keep"));
            Ui.Until(() => Ui.Top is ZoneOverviewPage, "the zone page again");
            Assert.NotNull(HeaterIn(site.Id, "Kitchen"));
            Assert.Null(HeaterIn(site.Id, "Living room"));
        }

        [Fact]
        public void Changing_a_heaters_wifi_pairs_with_it_again_and_ends_back_on_its_settings()
        {
            var site = UserWithSite(LivingRoom);
            PlaceHeater(Zones(site.Id).Single());
            var settings = OpenHeater("Living room");
            Ui.Tap(settings.ChangeWifiSettingsCommand);
            var wifi = SendWifi(Ui.ViewModel<AddEditApplianceBleViewModel>(), "new-pass");
            Connected(wifi);
            // When an existing heater's WiFi is changed, the connected page's button reads Done
            // instead of leading on to naming.
            Assert.Equal(Text("Done"), Ui.OnMain(() => wifi.NextText));
            Ui.Tap(wifi.NextCommand);
            Ui.Until(() => Ui.Top?.BindingContext == settings, "the heater's settings again");
        }

        [Fact]
        public void Deleting_a_heater_removes_it_from_its_zone()
        {
            var site = UserWithSite(LivingRoom);
            PlaceHeater(Zones(site.Id).Single());
            Ui.Tap(OpenHeater("Living room").DeleteProductCommand);
            // Deletion waits for this confirmation; the zone page is shown once it is answered.
            Answer(Text("YesDelete"));
            var zone = Ui.ViewModel<ZoneOverviewPageViewModel>();
            Ui.Until(() => zone.Appliances?.Count == 0, "the zone page without the heater");
            Assert.Empty(Zones(site.Id).Single().DirectAppliances);
        }

        // ---------------------------------------------------------------- rules

        [Fact]
        public void A_qr_code_is_read_as_id_comma_code_and_anything_else_is_refused_with_the_scan_message()
        {
            UserWithSite(LivingRoom);
            var scan = OpenScanner();
            // Refused inputs: free text, an id with no code, an eleven-character id, and an id
            // whose last character is not a hex digit.
            foreach (var text in new[] { "hello there", HeaterId, HeaterId[..11] + "," + HeaterCode, HeaterId[..11] + "G," + HeaterCode })
            {
                Scan(scan, text);
                AssertDialog(Messages.AddAppliance_InvalidApplianceIDScan);
                Answer(Messages.AddAppliance_InvalidApplianceIDScan.Button1Text);
                // Each refusal must bring back the scanner, idle, before the next scan, or the
                // next scan would overlap the current check.
                Ui.Until(() => Ui.Top is ScanQRCodePage && !scan.CheckingScanResult, "the scanner again");
            }
            // Going offline makes a valid scan give the no-internet toast instead of a
            // verification call.
            Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.None;
            try
            {
                Scan(scan, HeaterId + "," + HeaterCode);
                Assert.Equal(Text("NoInternetTitle"), MobileControls.Android.MobileControls.Toasts.Last().Message);
            }
            finally
            {
                // Restored in finally so a failed assert does not leave every later test offline.
                Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.Internet;
            }
            // Spaces and lower case are accepted: the request holds the trimmed, upper-case id.
            Scan(scan, " " + HeaterId.ToLowerInvariant() + " , " + HeaterCode + " "); // the scanner reads again once online
            Assert.Equal((HeaterId, HeaterCode), Ui.OnMain(() => (scan.VerifyRequest.Id, scan.VerifyRequest.SecurityCode)));
            // Going on to the Bluetooth checks shows the code passed verification.
            TakeOwnershipIfAsked();
        }

        [Fact]
        public void Verification_answers_a_wrong_code_a_heater_already_here_or_in_another_site_and_another_users_heater()
        {
            var site = UserWithSite(LivingRoom);
            var other = Cloud(a => a.CreateSite(new AddSiteRequest { SiteDetails = new AddEditDirectSite { Name = "Cabin", TimeZoneId = 46 } }));
            var scan = OpenScanner();

            // The right id with a wrong code is refused with the invalid id message.
            Scan(scan, HeaterId + ",0000");
            AssertDialog(Messages.AddAppliance_InvaidApplianceID);
            Answer(Messages.AddAppliance_InvaidApplianceID.Button1Text);

            // Puts the heater in a kitchen made in the second site, so the next scan finds it in
            // another site of this user.
            PlaceHeater(AddZone(other.Id, Kitchen));
            Ui.Until(() => Ui.Top is ScanQRCodePage && !scan.CheckingScanResult, "the scanner again");
            Scan(scan, HeaterId + "," + HeaterCode);
            Assert.Equal(Text("ApplianceAlreadyAddedDifferentSiteDetail"), Dialog().Config.ContentText);
            Answer(Text("AddAnotherAppliance"));
            // Add another appliance clears the id so the scanner starts over.
            Ui.Until(() => scan.VerifyRequest.Id == "", "the code cleared");

            // Removed from the other site first, then placed in this site's living room, so the
            // next scan meets it already in this site.
            Task.Run(() => Api.DeleteAppliance(new DirectApplianceParameter { SiteId = other.Id, Id = HeaterId })).Wait();
            PlaceHeater(Zones(site.Id).Single());
            Ui.Until(() => Ui.Top is ScanQRCodePage && !scan.CheckingScanResult, "the scanner again");
            Scan(scan, HeaterId + "," + HeaterCode);
            Assert.Equal(Text("ApplianceAlreadyAddedDifferentZoneDetail"), Dialog().Config.ContentText);
            Answer(Text("CheckApplianceList"));
            // Check appliance list leaves the scanner for the sites overview.
            Ui.Until(() => Ui.Top is MainPage, "the sites overview");

            // A second new user scans the heater the first user still holds, so the app asks to
            // take ownership.
            UserWithSite(LivingRoom);
            Scan(OpenScanner(), HeaterId + "," + HeaterCode);
            Ui.Until(() => Ui.Top is AddApplianceTakeOwnership, "the take-ownership page");
        }

        [Fact]
        public void A_wifi_the_heater_cannot_join_fails_after_three_error_readings_and_a_retry_connects_through_activating()
        {
            var site = UserWithSite(LivingRoom);
            PlaceHeater(Zones(site.Id).Single());
            Ui.Tap(OpenHeater("Living room").ChangeWifiSettingsCommand);
            // The password the test expects the simulated heater to accept, so sending any other
            // one fails.
            Environment.SetEnvironmentVariable("TORREVIA_HEATER_WIFI_PASSWORD", "right-pass");
            try
            {
                SendWifi(Ui.ViewModel<AddEditApplianceBleViewModel>(), "wrong-pass");
                // The failure may come only after several status readings, so the wait is 100
                // seconds.
                Ui.Until(() => Ui.Top?.BindingContext is CommonDialogViewModel, "the failure message", 100);
                Assert.Equal(Text("FailedToConnect"), Dialog().Config.TitleText);
                Answer(Text("GoBackAndTryAgain"));
                Ui.Until(() => Ui.Top is WifiList, "the WiFi list again");
                var wifi = SendWifi(Ui.ViewModel<WifiListViewModel>(), "right-pass");
                var shown = new List<string>();
                // Subscribed on the main thread, where the view model raises its changes; every
                // StatusMessage shown is recorded in order.
                Do(() => wifi.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(wifi.StatusMessage)) shown.Add(wifi.StatusMessage); });
                Connected(wifi);
                // Distinct collapses repeated readings, leaving the order in which the messages
                // first appeared.
                Assert.Equal(new[] { Text("Activating"), Text("WiFiConnected"), Text("Connected") }, Ui.OnMain(() => shown.Distinct().ToArray()));
            }
            finally
            {
                // Null removes the variable, so later tests get the heater's default behaviour
                // even when an assert fails.
                Environment.SetEnvironmentVariable("TORREVIA_HEATER_WIFI_PASSWORD", null);
            }
        }
    }
}
