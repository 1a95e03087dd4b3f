// Users and sharing, and the notifications page: each job as the phone runs it, through the app's own view
// models against the cloud stand-in, with users sharing a site; then the rules and error paths they rest on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using MobileControls.Views;
using Prism.Ioc;
using TorreVia.Common.Constants;
using TorreVia.Interfaces;
using TorreVia.Model;
using TorreVia.Common.Utils;
using TorreVia.ViewModels;
using TorreVia.Views;
using Xunit;

namespace TorreVia.Tests
{
    /// <summary>
    /// Tests in the "app" collection are not run in parallel with each other by xUnit, and these
    /// steps need that: they sign users in and out and drive the app's single page stack, reached
    /// through Ui.
    /// </summary>
    [Collection("app")]
    public class UsersAndNotificationsTests
    {
        // ---- Users ----

        [Fact]
        public void The_users_of_all_sites_and_of_one_site_are_listed()
        {
            // SharedSite leaves the owner signed in. The owner's second site, with one pending
            // invitation, gives the all-sites list two groups of two rows: owner and member, then
            // owner and invitation, hence 4.
            var shared = SharedSite();
            var other = NewSite("Other");
            Invite(other.Id, "users-c@example.com");

            var users = OpenUsers();
            Ui.Until(() => Rows(users).Length == 4, "the users of both sites");
            // Both sides are sorted by site name, so the order in which the page shows its groups
            // does not matter.
            Assert.Equal(new[] { shared.Site.Name, other.Name }.OrderBy(n => n), Ui.OnMain(() => users.SiteUsers.Select(g => g.Key).OrderBy(n => n)));
            // The owner's row joins two translated words with a space; the accepted member's row
            // shows the member's email, and the invitation's row shows the invitation-sent text.
            Assert.Equal(Text("Owner") + " " + Text("You"), Rows(users).First(u => u.SiteId == shared.Site.Id).Subtitle);
            Assert.Equal(shared.Member, Rows(users).Single(u => u.RoleName == "Secondary" && !u.IsPendingInvitation).Subtitle);
            Assert.Equal(Text("InvitationSent"), Rows(users).Single(u => u.IsPendingInvitation).Subtitle);
            Ui.Tap(users.NavigateBackToSettingsCommand);

            Ui.Tap(Sites.OpenSiteSettingsCommand); // the shared site stays the one selected

            // Reached from site settings, the same users page lists only the selected site, so the
            // other site's owner and invitation drop out and 2 rows are left.
            Ui.Tap(Ui.ViewModel<SiteSettingsPageViewModel>().NavigateToSiteUsersCommand);
            var siteUsers = Ui.ViewModel<UsersPageViewModel>();
            Ui.Until(() => Rows(siteUsers).Length == 2, "the users of the shared site");
            Assert.All(Rows(siteUsers), u => Assert.Equal(shared.Site.Id, u.SiteId));
        }

        [Fact]
        public void A_user_is_invited_by_email_to_the_site_picked()
        {
            // A freshly signed-in user owns just this one site, which is why the picker waits for
            // exactly one entry.
            var site = Owner("a");
            var users = OpenUsers();
            Ui.Tap(users.NavigateToAddUserCommand);
            var picker = Ui.ViewModel<SelectSiteViewModel>();
            Ui.Until(() => picker.Sites?.Count == 1, "my site to pick");
            Ui.Tap(picker.SiteSelectedCommand, Ui.OnMain(() => picker.Sites[0]));
            var input = Ui.ViewModel<DialogEmailAddressInputViewModel>();
            // The spaces around the address matter: the check below expects the stored email
            // without them, so the app trims what was typed before sending it.
            Ui.OnMain(() => input.SiteInvitation.EmailAddress = "  users-c@example.com "); // as typed
            Ui.Tap(input.ButtonTappedCommand, "OK");

            Ui.Until(() => Rows(users).Any(u => u.IsPendingInvitation), "the invitation on the users page");
            // The invitation is read back from the API, not only from the page, to show that it
            // reached the cloud for the site that was picked.
            var invited = Assert.Single(Call(() => Api.GetAllUsersForSites()), u => u.IsPendingInvitation);
            Assert.Equal((site.Id, "users-c@example.com"), (invited.SiteId, invited.Email));
        }

