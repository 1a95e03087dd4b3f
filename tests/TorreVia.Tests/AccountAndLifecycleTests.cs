// The app's lifecycle, the sign-in extras, the account pages and voice: each job as the phone runs it, through the
// app's own view models against the cloud stand-in (its /test hooks play the cloud's administrator); then the rules
// and error paths the jobs rest on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Akavache;
using Android.App;
using Android.Content;
using Firebase.Messaging;
using MobileControls.Views;
using Prism.Ioc;
using TorreVia.Common.Constants;
using TorreVia.Common.Utils;
using TorreVia.Configuration;
using TorreVia.Droid;
using TorreVia.Interfaces;
using TorreVia.Model;
using TorreVia.ViewModels;
using TorreVia.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using Intents = Android.Host.Intents;

namespace TorreVia.Tests
{
    /// <summary>
    /// The Collection attribute puts these tests in xUnit's "app" collection, so they never run in
    /// parallel with other tests in it. They share static state: Preferences, the social-only
    /// country list one test edits, the TORREVIA_APP_VERSION variable and the cloud's minimum
    /// version.
    /// </summary>
    [Collection("app")]
    public class AccountAndLifecycleTests
    {
        // ---- Lifecycle ----

        [Fact]
        public void The_start_sends_an_outdated_app_to_the_update_page_and_a_signed_in_user_to_the_main_page()
        {
            // A new account, so the site and badge checks below see only what this test makes.
            SignedIn("start");
            // The site is created before either restart, so the second start can show that the app
            // selected it from what it kept.
            var site = NewSite("Start House");
            try
            {
                // Raising the cloud minimum to 99.0 makes the running version count as outdated,
                // so the start must stop on the update page instead of the main page.
                MinimumVersion("99.0");
                Restart();
                Ui.Until(() => Ui.Top is UpdateAppPage, "the update page");
            }
            finally { MinimumVersion("0.0.0"); }
            // The finally block has lowered the minimum to 0.0.0 again, so this start must get
            // past the version check.
            Restart();
            // Three things must hold at once: the main page is on top, its current tab is the
            // sites page, and the selected site has the id just created.
            Ui.Until(() => Ui.Top is MainPage main && main.CurrentPage is SitesPageNew && Sites.SelectedSite?.Id == site.Id, "the main page on my site");
        }

        [Fact]
        public void Resuming_fetches_the_unread_count_from_the_cloud()
        {
            var email = SignedIn("resume");
            // The notification is posted while the activity is paused and stopped. A badge of 1
            // can then only come from what the resume fetches.
            Sleep();
            Notify(email, "While away");
            Resume();
            // The account is new, so exactly one unread notification is expected. The default of 0
            // covers a key that was never written.
            Ui.Until(() => Preferences.Get("UnreadNotifications", 0) == 1 && Main.HasUnreadNotifications, "the unread badge");
        }

        [Fact]
        public void What_the_app_holds_when_it_sleeps_is_there_when_it_starts_again()
        {
            var email = SignedIn("sleep");
            var site = NewSite("Sleep House");
            // A sleep (pause, stop) comes before the full restart, so the check covers state that
            // survives the old activity being destroyed.
            Sleep();
            Restart();
            Ui.Until(() => Ui.Top is MainPage && Sites.SelectedSite?.Id == site.Id, "my site after the restart");
            // The cached user must still be the one signed in. Call blocks on the async cache
            // read.
            Assert.Equal(email, Call(() => Authentication.GetUserFromCache()).EmailAddress);
        }

        [Fact]
        public void Signing_out_from_settings_forgets_the_user_and_shows_the_login_screen()
        {
            SignedIn("out");
            Ui.Tap(Settings.SignOutCommand);
            // Index 1 picks the second button, which confirms the sign-out.
            Answer(1); // Cancel, Sign out
            Ui.Until(() => Ui.Top is LoginSignup, "the login screen");
            // A null Id means the cached user was cleared, not just hidden behind the login page.
            Assert.Null(Call(() => Authentication.GetUserFromCache()).Id);
            Assert.False(Ui.App.IsLoggedIn);
            // The default is -1, so this passes only if sign-out stored 0 under the key. A missing
            // key would return -1 and fail.
            Assert.Equal(0, Preferences.Get("UnreadNotifications", -1));
        }

        [Fact]
        public void A_user_the_cloud_blocks_is_signed_out_when_the_app_comes_back()
        {
            var email = SignedIn("blocked");
            // The test hook marks the account inactive in the cloud while the app still holds it
            // as signed in.
            Post("users/status", new { Email = email, IsActive = 0 });
            // Sleep and Resume run the same lifecycle as leaving the app and coming back. That
            // return is where the blocked status must be noticed.
            Sleep();
            Resume();
            Ui.Until(() => Ui.Top is LoginSignup, "the login screen");
            Assert.Null(Call(() => Authentication.GetUserFromCache()).Id);
        }

        [Fact]
        public void A_push_message_counts_the_unread_badge_up()
        {
            SignedIn("push");
            // The count is read first, so the assertion is relative to whatever the account
            // already had.
            var before = Preferences.Get("UnreadNotifications", 0);
            // Each push carries title, body, type and subtype. The two differ only in body and
            // must each count.
            Push(new() { ["title"] = "Hello", ["body"] = "Heater on", ["type"] = "1", ["subtype"] = "2" });
            Push(new() { ["title"] = "Hello", ["body"] = "Heater off", ["type"] = "1", ["subtype"] = "2" });
            // Two pushes from a starting count of N must give N + 2, on the main page and in
            // Preferences alike.
            Ui.Until(() => Main.NotificationCount == before + 2 && Main.HasUnreadNotifications, "the badge counted up");
            Assert.Equal(before + 2, Preferences.Get("UnreadNotifications", 0));
            // The first active system notification must carry the pushed title.
            Assert.Equal("Hello", Android.App.NotificationManager.FromContext(null).Active[0].Title);
        }

        [Fact]
        public void A_tapped_push_message_opens_the_notifications_page()
        {
            SignedIn("tap");
            Push(new() { ["title"] = "Invite", ["body"] = "Open me", ["type"] = "1", ["subtype"] = "2" });
            // Tap returns true when there was a notification at index 0 to tap. The intent it
            // starts is the last one recorded.
            Assert.True(Android.App.NotificationManager.FromContext(null).Tap(0));
            // The tap's intent goes to the running activity as a new intent, not to a new
            // activity.
            Activity.PerformNewIntent(Intents.Started.Last()); // the running activity is single-top
            Ui.Until(() => Ui.Top is NotificationsPage, "the notifications page");
        }

        [Fact]
        public void The_start_opens_a_tapped_notification_and_a_welcome_still_due()
        {
            SignedIn("routes");
            Push(new() { ["title"] = "Closed", ["body"] = "The app was closed", ["type"] = "1", ["subtype"] = "2" });
            Android.App.NotificationManager.FromContext(null).Tap(0);
            // The app starts again with the tapped notification's intent as its launch intent.
            // That start must route to the notifications page rather than the main page.
            Restart(Intents.Started.Last());
            Ui.Until(() => Ui.Top is NotificationsPage, "the notifications page");

            // The welcome flag is keyed by user id. Setting it to true makes the next start show
            // the welcome page again.
            Preferences.Set("ShowWelcome" + Ui.App.CurrentUserId, true);
            Restart();
            Ui.Tap(Ui.ViewModel<WelcomePageViewModel>().NextCommand);
            Ui.Until(() => Ui.Top is MainPage main && main.CurrentPage is SitesPageNew, "the sites tab");
            // The default of true means only a stored false passes, so Next must have cleared the
            // flag.
            Assert.False(Preferences.Get("ShowWelcome" + Ui.App.CurrentUserId, true));
        }

        /// <summary>
        /// Compared as text, "1.9.0" would sort after "1.10.0". The first row expects it to count
        /// as older, so the comparison must be by number.
        /// </summary>
        [Theory]
        [InlineData("1.9.0", "1.10.0", true)]  // versions compare by number, not as text
        [InlineData("1.10.0", "1.9.0", false)]
        [InlineData("2.0.0", "2.0.0", false)]
        public void An_app_older_than_the_cloud_minimum_is_sent_to_the_update_page_on_resume(string app, string minimum, bool outdated)
        {
            // Each row signs in a new account, so the notification below is the only unread one.
            var email = SignedIn("version");
            try
            {
                // The version for this row is put in TORREVIA_APP_VERSION. The finally block
                // clears it.
                Environment.SetEnvironmentVariable("TORREVIA_APP_VERSION", app);
                MinimumVersion(minimum);
                Sleep();
                // The notification is posted while the app sleeps. In a row that may run, a badge
                // of 1 shows the resume went on past the version check.
                Notify(email, "Counted only when the app may run");
                Resume();
                // For an outdated row only the update page is checked. For the others, both the
                // refreshed badge and the main page must be seen.
                if (outdated) Ui.Until(() => Ui.Top is UpdateAppPage, "the update page");
                else Ui.Until(() => Preferences.Get("UnreadNotifications", 0) == 1 && Ui.Top is MainPage, "the main page, its badge refreshed");
            }
            finally
            {
                // Setting the variable to null removes it, so later tests do not run with this
                // row's version.
                Environment.SetEnvironmentVariable("TORREVIA_APP_VERSION", null);
                // The minimum goes back to 0.0.0 even if the wait above threw.
                MinimumVersion("0.0.0");
            }
        }

        [Fact]
        public void A_push_message_without_its_keys_shows_nothing()
        {
            SignedIn("badpush");
            var before = Preferences.Get("UnreadNotifications", 0);
            // Cancelling index 0 clears any notification left by earlier tests, so the emptiness
            // check concerns only this push.
            Android.App.NotificationManager.FromContext(null).Cancel(0);
            // This push has no body and no subtype. It must raise no system notification and leave
            // the badge unchanged.
            Push(new() { ["title"] = "No body", ["type"] = "1" });
            Assert.Empty(Android.App.NotificationManager.FromContext(null).Active);
            Assert.Equal(before, Preferences.Get("UnreadNotifications", 0));
        }

        // ---- Sign-in extras ----

        [Fact]
        public void A_country_picked_from_the_login_help_is_kept_for_the_next_sign_in()
        {
            // The login screen with a known country, so the picker below has a country to mark.
            SignedOut();
            Help("ChangeCountry");
            var picker = Picker();
            // Any country other than the marked one is chosen, so the pick is a real change.
            var country = Other(picker);
            Pick(picker, country);
            Ui.Until(() => Ui.Top is LoginSignup, "the login screen");
            Assert.Equal(country, Call(() => Authentication.GetUserCountryFromCache()).Name);
            // Picking a country from the login help must leave no user cached.
            Assert.Null(Call(() => Authentication.GetUserFromCache()).Id); // picking does not sign in
        }

        [Fact]
        public void A_country_changed_in_settings_is_saved_in_the_cloud()
        {
            SignedIn("country");
            // Settings must be the selected tab before its command is tapped. The Settings
            // property selects it on each access.
            Ui.Tap(Settings.ChangeCountryCommand);
            var picker = Picker();
            var country = Other(picker);
            Pick(picker, country);
            Ui.Until(() => Ui.Top is MainPage, "back on settings");
            // The new country must reach the cloud record, not just the local cache.
            Assert.Equal(country, Cloud.Country);
            Assert.Equal(country, Call(() => Authentication.GetUserCountryFromCache()).Name);
        }