        [Fact]
        public void A_pending_invitation_is_viewed_and_removed()
        {
            var site = Owner("a");
            Invite(site.Id, "users-c@example.com");
            var users = OpenUsers();
            Ui.Until(() => Rows(users).Any(u => u.IsPendingInvitation), "the invitation");

            // Outside selection mode, a tap on a row opens that person's dialog instead of ticking
            // the row.
            Ui.Tap(users.SelectUserCommand, Rows(users).Single(u => u.IsPendingInvitation));
            var dialog = Ui.ViewModel<DialogUserViewModel>();
            Assert.False(dialog.CanTransfer); // an invitation cannot be made owner
            // The delete button is followed by the right button, which confirms the removal, as
            // the empty list below shows.
            Ui.Tap(dialog.DeleteCommand);
            Ui.Tap(dialog.RightButtonCommand);

            Ui.Until(() => !Rows(users).Any(u => u.IsPendingInvitation), "the invitation gone from the list");
            // In these tests the API lists a site's users only while someone besides the owner is
            // on it, so an empty result means only the owner is left.
            Assert.Empty(Call(() => Api.GetAllUsersForSites()));
        }

        [Fact]
        public void A_member_and_an_invitation_are_removed_at_once()
        {
            var shared = SharedSite();
            Invite(shared.Site.Id, "users-c@example.com");
            var users = OpenUsers();
            // The three rows are the owner, the accepted member and the new invitation.
            Ui.Until(() => Rows(users).Length == 3, "owner, member and invitation");

            Ui.Tap(users.UserOptionsCommand);
            // The options sheet item is picked by its position, passed as text.
            Ui.Tap(Ui.ViewModel<DialogUserOptionsViewModel>().ContextItemTappedCommand, "0"); // Select
            Ui.Until(() => users.InDeleteMode, "selection mode");
            // In selection mode each tap toggles a row's tick, and the owner is skipped. That
            // leaves the member and the invitation, two in all.
            foreach (var user in Rows(users).Where(u => u.RoleName != "Primary")) Ui.Tap(users.SelectUserCommand, user);
            // The title becomes the selected count followed by the translated word.
            Assert.Equal("2 " + Text("Selected"), users.Title);
            Ui.Tap(users.DeleteAllSelectedCommand);
            // More than one row selected brings the multi-user question, and Button2 is the answer
            // that goes on with the removal.
            Answer(EDialogMessageId.DeleteUser_Multi_Confirmation, "Button2");

            Ui.Until(() => !users.InDeleteMode && users.HasNoUsers, "the site no longer shared");
            Assert.Empty(Call(() => Api.GetAllUsersForSites()));
            // The toast reports the same count, 2; Last() is the newest toast recorded.
            Assert.Equal("2 " + Text("UsersDeleted"), MobileControls.Android.MobileControls.Toasts.Last().Message);
        }

        [Fact]
        public void Ownership_of_a_site_is_transferred_to_a_member()
        {
            var shared = SharedSite();
            Ui.Tap(Sites.OpenSiteSettingsCommand);
            Ui.Tap(Ui.ViewModel<SiteSettingsPageViewModel>().NavigateToTransferOwnershipCommand);
            var transfer = Ui.ViewModel<TransferOwnershipPageViewModel>();
            Ui.Until(() => transfer.SiteUsers?.Count == 1, "the member to promote");
            // Picking the only member opens the user dialog, where the right button promotes them.
            Ui.Tap(transfer.UserSelectedCommand, Ui.OnMain(() => transfer.SiteUsers[0]));
            Ui.Tap(Ui.ViewModel<DialogUserViewModel>().RightButtonCommand); // Promote

            // Waiting for the site settings page shows that the transfer page has closed before
            // the cloud is checked.
            Ui.ViewModel<SiteSettingsPageViewModel>();
            // The former owner still sees the site, now as Secondary, while the member's row now
            // carries the Primary role.
            Assert.Equal("Secondary", Call(() => Api.GetSites()).Single().RoleName);
            Assert.Equal(shared.Member, Call(() => Api.GetAllUsersForSites()).Single(u => u.RoleName == "Primary").Email);
        }

        // ---- Notifications ----

        [Fact]
        public void Notifications_are_listed_newest_first_with_the_unread_count()
        {
            // The three notifications were posted First to Third, so newest first reverses them,
            // and none has been read yet.
            var page = SignedInWithNotifications("First", "Second", "Third");
            Assert.Equal(new[] { "Third", "Second", "First" }, Titles(page));
            Assert.Equal("3 " + Text("NewNotifications"), page.Subtitle);
        }