        [Fact]
        public void Declined_terms_keep_the_user_out_until_they_are_accepted()
        {
            // The address is made but not signed in yet, so the first sign-in meets the terms
            // dialog.
            var email = Ui.NewEmail("acct-terms");
            SignedOut();
            // The sign-in page's answer is given as a query string with the e-mail escaped.
            SignInPage.Answer = "email=" + Uri.EscapeDataString(email);
            Ui.Tap(Ui.ViewModel<LoginSignupViewModel>().UserSignInSignUpCommand);
            // Declining the terms must end at the login page with nothing else stacked, and no
            // user cached.
            Ui.Tap(Ui.ViewModel<DialogMessageTermsViewModel>().CancelButtonCommand);
            Ui.Until(() => Ui.Top is LoginSignup && Ui.Stack.Length == 1, "the login screen");
            Assert.Null(Call(() => Authentication.GetUserFromCache()).Id);

            Ui.SignIn(email); // accepts the terms
            // The cloud's user record must show the terms as accepted after the second sign-in.
            Ui.Until(() => Cloud.TermsAccepted, "the terms accepted in the cloud");
        }

        [Fact]
        public void The_login_help_changes_the_phone_number_resets_the_password_and_opens_support()
        {
            var email = SignedIn("help"); // the sign-in browser's session: the account the phone policy acts on
            SignedOut();
            // %2B is the escaped '+', so the phone policy receives +3212345678, the value checked
            // at the end.
            SignInPage.Answer = $"email={Uri.EscapeDataString(email)}&phone_number=%2B3212345678";
            Help("ChangePhoneNumber");
            // The answer is set back to just the e-mail, so the password reset carries no phone
            // number.
            SignInPage.Answer = "email=" + Uri.EscapeDataString(email);
            Help("ForgotPassword");
            Help("ContactSupportContext");
            // Support opens in the browser. The app must stay on the login page.
            Ui.Until(() => Browser.LastOpenedUri?.Host == "www.support-portal.example", "the support portal");
            Assert.IsType<LoginSignup>(Ui.Top);

            Ui.SignIn(email);
            // A token is acquired after signing in again, and it must carry the number given
            // earlier. Call blocks on the async call.
            var tokens = Call(() => Ui.App.Container.Resolve<IAuthenticationService>().AcquireToken(true));
            Assert.Equal("+3212345678", tokens.PhoneNumber); // the number given to the phone policy
        }

        [Fact]
        public void The_welcome_page_comes_once_and_leads_to_the_sites_tab()
        {
            Ui.SignIn(Ui.NewEmail("acct-welcome"));
            // A fresh sign-in lands on the welcome page. Next must lead to the sites tab and clear
            // the per-user welcome flag.
            Ui.Tap(Ui.ViewModel<WelcomePageViewModel>().NextCommand);
            Ui.Until(() => Ui.Top is MainPage main && main.CurrentPage is SitesPageNew, "the sites tab");
            Assert.False(Preferences.Get("ShowWelcome" + Ui.App.CurrentUserId, true));
        }

        [Fact]
        public void The_info_cards_page_forward_and_back_close_and_come_once()
        {
            SignedIn("cards");
            // The first time a site is added, the info cards come first.
            Ui.Tap(Sites.OpenAddSiteCommand);
            var cards = Ui.ViewModel<InfoCardPageViewModel>();
            // The carousel found on the top page is passed with each tap as the command's
            // parameter.
            var carousel = Ui.OnMain(() => Ui.Top.FindByName<CarouselView>("carousel"));
            Ui.Tap(cards.NextCommand, carousel);
            Ui.Tap(cards.NextCommand, carousel);
            Ui.Tap(cards.BackCommand, carousel);
            // The position goes 0, then 1, then 2 with the two Nexts, and back to 1 with Back.
            Assert.Equal(1, cards.Position);
            Ui.Tap(cards.CloseCommand);
            Ui.Tap(Ui.ViewModel<AddEditSiteViewModel>().CloseCommand);
            // The second button confirms dropping the new site.
            Answer(1); // yes, cancel adding the site
            Ui.Until(() => Ui.Top is MainPage, "the sites tab");
            Ui.Tap(Sites.OpenAddSiteCommand);
            // This time the add-site page must be on top at once, so the cards were not shown
            // again.
            Ui.ViewModel<AddEditSiteViewModel>(); // no cards the second time
        }

        [Fact]
        public void The_update_page_opens_the_store()
        {
            SignedIn("update");
            try
            {
                // An outdated minimum and a resume put the update page on top before its button is
                // tapped.
                MinimumVersion("99.0");
                Sleep();
                Resume();
                Ui.Tap(Ui.ViewModel<UpdateAppPageViewModel>().ButtonCommand);
                // The button must start an intent whose data opens a store details page.
                Ui.Until(() => Intents.Started.LastOrDefault()?.DataString?.StartsWith("market://details?id=") == true, "the store");
            }
            finally { MinimumVersion("0.0.0"); }
        }

        [Fact]
        public void A_blocked_user_signing_in_is_told_and_signed_out()
        {
            var email = SignedIn("blocked-in");
            // The account is blocked in the cloud before the next sign-in.
            Post("users/status", new { Email = email, IsActive = 0 });
            SignedOut();
            SignInPage.Answer = "email=" + Uri.EscapeDataString(email);
            Ui.Tap(Ui.ViewModel<LoginSignupViewModel>().UserSignInSignUpCommand);
            // The only dialog expected is the blocked-account message. Its title is read, then its
            // first button closes it.
            Assert.Equal(Messages.AccountBlocked.Title, CloseMessage());
            Assert.Null(Call(() => Authentication.GetUserFromCache()).Id);
        }