        [Fact]
        public void Notifications_are_sorted_oldest_first()
        {
            var page = SignedInWithNotifications("First", "Second", "Third");
            Ui.Tap(page.SelectSortingCommand);
            // The sorting dialog takes its choice as a position given as text.
            Ui.Tap(Ui.ViewModel<DialogSortingViewModel>().ButtonTappedCommand, "1"); // Oldest
            // The new order shows up on its own time, so the test waits for it before comparing
            // the whole list.
            Ui.Until(() => Titles(page)[0] == "First", "the oldest first");
            Assert.Equal(new[] { "First", "Second", "Third" }, Titles(page));
            Assert.Equal(Text("Oldest"), page.SortingText);
        }

        [Fact]
        public void Notifications_are_selected_one_by_one_and_all_at_once()
        {
            var page = SignedInWithNotifications("First", "Second", "Third");
            // In selection mode a tap on a notification ticks it instead of opening its details.
            Options(page, NotificationContextResultCodes.Select);
            // In newest-first order, index 1 is "Second".
            Ui.Tap(page.NotificationSelectedCommand, Ui.OnMain(() => page.Notifications[1]));
            Assert.Equal("1 " + Text("Selected"), page.Title);
            // The notifications page is still on top, so no details page was pushed.
            Assert.IsType<NotificationsPage>(Ui.Top); // a tap selects instead of opening

            Options(page, NotificationContextResultCodes.SelectAll);
            Ui.Until(() => page.Notifications.All(n => n.IsSelected), "all selected");
            // Picking the same item again when every row is ticked clears all the ticks.
            Options(page, NotificationContextResultCodes.SelectAll); // now "deselect all"
            Ui.Until(() => page.Notifications.All(n => !n.IsSelected), "none selected");
            // With nothing ticked, the title goes back to the prompt text instead of a count.
            Assert.Equal(Text("SelectNotification"), page.Title);
        }

        [Fact]
        public void All_notifications_are_marked_read()
        {
            var page = SignedInWithNotifications("First", "Second");
            // Mark as read acts on every notification, on the page and in the cloud, so the
            // subtitle count and the API's unread count both become 0.
            Options(page, NotificationContextResultCodes.MarkAsRead);
            Ui.Until(() => page.Notifications.All(n => n.IsRead), "all read");
            Assert.Equal("0 " + Text("NewNotifications"), page.Subtitle);
            Assert.Equal(0, Call(() => Api.GetUnreadNotificationCount()));
        }

        [Fact]
        public void The_selected_notifications_are_deleted()
        {
            var page = SignedInWithNotifications("First", "Second", "Third");
            Options(page, NotificationContextResultCodes.Select);
            // The rows other than "Second" are copied on the main thread first, then each copy is
            // tapped.
            foreach (var n in Ui.OnMain(() => page.Notifications.Where(x => x.Title != "Second").ToList())) Ui.Tap(page.NotificationSelectedCommand, n);
            Ui.Tap(page.DeleteAllSelectedCommand);
            // Two selected rows bring the multi-item question, and Button2 goes on with the
            // delete.
            Answer(EDialogMessageId.DeleteNotification_Multi_Confirmation, "Button2");

            Ui.Until(() => Titles(page).SequenceEqual(new[] { "Second" }), "only the one not selected");
            // Deleting ends selection mode.
            Assert.False(page.InDeleteMode);
            Assert.Equal("Second", Call(() => Api.GetNotifications()).Single().Title);

            // The one left, by a swipe on its row and a tap on the delete area that the swipe reveals.
            SwipeAndTapRevealed(Ui.OnMain(() => page.Notifications[0]));
            // A delete of one row asks the single-item question instead.
            Answer(EDialogMessageId.DeleteNotification_Single_Confirmation, "Button2");
            Ui.Until(() => page.HasNoNotifications, "no notification left");
            Assert.Empty(Call(() => Api.GetNotifications()));
        }