        [Fact]
        public void A_move_to_or_from_a_social_only_country_uses_its_policy_and_needs_a_new_sign_in()
        {
            // No country is social-only in the app (the list is empty); the rule is tried with one made so here.
            var email = SignedIn("social");
            Ui.Tap(Settings.ChangeCountryCommand);
            var picker = Picker();
            var country = Other(picker);
            Constants.COUNTRIES_WITH_SOCIAL_ONLY_LOGIN.Add(country);
            try
            {
                Pick(picker, country);
                // Moving into a social-only country raises the dialog that says a new sign-in is
                // needed.
                Assert.Equal(Messages.ChangeCountryLogInAgain.Title, Ui.ViewModel<CommonDialogViewModel>().Config.TitleText);
                // The second button confirms saving, which signs the user out.
                Answer(1); // Cancel, OK save
                Ui.Until(() => Ui.Top is LoginSignup, "signed out");
                Assert.True(Ui.App.SocialLoginOnly);
                // While signed out after the move, the sign-up/sign-in policy name ends in
                // _SocialOnly.
                Assert.EndsWith("_SocialOnly", B2CSettings.PolicySignUpSignIn);
                Ui.SignIn(email); // through the social-only policy
                // The country chosen before the sign-out must be the one saved in the cloud.
                Assert.Equal(country, Cloud.Country);
            }
            finally
            {
                // The country is removed from the list and the flag is worked out again from the
                // cached country, so later tests see the list and the flag as they were.
                Constants.COUNTRIES_WITH_SOCIAL_ONLY_LOGIN.Remove(country);
                Ui.App.SocialLoginOnly = Call(() => Authentication.IsUserCountrySocialOnlyLogin());
            }
            // With the country gone from the list, the policy name must lose its social-only
            // suffix.
            Assert.False(B2CSettings.PolicySignUpSignIn.EndsWith("_SocialOnly"));
        }

        [Fact]
        public void Cancelled_sign_in_pages_leave_the_user_where_they_were()
        {
            SignedIn("cancel");
            // action=cancel makes the sign-in page answer as if the user backed out.
            SignInPage.Answer = "action=cancel";
            Ui.Tap(Settings.ChangePasswordCommand);
            // CanNavigate turning true again marks the command as finished. The main page must
            // still be on top afterwards.
            Ui.Until(() => Settings.CanNavigate, "the password page answered");
            Assert.IsType<MainPage>(Ui.Top);

            SignedOut();
            var login = Ui.ViewModel<LoginSignupViewModel>();
            Ui.Tap(login.UserSignInSignUpCommand);
            Ui.Until(() => login.CanNavigate, "the sign-in page answered");
            Assert.IsType<LoginSignup>(Ui.Top);
            // A cancelled sign-in from the login page must leave no user cached.
            Assert.Null(Call(() => Authentication.GetUserFromCache()).Id);
        }

        // ---- Account ----

        [Fact]
        public void Settings_show_who_is_signed_in()
        {
            var email = SignedIn("settings");
            // The cloud record is read once, so the comparisons below use one snapshot.
            var user = Cloud;
            Ui.Until(() => Settings.UsersEmail == email, "my e-mail address");
            Assert.Equal(user.FirstName, Settings.UsersName);
            // The initials are the first letters of the first and last names. For example, Ann
            // Example gives "AE".
            Assert.Equal($"{user.FirstName[0]}{user.LastName[0]}", Settings.UsersInitials);
        }

        [Fact]
        public void An_edited_profile_is_saved_in_the_cloud()
        {
            SignedIn("profile");
            var profile = Open<EditProfilePageViewModel>(Settings.EditProfileCommand);
            // Both names are set inside the one lambda. Returning 0 gives it a value.
            Ui.OnMain(() => { profile.UserDetails.FirstName = "Ann"; profile.UserDetails.LastName = "Example"; return 0; });
            Ui.Tap(profile.SaveProfileSettingsCommand);
            // Save must return to settings, and the name shown there must be the new one.
            Ui.Until(() => Ui.Top is MainPage && Settings.UsersName == "Ann", "settings with the new name");
            // The tuple comparison checks both names in the cloud at once.
            Assert.Equal(("Ann", "Example"), (Cloud.FirstName, Cloud.LastName));
        }

        [Fact]
        public void Changing_the_password_runs_the_reset_policy_and_keeps_the_user_signed_in()
        {
            var email = SignedIn("password");
            // The reset policy answers with the same e-mail. Afterwards the user must still be on
            // the main page with the cloud record unchanged.
            SignInPage.Answer = "email=" + Uri.EscapeDataString(email);
            Ui.Tap(Settings.ChangePasswordCommand);
            Ui.Until(() => Settings.CanNavigate, "the password page answered");
            Assert.IsType<MainPage>(Ui.Top);
            Assert.Equal(email, Cloud.EmailAddress);
        }

        [Fact]
        public void A_changed_phone_number_is_saved_in_the_cloud_and_on_the_phone()
        {
            var email = SignedIn("phone");
            // %2B is an escaped '+'. The number saved must be +441234567890, both in the cloud and
            // in the cached user.
            SignInPage.Answer = $"email={Uri.EscapeDataString(email)}&phone_number=%2B441234567890";
            Ui.Tap(Settings.ChangePhoneNumber);
            Ui.Until(() => Settings.CanNavigate, "the phone number page answered");
            Assert.Equal("+441234567890", Cloud.PhoneNumber);
            Assert.Equal("+441234567890", Call(() => Authentication.GetUserFromCache()).PhoneNumber);
        }

        [Fact]
        public void Marketing_and_logging_preferences_are_saved_in_the_cloud()
        {
            SignedIn("prefs");
            var privacy = Open<PrivacyAndTermsPageViewModel>(Settings.PrivacyAndTermsCommand);
            var marketing = Open<MarketingPreferencePageViewModel>(privacy.MarketingCommand);
            // The tap toggles marketing consent, and Update sends it. The privacy page must then
            // be on top again before logging is opened.
            Ui.Tap(marketing.MarketingTapCommand);
            Ui.Tap(marketing.UpdateCommand);
            Ui.ViewModel<PrivacyAndTermsPageViewModel>();
            var logging = Open<LoggingPreferencePageViewModel>(privacy.LoggingCommand);
            Ui.Tap(logging.LoggingTapCommand);
            Ui.Tap(logging.UpdateCommand);
            Ui.ViewModel<PrivacyAndTermsPageViewModel>();
            var user = Cloud;
            // Both toggles started from false on this new account, so true shows each update
            // reached the cloud.
            Assert.True(user.AgreedToMarketing);
            Assert.True(user.AgreedToLogging);
            Assert.True(Call(() => Authentication.GetUserFromCache()).AgreedToLogging);
        }

        [Fact]
        public void The_privacy_terms_and_cookie_policies_open_in_the_browser()
        {
            SignedIn("policies");
            var privacy = Open<PrivacyAndTermsPageViewModel>(Settings.PrivacyAndTermsCommand);
            var opened = new List<Uri>();
            foreach (var command in new[] { privacy.PrivacyCommand, privacy.TermsAndConditionsCommand, privacy.CookieCommand })
            {
                Ui.Tap(command);
                // Each tap must open an address not seen in the earlier taps.
                Ui.Until(() => Browser.LastOpenedUri != null && !opened.Contains(Browser.LastOpenedUri), "the policy in the browser");
                opened.Add(Browser.LastOpenedUri);
            }
            // Three distinct addresses, one for each policy.
            Assert.Equal(3, opened.Distinct().Count());
        }

        [Fact]
        public void A_deleted_account_is_gone_from_the_cloud_with_its_site()
        {
            var email = SignedIn("delete");
            NewSite("Delete House");
            var privacy = Open<PrivacyAndTermsPageViewModel>(Settings.PrivacyAndTermsCommand);
            // "Button2" is the parameter for the confirming button of the delete dialog.
            Ui.Tap(Open<DialogDeleteAccountViewModel>(privacy.DeleteAccountCommand).ButtonTappedCommand, "Button2");
            Ui.Until(() => Ui.Top is LoginSignup, "the login screen");
            Ui.SignIn(email); // a new account: it has to accept the terms again
            // The account made by the new sign-in has no sites, so the site made earlier went with
            // the deleted account.
            Assert.Empty(Call(() => Api.GetSites()));
        }

        [Fact]
        public void The_about_page_shows_the_version_and_five_taps_toggle_the_environment_badge()
        {
            SignedIn("about");
            var info = Open<InfoPageViewModel>(Settings.NavigateToInfoCommand);
            Assert.StartsWith("v " + AppInfo.VersionString, info.VersionNumber);
            // The default of true stands for a key never written.
            var shown = Preferences.Get("ShowEnvironmentOverlay", true);
            // Two rounds of five taps each. From true, the first round must give false and the
            // second round true again.
            for (int round = 0; round < 2; round++, shown = !shown)
            {
                for (int i = 0; i < 5; i++) Ui.Tap(info.HideShowEnvironmentOverlayCommand);
                Assert.Equal(!shown, Preferences.Get("ShowEnvironmentOverlay", true));
            }
        }

        [Fact]
        public void The_help_links_open_the_help_portal()
        {
            SignedIn("helplinks");
            foreach (var open in new Func<ICommand>[] { () => Settings.NavigateToHelpCommand, () => Open<VoiceSetupLandingViewModel>(Settings.NavigateToVoiceSetupCommand).NavigateToHelpCommand })
            {
                var before = Browser.LastOpenedUri;
                Ui.Tap(open());
                // ReferenceEquals requires a new Uri object for each link, so the second link
                // counts even if it opens the same address as the first.
                Ui.Until(() => !ReferenceEquals(Browser.LastOpenedUri, before) && Browser.LastOpenedUri.Host == "www.help-portal.example", "the help portal");
            }
        }

        [Fact]
        public void Incomplete_names_and_pins_are_refused_and_nothing_is_sent()
        {
            SignedIn("refused");
            // The cloud record before any edits. The end of the test compares against it.
            var before = Cloud;
            var profile = Open<EditProfilePageViewModel>(Settings.EditProfileCommand);
            // An empty last name must be refused. The Errors entry for LastName turns true, and
            // nothing is saved.
            Ui.OnMain(() => profile.UserDetails.LastName = "");
            Ui.Tap(profile.SaveProfileSettingsCommand);
            Assert.True(Ui.OnMain(() => (bool)profile.UserDetails.Errors["LastName"]));
            Ui.Tap(profile.NavigateBackToSettingsCommand);
            // Leaving with the change unsaved asks first. The first button discards the change.
            Assert.Equal(Messages.UnsavedChanges.Title, CloseMessage()); // discard
            Ui.Until(() => Ui.Top is MainPage, "the settings page again");

            var pin = OpenPin();
            // The fourth part is a space. That PIN must be refused, so the PIN page stays on top.
            Ui.OnMain(() => { pin.VoicePin.Part1 = "1"; pin.VoicePin.Part2 = "2"; pin.VoicePin.Part3 = "3"; pin.VoicePin.Part4 = " "; return 0; });
            Ui.Tap(pin.UpdateCommand);
            Assert.IsType<VoiceConfirmationPin>(Ui.Top);
            Assert.True(Ui.OnMain(() => (bool)pin.VoicePin.Errors["Part4"]));
            var after = Cloud;
            // Last name and PIN in the cloud are unchanged, so neither refused form sent anything.
            Assert.Equal((before.LastName, before.VoicePin), (after.LastName, after.VoicePin));
        }