        [Fact]
        public void A_site_invitation_is_read_and_accepted_from_its_notification()
        {
            // The member signs in once before the owner, as SharedSite also does, and signs in
            // again after the invitation so the invitation is seen as theirs.
            var member = Ui.NewEmail("users-b");
            Ui.SignIn(member);
            var site = Owner("a");
            Invite(site.Id, member);
            Ui.SignIn(member);
            // The member's only notification is the site invitation.
            var page = OpenNotifications(1);

            Ui.Tap(page.NotificationSelectedCommand, Ui.OnMain(() => page.Notifications[0]));
            var details = Ui.ViewModel<NotificationDetailsViewModel>();
            // Only a site invitation shows the accept and decline buttons.
            Assert.True(details.ShowInvitationButtons);
            Assert.Equal(0, Call(() => Api.GetUnreadNotificationCount())); // read when opened
            Ui.Tap(details.InvitationButtonTappedCommand, "Accept");
            // The granted-access message is closed with Button1.
            Answer(EDialogMessageId.SiteAccess_Granted, "Button1");

            // The member now sees exactly that one site, with the Secondary role.
            Assert.Equal(("Secondary", site.Id), Call(() => Api.GetSites()).Select(s => (s.RoleName, s.Id)).Single());
            // Once answered, the invitation's notification is gone from the page the test came
            // back to.
            Ui.Until(() => page.HasNoNotifications, "the answered invitation gone");
        }

        // ---- Rules and error paths ----

        [Fact]
        public void An_invalid_email_address_is_refused_and_nothing_is_sent()
        {
            var site = Owner("a");
            var users = OpenUsers();
            Ui.Tap(users.NavigateToAddUserCommand);
            var picker = Ui.ViewModel<SelectSiteViewModel>();
            Ui.Until(() => picker.Sites?.Count == 1, "my site to pick");
            Ui.Tap(picker.SiteSelectedCommand, Ui.OnMain(() => picker.Sites[0]));
            var input = Ui.ViewModel<DialogEmailAddressInputViewModel>();
            // None of these addresses can pass: empty, blank, no at sign, no dot after it, a space
            // inside, and two at signs.
            foreach (var address in new[] { "", "   ", "users-c", "users-c@example", "users c@example.com", "users-c@@example.com" })
            {
                Ui.OnMain(() => input.SiteInvitation.EmailAddress = address);
                Ui.Tap(input.ButtonTappedCommand, "OK");
                // The dialog stays on top, so a refused address never closes it.
                Assert.Same(input, Ui.OnMain(() => Ui.Top.BindingContext)); // the dialog stays open, showing the error
                // The errors for the EmailAddress property must hold at least one message; the
                // address is the failure text, naming which one slipped through.
                Assert.True(input.SiteInvitation.Errors[nameof(DirectSiteInvitation.EmailAddress)].Count > 0, address);
            }
            // No invitation was sent for any of them.
            Assert.Empty(Call(() => Api.GetAllUsersForSites()));
            Ui.Tap(input.ButtonTappedCommand, "Cancel");
            // Cancel closes the dialog and goes back to the site picker.
            Ui.Until(() => Ui.Top?.BindingContext == picker, "the dialog closed");
        }

        [Fact]
        public void Invitations_the_cloud_refuses_give_the_apps_messages()
        {
            var shared = SharedSite();
            Invite(shared.Site.Id, "users-c@example.com");
            var messages = Ui.App.Container.Resolve<DialogMessages>();
            var users = OpenUsers();
            Ui.Tap(users.NavigateToAddUserCommand);
            var picker = Ui.ViewModel<SelectSiteViewModel>();
            Ui.Until(() => picker.Sites?.Count == 1, "my site to pick");
            // The cloud refuses three cases: an invitation already pending, a member's address in
            // upper case (matched regardless of case), and the owner's own address.
            foreach (var (address, message) in new[]
            {
                ("users-c@example.com", messages.AddUser_InviteAlreadyPending),
                (shared.Member.ToUpperInvariant(), messages.AddUser_UserAlreadyHasAccess),
                (shared.Owner, messages.AddUser_YouAlreadyHaveAccess),
            })
            {
                // Each round reopens the email dialog from the picker, because the message for the
                // refusal is closed in between.
                Ui.Tap(picker.SiteSelectedCommand, Ui.OnMain(() => picker.Sites[0]));
                var input = Ui.ViewModel<DialogEmailAddressInputViewModel>();
                Ui.OnMain(() => input.SiteInvitation.EmailAddress = address);
                Ui.Tap(input.ButtonTappedCommand, "OK");
                // CloseMessage returns the title of the app's message, which must be the one in
                // DialogMessages for that refusal.
                Assert.Equal(message.Title, CloseMessage());
            }
            // The 3 are the owner, the member and the earlier invitation, so none of the refused
            // addresses was added.
            Assert.Equal(3, Call(() => Api.GetAllUsersForSites()).Count);
        }

        [Fact]
        public void Removing_with_nothing_selected_or_cancelled_removes_nothing()
        {
            var messages = Ui.App.Container.Resolve<DialogMessages>();
            var page = SignedInWithNotifications("First", "Second");
            Options(page, NotificationContextResultCodes.Select);
            // In selection mode with nothing ticked, delete shows a message and asks no question.
            Ui.Tap(page.DeleteAllSelectedCommand);
            Assert.Equal(messages.Notifications_NothingSelectedToDelete.Title, CloseMessage());
            // Clear notifications asks the multi-item question, and Button1 is taken here, so
            // nothing is deleted.
            Options(page, NotificationContextResultCodes.ClearNotifications);
            Answer(EDialogMessageId.DeleteNotification_Multi_Confirmation, "Button1"); // Cancel
            // Cancelling still ends selection mode and clears every tick.
            Ui.Until(() => !page.InDeleteMode && page.Notifications.All(n => !n.IsSelected), "the selection ended");
            Assert.Equal(2, Call(() => Api.GetNotifications()).Count);
            // The notifications page is left before another user signs in for the users part.
            Ui.Tap(page.BackCommand);

            var site = Owner("a");
            Invite(site.Id, "users-c@example.com");
            var users = OpenUsers();
            Ui.Until(() => Rows(users).Length == 2, "owner and invitation");
            // EnterDeleteModeCommand starts selection mode directly, without the options sheet.
            Ui.Tap(users.EnterDeleteModeCommand);
            Ui.Tap(users.DeleteAllSelectedCommand);
            Assert.Equal(messages.Users_NothingSelectedToDelete.Title, CloseMessage());
            Ui.Tap(users.SelectUserCommand, Rows(users).Single(u => u.RoleName == "Primary")); // the owner cannot be ticked
            Assert.DoesNotContain(Rows(users), u => u.IsSelected);
            Ui.Tap(users.SelectUserCommand, Rows(users).Single(u => u.IsPendingInvitation));
            Ui.Tap(users.DeleteAllSelectedCommand);
            // One ticked invitation brings the single-user question, and Button1 cancels it.
            Answer(EDialogMessageId.DeleteUser_Single_Confirmation, "Button1"); // Cancel
            Ui.Until(() => !users.InDeleteMode, "the selection ended");
            // The 2 are the owner and the invitation that was kept.
            Assert.Equal(2, Call(() => Api.GetAllUsersForSites()).Count);
        }

        [Fact]
        public void A_removal_the_cloud_does_only_in_part_gives_the_error_and_reloads()
        {
            var site = Owner("a");
            Invite(site.Id, "users-c@example.com");
            Invite(site.Id, "users-d@example.com");
            var users = OpenUsers();
            Ui.Until(() => Rows(users).Length == 3, "owner and two invitations");
            Ui.Tap(users.UserOptionsCommand);
            // Select all ticks both invitations and leaves the owner unticked, so the count
            // reaches 2, not 3.
            Ui.Tap(Ui.ViewModel<DialogUserOptionsViewModel>().ContextItemTappedCommand, "1"); // Select all
            Ui.Until(() => Rows(users).Count(u => u.IsSelected) == 2, "both invitations selected");
            // Meanwhile one invitation is withdrawn elsewhere: the cloud removes only the other one.
            Assert.True(Call(() => Api.RemoveUserFromSite(Rows(users).First(u => u.IsPendingInvitation))));
            Ui.Tap(users.DeleteAllSelectedCommand);
            Answer(EDialogMessageId.DeleteUser_Multi_Confirmation, "Button2");

            // Only one of the two removals can succeed, and the app reports that as the
            // delete-users error.
            Assert.Equal(Ui.App.Container.Resolve<DialogMessages>().DeleteUsers_Error.Title, CloseMessage());
            // After the error the page reloads from the cloud. With only the owner left, the site
            // counts as not shared and the list is empty.
            Ui.Until(() => !users.InDeleteMode && users.HasNoUsers, "the list reloaded from the cloud");
        }