        [Fact]
        public void Leaving_changed_preferences_or_country_asks_to_save_first()
        {
            SignedIn("unsaved");
            var marketing = Open<MarketingPreferencePageViewModel>(Open<PrivacyAndTermsPageViewModel>(Settings.PrivacyAndTermsCommand).MarketingCommand);
            // The consent is toggled but not updated, so Back must ask about unsaved changes.
            Ui.Tap(marketing.MarketingTapCommand);
            Ui.Tap(marketing.BackCommand);
            Assert.Equal(Messages.UnsavedChanges.Title, CloseMessage()); // discard
            Ui.ViewModel<PrivacyAndTermsPageViewModel>();
            // The discard left the cloud's marketing consent false on this new account.
            Assert.False(Cloud.AgreedToMarketing);

            // The privacy page is popped to get back to settings.
            Ui.OnMain(() => Ui.Top.Navigation.PopAsync());
            Ui.Tap(Settings.ChangeCountryCommand);
            var picker = Picker();
            var country = Other(picker);
            // A country is selected without tapping OK. Closing the picker must then ask about
            // unsaved changes.
            Ui.Tap(picker.CountrySelectedCommand, Ui.OnMain(() => picker.ListItems.First(c => c.Name == country)));
            Ui.Tap(picker.CloseCommand);
            Assert.Equal(Messages.UnsavedChanges.Title, CloseMessage());
            // The country was never saved, so the cloud's country must still differ from the one
            // selected.
            Assert.NotEqual(country, Cloud.Country);
        }

        // ---- Voice ----

        [Fact]
        public void The_voice_landing_offers_the_google_pin_when_the_cloud_turns_google_on()
        {
            SignedIn("voice");
            // The Google toggle is read from Preferences with a default of false. The cloud must
            // turn it on after sign-in.
            Ui.Until(() => Preferences.Get("ShowGoogleActions", false), "the Google feature toggle");
            Assert.True(Open<VoiceSetupLandingViewModel>(Settings.NavigateToVoiceSetupCommand).ShowGoogleActions);
        }

        [Fact]
        public void Voice_readiness_flags_two_sites_of_one_name_and_a_new_name_fixes_them()
        {
            var (owner, member) = (Ui.NewEmail("acct-vo"), Ui.NewEmail("acct-vm"));
            // Both accounts sign in once, the member first and then the owner. The site and
            // invitation below are made while the owner is signed in.
            Ui.SignIn(member);
            Ui.SignIn(owner);
            var shared = Call(() => Api.CreateSite(new AddSiteRequest { SiteDetails = new AddEditDirectSite { Name = "Home" } }));
            // The invitation call must return 1 for the one user invited.
            Assert.Equal(1, Call(() => Api.InviteUserToSite(new DirectSiteInvitation { SiteId = shared.Id, EmailAddress = member })));
            // The member's address contains '@', so SignedIn uses it as it is rather than making a
            // new address.
            SignedIn(member);
            var mine = NewSite("Home");
            // The member has exactly one site invitation. Accepting it gives the member two sites
            // named "Home".
            var invitation = Call(() => Api.GetNotifications()).Single(n => n.NotificationType == NotificationType.SiteInvitation);
            Call(() => Api.RespondToSiteInvite(new DirectSiteInvitationResponse { NotificationId = invitation.Id, SiteId = shared.Id, Accepted = true }));

            var test = Readiness();
            // Both sites of the same name are site rows in error.
            Assert.Equal(2, Ui.OnMain(() => test.VoiceTestResults.Count(r => r.IsSite && r.IsError)));
            // Renaming the member's own site is enough, since the shared one keeps "Home".
            Ui.OnMain(() => test.VoiceTestResults.First(r => r.SiteId == mine.Id).NewSiteName = "Beach House");
            Ui.Tap(test.NextCommand);
            Ui.Until(() => test.AllSitesReady && test.CanNavigate, "all sites ready");
            // The new name must be saved for the renamed site in the cloud.
            Assert.Equal("Beach House", Call(() => Api.GetSites()).Single(s => s.Id == mine.Id).Name);
            // With all sites ready, Next leads on to account linking.
            Ui.Tap(test.NextCommand);
            Ui.ViewModel<VoiceLinkAccountViewModel>();
        }

        [Fact]
        public void Voice_readiness_refuses_names_still_alike_and_fixes_a_zone_with_a_picked_name()
        {
            SignedIn("zones");
            var site = NewSite("Flat");
            NewSite("Cottage");
            // Flat gets a zone named "Den". That zone is the only zone row in the test and is
            // expected in error.
            Call(() => Api.CreateZone(new AddZoneRequest { ZoneDetails = new AddEditDirectZone { SiteId = site.Id, ZoneName = "Den" } }));
            var test = Readiness();
            var zone = Ui.OnMain(() => test.VoiceTestResults.Single(r => !r.IsSite));
            Assert.True(zone.IsError);

            // Renaming Flat to Cottage would leave two sites named Cottage, so Next must refuse
            // with the not-unique message.
            Ui.OnMain(() => test.VoiceTestResults.First(r => r.SiteId == site.Id && r.IsSite).NewSiteName = "Cottage");
            Ui.Tap(test.NextCommand);
            Assert.Equal(Messages.TestVoice_SiteNamesNotUnique.Title, CloseMessage());
            // Clearing the new name leaves Flat as it was before the zone is handled.
            Ui.OnMain(() => test.VoiceTestResults.First(r => r.SiteId == site.Id && r.IsSite).NewSiteName = null);

            Ui.Tap(test.OpenPickerCommand, zone);
            var picker = Ui.ViewModel<DialogSFPickerViewModel>();
            Ui.Until(() => picker.ListItems?.Count > 0, "the zone names");
            // "Office" is chosen from the picker's list of zone names, and OK puts it on the zone
            // row.
            Ui.OnMain(() => picker.SelectedListItem = picker.ListItems.First(i => i.DisplayName == "Office"));
            Ui.Tap(picker.OKCommand);
            Ui.Until(() => zone.NewPredefinedZone?.Name == "Office", "the picked name on the zone");
            Ui.Tap(test.NextCommand);
            Ui.Until(() => test.AllSitesReady, "all sites ready");
            // The zone must be renamed in the cloud to the picked name.
            Assert.Equal("Office", Call(() => Api.GetZonesForSite(site.Id)).Single().ZoneName);
        }