        [Fact]
        public void Removing_an_invitation_to_one_site_keeps_that_persons_membership_of_another()
        {
            var shared = SharedSite();
            var other = NewSite("Other");
            // The member of the shared site is also invited to the other site, so one email stands
            // for a membership and an invitation at the same time. The five rows are two on the
            // shared site and three on the other.
            Invite(other.Id, shared.Member);
            Invite(other.Id, "users-c@example.com");
            var users = OpenUsers();
            Ui.Until(() => Rows(users).Length == 5, "the users of both sites");
            // Finds the invitation by site and email, so the same person's row on the shared site
            // never matches.
            DirectSiteUser Invitation() => Rows(users).SingleOrDefault(u => u.SiteId == other.Id && u.Email == shared.Member);
            void AssertMembershipKept()
            {
                Assert.Contains(Rows(users), u => u.SiteId == shared.Site.Id && u.Email == shared.Member);
                // The app's cached list under "SiteUsers" is checked too, so the removal must not
                // drop the person's other membership from the cache either.
                Assert.Contains(BlobCache.LocalMachine.GetObject<List<DirectSiteUser>>("SiteUsers").Wait(), u => u.SiteId == shared.Site.Id && u.Email == shared.Member);
            }

            // Removed alone, from the person's dialog.
            Ui.Tap(users.SelectUserCommand, Invitation());
            var dialog = Ui.ViewModel<DialogUserViewModel>();
            Ui.Tap(dialog.DeleteCommand);
            Ui.Tap(dialog.RightButtonCommand);
            Ui.Until(() => Invitation() == null, "the invitation gone");
            AssertMembershipKept();

            // Removed with the selection.
            Invite(other.Id, shared.Member);
            // The invitation was made again through the API, so the page must be refreshed to show
            // it.
            Ui.Tap(users.RefreshUsersCommand);
            Ui.Until(() => Invitation() != null, "the invitation again");
            Ui.Tap(users.EnterDeleteModeCommand);
            Ui.Tap(users.SelectUserCommand, Invitation());
            Ui.Tap(users.DeleteAllSelectedCommand);
            // One ticked row brings the single-user question, and Button2 goes on with the
            // removal.
            Answer(EDialogMessageId.DeleteUser_Single_Confirmation, "Button2");
            Ui.Until(() => Invitation() == null && !users.InDeleteMode, "the invitation gone again");
            AssertMembershipKept();
        }

        [Fact]
        public void A_transfer_to_someone_who_has_left_gives_the_transfer_error()
        {
            var shared = SharedSite();
            Ui.Tap(Sites.OpenSiteSettingsCommand);
            Ui.Tap(Ui.ViewModel<SiteSettingsPageViewModel>().NavigateToTransferOwnershipCommand);
            var transfer = Ui.ViewModel<TransferOwnershipPageViewModel>();
            Ui.Until(() => transfer.SiteUsers?.Count == 1, "the member to promote");
            var member = Ui.OnMain(() => transfer.SiteUsers[0]);
            // The member is removed in the cloud while the transfer page still lists them.
            Assert.True(Call(() => Api.RemoveUserFromSite(member))); // gone before the promotion
            Ui.Tap(transfer.UserSelectedCommand, member);
            Ui.Tap(Ui.ViewModel<DialogUserViewModel>().RightButtonCommand);

            // Promoting someone who is no longer there gives the transfer error, and the signed-in
            // user keeps the Primary role.
            Assert.Equal(Ui.App.Container.Resolve<DialogMessages>().ErrorOccurredTransferringOwnership.Title, CloseMessage());
            Assert.Equal("Primary", Call(() => Api.GetSites()).Single().RoleName);
        }

        [Fact]
        public void An_invitation_answered_elsewhere_gives_InviteNoLongerExists()
        {
            var member = Ui.NewEmail("users-b");
            Ui.SignIn(member);
            var site = Owner("a");
            Invite(site.Id, member);
            Ui.SignIn(member);
            var page = OpenNotifications(1);
            var invitation = Ui.OnMain(() => page.Notifications[0]);
            // The invitation is declined through the API, which returns 1, while the page still
            // shows its notification.
            Assert.Equal(1, Call(() => Api.RespondToSiteInvite(new DirectSiteInvitationResponse { NotificationId = invitation.Id, SiteId = site.Id, Accepted = false })));

            Ui.Tap(page.NotificationSelectedCommand, invitation);
            Ui.Tap(Ui.ViewModel<NotificationDetailsViewModel>().InvitationButtonTappedCommand, "Accept");
            // Accepting it afterwards gives the no-longer-exists message, and no site is added.
            Assert.Equal(Ui.App.Container.Resolve<DialogMessages>().InviteNoLongerExists.Title, CloseMessage());
            Assert.Empty(Call(() => Api.GetSites()));
        }

        // ---- helpers ----

        /// <summary>The app's text for a key, as its views show it.</summary>
        static string Text(string key) => (string)((Xamarin.Forms.Xaml.IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);

        /// <summary>
        /// Resolved on each use from the app's container, so calls go through the same service as
        /// the view models, as whoever is signed in at that moment.
        /// </summary>
        static IApiService Api => Ui.App.Container.Resolve<IApiService>();
        /// <summary>
        /// The call runs on the thread pool and the test blocks for its result, so the call's
        /// awaits never need the blocked caller's context to go on.
        /// </summary>
        static T Call<T>(Func<Task<T>> call) => Task.Run(call).GetAwaiter().GetResult();
        /// <summary>
        /// The one MainPage in the navigation stack; Single fails if there is none or more than
        /// one.
        /// </summary>
        static MainPage Main => Ui.OnMain(() => Ui.Stack.OfType<MainPage>().Single());
        /// <summary>
        /// The sites tab is child 0 and the settings tab is child 2 of the main page.
        /// </summary>
        static SitesPageNewViewModel Sites => Ui.OnMain(() => (SitesPageNewViewModel)Main.Children[0].BindingContext);
        static SettingsPageViewModel Settings => Ui.OnMain(() => (SettingsPageViewModel)Main.Children[2].BindingContext);

        /// <summary>Signs a new user in and gives them a new site, once the app has loaded it.</summary>
        static DirectSite Owner(string name)
        {
            // Each call builds a new email from the name, so a new account signs in.
            Ui.SignIn(Ui.NewEmail("users-" + name));
            return NewSite(name + " House");
        }

        static DirectSite NewSite(string name)
        {
            // The site is made through the API, and refreshing the sites page makes the app load
            // it.
            var site = Call(() => Api.CreateSite(new AddSiteRequest { SiteDetails = new AddEditDirectSite { Name = name } }));
            Ui.Tap(Sites.RefreshDataCommand);
            // The app's cached sites are polled. A failed read, such as before the cache key is
            // first written, counts as no sites, so the wait goes on.
            Ui.Until(() => BlobCache.LocalMachine.GetObject<List<DirectSite>>(CacheKeys.Sites).Catch(Observable.Return(new List<DirectSite>()))
                .Wait().Any(s => s.Id == site.Id), "the new site in the app's sites");
            return site;
        }

        /// <summary>
        /// The API must report one invitation made.
        /// </summary>
        static void Invite(Guid siteId, string email) =>
            Assert.Equal(1, Call(() => Api.InviteUserToSite(new DirectSiteInvitation { SiteId = siteId, EmailAddress = email })));

        /// <summary>A site of user A that user B has accepted an invitation to; A is signed in again.</summary>
        static (string Owner, string Member, DirectSite Site) SharedSite()
        {
            // The member signs in first, then the owner makes the site and invites them. The
            // member accepts the SiteInvitation notification through the API, and the owner signs
            // in again.
            var (owner, member) = (Ui.NewEmail("users-a"), Ui.NewEmail("users-b"));
            Ui.SignIn(member);
            Ui.SignIn(owner);
            var site = NewSite("Shared House");
            Invite(site.Id, member);
            Ui.SignIn(member);
            var invitation = Call(() => Api.GetNotifications()).Single(n => n.NotificationType == NotificationType.SiteInvitation);
            Assert.Equal(1, Call(() => Api.RespondToSiteInvite(new DirectSiteInvitationResponse { NotificationId = invitation.Id, SiteId = site.Id, Accepted = true })));
            Ui.SignIn(owner);
            // The wait is for the shared site to become the selected one, which later taps on site
            // settings depend on.
            Ui.Until(() => Sites.SelectedSite?.Id == site.Id, "the shared site");
            return (owner, member, site);
        }

        static UsersPageViewModel OpenUsers()
        {
            // The users page is opened from the settings tab.
            Ui.Tap(Settings.NavigateToUsersCommand);
            return Ui.ViewModel<UsersPageViewModel>();
        }

        /// <summary>
        /// Flattens the site groups into one array; before the page has loaded, a null SiteUsers
        /// gives an empty array.
        /// </summary>
        static DirectSiteUser[] Rows(UsersPageViewModel users) =>
            Ui.OnMain(() => users.SiteUsers?.SelectMany(g => g).ToArray() ?? Array.Empty<DirectSiteUser>());

        /// <summary>A new user with these notifications (posted oldest first), on the notifications page.</summary>
        static NotificationsPageViewModel SignedInWithNotifications(params string[] titles)
        {
            // A new user, so the only notifications are the ones posted here.
            var email = Ui.NewEmail("users-n");
            Ui.SignIn(email);
            using var http = new HttpClient();
            // Posted one at a time in the order given, so the last title is the newest. A failed
            // post throws through EnsureSuccessStatusCode.
            foreach (var title in titles)
                http.PostAsJsonAsync("http://127.0.0.1:5080/test/notifications", new { Email = email, Title = title, Content = title + " content" })
                    .GetAwaiter().GetResult().EnsureSuccessStatusCode();
            return OpenNotifications(titles.Length);
        }

        static NotificationsPageViewModel OpenNotifications(int count)
        {
            Ui.Tap(Settings.NavigateToNotificationsCommand);
            var page = Ui.ViewModel<NotificationsPageViewModel>();
            // Ready once the count matches and the page has stopped refreshing.
            Ui.Until(() => page.Notifications.Count == count && !page.IsRefreshing, $"{count} notifications");
            return page;
        }

        static string[] Titles(NotificationsPageViewModel page) => Ui.OnMain(() => page.Notifications.Select(n => n.Title).ToArray());

        static void Options(NotificationsPageViewModel page, NotificationContextResultCodes item)
        {
            Ui.Tap(page.NotificationOptionsCommand);
            // The options sheet takes the enum value as its number written as text.
            Ui.Tap(Ui.ViewModel<DialogNotificationOptionsViewModel>().ContextItemTappedCommand, ((int)item).ToString());
            // Waits for the options sheet to close, so the next tap reaches the page or the dialog
            // that follows.
            Ui.Until(() => Ui.Top?.BindingContext is not DialogNotificationOptionsViewModel, "the options closed");
        }

        /// <summary>A swipe across the notification's row on the page on top, then a tap on what it reveals.</summary>
        static void SwipeAndTapRevealed(Notification notification) => Ui.OnMain(() =>
        {
            // The row is found by the notification bound to it, inside the page on top; Single
            // fails if there is none or more than one.
            var row = Ui.Inside(Ui.Top).OfType<ContextMenu.SwipeActionContextMenuView>().Single(r => r.BindingContext == notification);
            row.Swipe();
            // The revealed area is the one view inside the row, other than its main View, that has
            // gesture recognizers; every tap recognizer on it is fired.
            var revealed = Ui.Inside(row).OfType<Xamarin.Forms.View>().Single(v => v != row.View && v.GestureRecognizers.Count > 0);
            foreach (var tap in revealed.GestureRecognizers.OfType<Xamarin.Forms.TapGestureRecognizer>()) tap.SendTapped(revealed);
            return revealed;
        });

        /// <summary>The app's message on top (CommonDialog): its title, once its button is tapped.</summary>
        static string CloseMessage()
        {
            // The title is read before closing, the first button is tapped, and the helper waits
            // until the dialog is no longer on top.
            var dialog = Ui.ViewModel<CommonDialogViewModel>();
            var title = Ui.OnMain(() => dialog.Config.TitleText);
            Ui.Tap(dialog.ButtonTappedCommand, Ui.OnMain(() => dialog.Config.Buttons[0]));
            Ui.Until(() => Ui.Top?.BindingContext != dialog, "the message closed");
            return title;
        }

        /// <summary>Answers the bottom sheet on top, which must be the question expected.</summary>
        static void Answer(EDialogMessageId question, string button)
        {
            // The sheet must be asking the expected question before the given button is tapped,
            // and the helper waits for it to close.
            var sheet = Ui.ViewModel<DialogMessageViewModel>();
            Assert.Equal(question, Ui.OnMain(() => sheet.Message.Id));
            Ui.Tap(sheet.ButtonTappedCommand, button);
            Ui.Until(() => Ui.Top?.BindingContext != sheet, "the sheet closed");
        }
    }
}