        [Fact]
        public void Linking_an_assistant_opens_its_app_or_its_store_page()
        {
            SignedIn("link");
            var landing = Open<VoiceSetupLandingViewModel>(Settings.NavigateToVoiceSetupCommand);
            var link = Open<VoiceLinkAccountViewModel>(landing.NavigateToLinkAccountCommand);
            foreach (var (command, app) in new[] { (link.NavigateToAlexaCommand, "com.amazon.dee.app"), (link.NavigateToGoogleCommand, "com.google.android.apps.chromecast.app") })
            {
                Ui.Tap(command);
                // Each command must end with an intent for that app's store details page.
                Ui.Until(() => Intents.Started.LastOrDefault()?.DataString == "market://details?id=" + app, app + " in the store");
            }
        }

        [Fact]
        public void A_four_digit_confirmation_pin_is_saved()
        {
            SignedIn("pin");
            var pin = OpenPin();
            // The four parts make "4321", and Update must then return to the landing page.
            Ui.OnMain(() => { pin.VoicePin.Part1 = "4"; pin.VoicePin.Part2 = "3"; pin.VoicePin.Part3 = "2"; pin.VoicePin.Part4 = "1"; return 0; });
            Ui.Tap(pin.UpdateCommand);
            Ui.ViewModel<VoiceSetupLandingViewModel>();
            Assert.Equal("4321", Cloud.VoicePin);
            // The PIN must be saved both in the cloud and in the cached user.
            Assert.Equal("4321", Call(() => Authentication.GetUserFromCache()).VoicePin);
        }

        // ---- helpers ----

        static IApiService Api => Ui.App.Container.Resolve<IApiService>();
        static DialogMessages Messages => Ui.App.Container.Resolve<DialogMessages>();
        /// <summary>
        /// Each read of Cloud fetches the user details again, so a snapshot needs a local variable.
        /// </summary>
        static User Cloud => Call(() => Api.GetUserDetails());
        /// <summary>
        /// Task.Run starts the async call on a pool thread. GetAwaiter().GetResult() blocks for it
        /// and rethrows the call's own exception rather than an AggregateException.
        /// </summary>
        static T Call<T>(Func<Task<T>> call) => Task.Run(call).GetAwaiter().GetResult();
        static void Call(Func<Task> call) => Task.Run(call).GetAwaiter().GetResult();
        /// <summary>
        /// Single throws unless exactly one MainPage is stacked.
        /// </summary>
        static MainPage Main => Ui.OnMain(() => Ui.Stack.OfType<MainPage>().Single());
        /// <summary>
        /// The sites tab is the main page's first child. Its binding context is the view model.
        /// </summary>
        static SitesPageNewViewModel Sites => Ui.OnMain(() => (SitesPageNewViewModel)Main.Children[0].BindingContext);
        /// <summary>The settings tab, selected as the user taps it.</summary>
        static SettingsPageViewModel Settings => Ui.OnMain(() => { var main = Main; main.CurrentPage = main.Children[2]; return (SettingsPageViewModel)main.CurrentPage.BindingContext; });
        /// <summary>
        /// The app's parent activity or window is cast to an Activity, which the lifecycle helpers
        /// below drive.
        /// </summary>
        static Activity Activity => Ui.OnMain(() => (Activity)Ui.App.ParentActivityOrWindow);

        /// <summary>A new user signed in, past the welcome page, on the main page; returns the e-mail address.</summary>
        static string SignedIn(string name)
        {
            // A name with '@' is taken as an existing address. Any other name makes a new address
            // prefixed "acct-".
            var email = name.Contains('@') ? name : Ui.NewEmail("acct-" + name);
            Ui.SignIn(email);
            // A new account may stop on the welcome page. It is passed only if it shows.
            if (Ui.TryUntil(() => Ui.Top is WelcomePage, 5)) Ui.Tap(Ui.ViewModel<WelcomePageViewModel>().NextCommand);
            Ui.Until(() => Ui.Top is MainPage, "the main page");
            return email;
        }

        /// <summary>On the login screen, the country known (as after any sign-in).</summary>
        static void SignedOut()
        {
            // An empty cached country name means a sign-in is done first, so the country is known
            // afterwards.
            if (string.IsNullOrEmpty(Call(() => Authentication.GetUserCountryFromCache()).Name)) SignedIn("country-first");
            // Sign-out runs only when the login screen is not already on top.
            if (Ui.OnMain(() => Ui.Top is not LoginSignup)) Ui.OnMain(() => Ui.App.SignOutUser());
            Ui.Until(() => Ui.Top is LoginSignup, "the login screen");
        }

        static DirectSite NewSite(string name)
        {
            // The site is created in the cloud directly. The app's refresh then has to bring it
            // into its cache.
            var site = Call(() => Api.CreateSite(new AddSiteRequest { SiteDetails = new AddEditDirectSite { Name = name } }));
            Ui.Tap(Sites.RefreshDataCommand);
            // A missing or failing cache read becomes an empty list, so the check keeps polling
            // instead of throwing. Wait blocks for the single value.
            Ui.Until(() => BlobCache.LocalMachine.GetObject<List<DirectSite>>(CacheKeys.Sites).Catch(Observable.Return(new List<DirectSite>()))
                .Wait().Any(s => s.Id == site.Id), "the new site in the app's sites");
            return site;
        }

        static T Open<T>(ICommand command)
        {
            // The command is tapped, and the returned view model must be the one on top.
            Ui.Tap(command);
            return Ui.ViewModel<T>();
        }

        static VoiceConfirmationPinViewModel OpenPin()
        {
            var landing = Open<VoiceSetupLandingViewModel>(Settings.NavigateToVoiceSetupCommand);
            return Open<VoiceConfirmationPinViewModel>(landing.NavigateToConfirmationPinCommand);
        }

        static TestVoiceReadinessViewModel Readiness()
        {
            var test = Open<TestVoiceReadinessViewModel>(Open<VoiceSetupLandingViewModel>(Settings.NavigateToVoiceSetupCommand).NavigateToTestVoiceReadinessCommand);
            // The view model is returned only once results exist and the page is free for taps.
            Ui.Until(() => test.HasResults && test.CanNavigate, "the voice test results");
            return test;
        }

        /// <summary>The login help menu's item with this text.</summary>
        static void Help(string item)
        {
            var login = Ui.ViewModel<LoginSignupViewModel>();
            // The login page must be free before the help menu opens.
            Ui.Until(() => login.CanNavigate, "the login screen free");
            Ui.Tap(login.NeedHelpCommand);
            var menu = Ui.ViewModel<ContextDialogViewModel>();
            // Items are matched by their translated text, so the key is translated the same way
            // first. Single throws if no item or more than one matches.
            Ui.Tap(menu.ActionSelectedCommand, Ui.OnMain(() => menu.ContextDialogConfig.DialogItems.Single(i => i.Text == Text(item))));
            // Done means the menu is gone and either another page is on top or the login page is
            // free again.
            Ui.Until(() => Ui.Top is not ContextDialog && (Ui.Top is not LoginSignup || login.CanNavigate), item + " done");
        }

        /// <summary>The country picker on top, once it has marked the country the app knows.</summary>
        static CountryPickerViewModel Picker()
        {
            var picker = Ui.ViewModel<CountryPickerViewModel>();
            // The picker is ready once it has marked a country and is free for taps. Other reads
            // that marked country.
            Ui.Until(() => picker.SelectedListItem != null && picker.CanNavigate, "the countries, mine marked");
            return picker;
        }

        /// <summary>A country (English name) other than the one marked.</summary>
        static string Other(CountryPickerViewModel picker) => Ui.OnMain(() => picker.SelectedListItem.Name == "Germany" ? "France" : "Germany");

        /// <summary>Picks the country and taps Update.</summary>
        static void Pick(CountryPickerViewModel picker, string country)
        {
            // The country is selected by its English name, then OK applies the change.
            Ui.Tap(picker.CountrySelectedCommand, Ui.OnMain(() => picker.ListItems.First(c => c.Name == country)));
            Ui.Tap(picker.OKCommand);
        }

        /// <summary>
        /// The key is run through TranslateExtension, so the comparison is against the text the
        /// menu shows.
        /// </summary>
        static string Text(string key) => (string)((Xamarin.Forms.Xaml.IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);

        /// <summary>Taps button <paramref name="index"/> of the CommonDialog on top.</summary>
        static void Answer(int index)
        {
            var dialog = Ui.ViewModel<CommonDialogViewModel>();
            // The button at the given index of the top dialog's config is passed to its command.
            Ui.Tap(dialog.ButtonTappedCommand, Ui.OnMain(() => dialog.Config.Buttons[index]));
            // The dialog counts as closed once the top page's binding context is another object.
            Ui.Until(() => Ui.Top?.BindingContext != dialog, "the dialog closed");
        }

        /// <summary>The CommonDialog on top: its title, once its first button is tapped.</summary>
        static string CloseMessage()
        {
            // The title is read before the dialog is answered and closed.
            var title = Ui.ViewModel<CommonDialogViewModel>().Config.TitleText;
            Answer(0);
            return title;
        }

        static void Post(string hook, object body)
        {
            using var http = new HttpClient();
            // EnsureSuccessStatusCode throws on a non-success status, so a failing test hook fails
            // the test at once.
            http.PostAsJsonAsync("http://127.0.0.1:5080/test/" + hook, body).GetAwaiter().GetResult().EnsureSuccessStatusCode();
        }

        /// <summary>
        /// The version goes to the hook as a bare JSON string.
        /// </summary>
        static void MinimumVersion(string version) => Post("minimum-app-version", version);

        /// <summary>
        /// The title is used as the content too.
        /// </summary>
        static void Notify(string email, string title) => Post("notifications", new { Email = email, Title = title, Content = title });

        /// <summary>
        /// The data dictionary is delivered as a remote message, the way a push reaches the phone.
        /// </summary>
        static void Push(Dictionary<string, string> data) => FirebaseMessagingService.Deliver(new RemoteMessage("fcm", data));

        // The activity's lifecycle as Android runs it: home (pause, stop), back to the app (restart, start,
        // resume), and a new start of the app's activity (the old one destroyed), from the launcher or an intent.
        static void Sleep() { var a = Activity; a.PerformPause(); a.PerformStop(); }

        /// <summary>
        /// Coming back to the app runs restart, start and resume, in that order.
        /// </summary>
        static void Resume() { var a = Activity; a.PerformRestart(); a.PerformStart(); a.PerformResume(); }

        static void Restart(Intent intent = null)
        {
            var old = Activity;
            var oldApp = Ui.App;
            old.PerformPause();
            old.PerformStop();
            // The old activity is taken all the way down to destroyed before the new one is made.
            old.PerformDestroy();
            // The old app object is gone with its activity: it hears no more messages.
            MessagingCenter.Unsubscribe<NotificationReceivedMessage>(oldApp, "NotificationRecieved");
            MessagingCenter.Unsubscribe<OpenNotificationMessage>(oldApp, "OpenNotificationMessage");
            // Without an intent the start is a plain main-action launch, as from the launcher.
            var activity = new MainActivity { Intent = intent ?? new Intent(Intent.ActionMain) };
            activity.PerformCreate();
            activity.PerformStart();
            activity.PerformResume();
            // The start is over when a new app object exists and a page other than the loading
            // page is on top.
            Ui.Until(() => Ui.App != oldApp && Ui.Top != null && Ui.Top is not LoadingPage, "the app started again");
        }
    }
}
