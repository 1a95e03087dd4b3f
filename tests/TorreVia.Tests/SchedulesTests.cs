// Schedules: each job as the phone runs it, through the app's own view models against the cloud stand-in, on a
// site with two schedules of several periods; then the rules the periods rest on, as the code has them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Akavache;
using MobileControls.Views;
using Prism.Ioc;
using Syncfusion.SfGauge.XForms;
using TorreVia.Common.Constants;
using TorreVia.Interfaces;
using TorreVia.Model;
using TorreVia.Common.Utils;
using TorreVia.ViewModels;
using TorreVia.Views;
using Xamarin.Forms;
using Xunit;

namespace TorreVia.Tests
{
    /// <summary>
    /// The "app" collection shares one AppFixture, so every test here drives the same running app,
    /// one after another. Each test signs in a new user and builds its own site and schedules
    /// through the API before it opens any screen.
    /// </summary>
    [Collection("app")]
    public class SchedulesTests
    {
        // Weekdays: eco from midnight, comfort 07:00, off 09:30, away 22:30; Weekend: comfort, eco from 10:00.
        static readonly (int Start, int Mode)[] WorkDay = { (0, 1), (420, 2), (570, 3), (1350, 0) };
        /// <summary>
        /// Starts are minutes after midnight and modes are the stored numbers, so 570 is 09:30 and
        /// 600 is 10:00. Both plans begin at 0, which the first-period rules below rely on.
        /// </summary>
        static readonly (int Start, int Mode)[] DayOff = { (0, 2), (600, 1) };

        // ---- the jobs ----

        [Fact]
        public void All_schedules_are_listed_by_site_with_the_defaults_first()
        {
            var home = SignedInWithSite("Home A");
            var cabin = NewSite("Cabin");
            NewSchedule(home, "Weekdays", WorkDay);
            NewSchedule(home, "Weekend", DayOff);
            NewSchedule(cabin, "Winter", DayOff);

            // Five rows are the two defaults plus the three schedules made above. The groups come
            // defaults first, then Cabin before Home A although Home A was made first, so index 2
            // is Home A's group.
            var list = OpenSchedules(5);
            Assert.Equal(new[] { Text("DefaultSchedules"), "Cabin", "Home A" }, Ui.OnMain(() => list.SiteSchedules.Select(g => g.Key).ToArray()));
            Assert.Equal(new[] { "Weekdays", "Weekend" }, Ui.OnMain(() => list.SiteSchedules[2].Select(s => s.ScheduleName).ToArray()));
            Assert.False(list.HasNoSchedules);
        }

        [Fact]
        public void The_menu_of_a_schedule_offers_its_actions_and_a_default_can_only_be_viewed()
        {
            var site = SignedInWithSite("Home A");
            NewSchedule(site, "Weekdays", WorkDay);
            var list = OpenSchedules(3);

            Assert.Equal(new[] { Text("EditSchedule"), Text("DeleteSchedule"), Text("CopyScheduleTo"), Text("SetScheduleForZones") },
                Menu(list, Row(list, "Weekdays")));
            // Menu waits for a ContextDialogViewModel on top, so the first menu is cancelled
            // before the second opens; otherwise Menu would read the old menu's items again.
            Ui.Tap(Ui.ViewModel<ContextDialogViewModel>().CancelCommand);
            Assert.Equal(new[] { Text("ViewSchedule"), Text("CopyScheduleTo"), Text("SetScheduleForZones") },
                Menu(list, Ui.OnMain(() => Rows(list).First(s => s.IsDefault))));
            Pick(Text("ViewSchedule"));
            var details = Ui.ViewModel<ScheduleDetailsPageViewModel>();
            Assert.False(details.AllowAddPeriod); // a default schedule is read-only
        }

        [Fact]
        public void A_schedule_is_created_for_a_site_with_the_plan_of_another()
        {
            var site = SignedInWithSite("Home A");
            NewSchedule(site, "Weekdays", WorkDay);
            var list = OpenSchedules(3);

            // StartAdd picks the user's only site and fills in the name and description. Next then
            // asks which schedule's plan to start from.
            var add = StartAdd(list, "Weekend", "Days off");
            Ui.Tap(add.NextCommand);
            var copyFrom = Ui.ViewModel<SelectScheduleViewModel>();
            Ui.Until(() => copyFrom.Schedules?.Any(s => s.ScheduleName == "Weekdays") == true, "the schedules to copy from");
            Ui.Tap(copyFrom.ScheduleSelectedCommand, Ui.OnMain(() => copyFrom.Schedules.Single(s => s.ScheduleName == "Weekdays")));
            Ui.Tap(copyFrom.AddScheduleCommand, "1"); // Copy plan

            var details = Ui.ViewModel<ScheduleDetailsPageViewModel>();
            Assert.Equal("Weekend", details.DirectSchedule.ScheduleName);
            Assert.Equal(Text("ScheduleCreated"), LastToast());
            // The cloud is read back to check what was sent. Plan(WorkDay) is the one day repeated
            // seven times, so equal strings mean every day of the new schedule got the copied
            // periods.
            var created = Cloud().Single(s => s.ScheduleName == "Weekend");
            Assert.Equal(("Days off", site.Id), (created.ScheduleDescription, created.SiteId.Value));
            Assert.Equal(Plan(WorkDay), Plan(created));
        }

        [Fact]
        public void Periods_are_added_changed_and_deleted_day_by_day_and_saved()
        {
            var site = SignedInWithSite("Home A");
            var details = OpenDetails(NewSchedule(site, "Weekdays", WorkDay), 3);

            // The day buttons count from "0" for Monday, and the cloud's DayOfWeek uses the same
            // numbers, as Plan(saved, 2) below shows.
            Ui.Tap(details.DaySelectedCommand, "2"); // Wednesday
            AddPeriod(details, 17 * 60, "2");         // comfort at 17:00
            ChangePeriod(details, 570, 600, "1");     // the 09:30 period: eco at 10:00
            Ui.Tap(details.DeletePeriodCommand, Period(details, 1350));
            // Wednesday started as (0,1),(420,2),(570,3),(1350,0). Adding 1020 comfort, moving 570
            // to 600 in eco and deleting 1350 leaves these four pairs, still in start order.
            Assert.Equal(new[] { (0, 1), (420, 2), (600, 1), (1020, 2) }, Day(details));
            Assert.True(details.HasUnsavedChanges);
            Ui.Tap(details.SaveCommand);

            // The cloud is read only once HasUnsavedChanges has cleared, so the read follows the
            // save.
            Ui.Until(() => !details.HasUnsavedChanges, "the schedule saved");
            Assert.Equal(Text("ScheduleSaved"), LastToast());
            var saved = Cloud().Single(s => s.ScheduleName == "Weekdays");
            Assert.Equal(new[] { (0, 1), (420, 2), (600, 1), (1020, 2) }, Plan(saved, 2));
            Assert.Equal(WorkDay, Plan(saved, 1)); // the other days as they were
        }

        [Fact]
        public void One_day_is_copied_to_other_days()
        {
            var site = SignedInWithSite("Home A");
            var details = OpenDetails(NewSchedule(site, "Weekend", DayOff), 3);
            // The details page opens on Monday, so the new period goes there. Mode button "3" is
            // stored as mode 0, as the expected Monday below shows.
            AddPeriod(details, 8 * 60, "3"); // Monday: away from 08:00

            Options(details, ScheduleOptionsContextResultCodes.CopyDailyPlan);
            var days = Ui.ViewModel<SelectDayPageViewModel>();
            // Tuesday and Sunday are picked from ListOfDays by their Days value, and each gets one
            // tap.
            foreach (var day in Ui.OnMain(() => days.ListOfDays.Where(d => d.Day is Days.Tuesday or Days.Sunday).ToList()))
                Ui.Tap(days.DaySelectedCommand, day);
            // CopyPlanCommand with "1" copies Monday's periods to the ticked days and returns to
            // the schedule page.
            Ui.Tap(days.CopyPlanCommand, "1");

            Ui.Until(() => Ui.Top?.BindingContext == details, "the schedule again");
            var monday = new[] { (0, 2), (480, 0), (600, 1) };
            // Days "1" and "6" are Tuesday and Sunday.
            foreach (var day in new[] { "1", "6" })
            {
                Ui.Tap(details.DaySelectedCommand, day);
                Assert.Equal(monday, Day(details));
            }
            Ui.Tap(details.DaySelectedCommand, "2");
            Assert.Equal(DayOff, Day(details)); // a day not ticked keeps its plan
            // The copied days count only as unsaved changes; nothing has been saved.
            Assert.True(details.HasUnsavedChanges);
        }

        [Fact]
        public void A_day_is_reset_to_its_saved_plan()
        {
            var site = SignedInWithSite("Home A");
            var details = OpenDetails(NewSchedule(site, "Weekdays", WorkDay), 3);
            // Day "4" is Friday. Adding a noon period and removing the 07:00 one gives the day two
            // changes from what was saved.
            Ui.Tap(details.DaySelectedCommand, "4");
            AddPeriod(details, 12 * 60, "1");
            Ui.Tap(details.DeletePeriodCommand, Period(details, 420));

            Options(details, ScheduleOptionsContextResultCodes.ResetDailyPlan);
            // The reset asks first. Answering ResetDay restores Friday from the saved schedule,
            // and since no other day was touched, HasUnsavedChanges goes back to false.
            Answer(Text("ResetDay"));

            Ui.Until(() => !details.HasUnsavedChanges, "Friday as saved");
            Assert.Equal(WorkDay, Day(details));
        }

        [Fact]
        public void A_day_is_imported_from_another_schedule()
        {
            var site = SignedInWithSite("Home A");
            NewSchedule(site, "Weekend", DayOff);
            // Four rows are the two defaults and the site's two schedules; day "5" is Saturday.
            var details = OpenDetails(NewSchedule(site, "Weekdays", WorkDay), 4);
            Ui.Tap(details.DaySelectedCommand, "5");

            Ui.Tap(details.ImportDayCommand);
            var from = Ui.ViewModel<SelectScheduleViewModel>();
            // The import list holds three: Weekend and the two defaults. It leaves out the
            // schedule being edited, as the next assertion checks.
            Ui.Until(() => from.Schedules?.Count == 3, "the site's other schedule and the defaults");
            Assert.DoesNotContain(Ui.OnMain(() => from.Schedules), s => s.ScheduleName == "Weekdays");
            Ui.Tap(from.ScheduleSelectedCommand, Ui.OnMain(() => from.Schedules.Single(s => s.ScheduleName == "Weekend")));

            Ui.Until(() => Ui.Top?.BindingContext == details, "the schedule again");
            // Picking Weekend copies its Saturday plan, DayOff, into the open schedule's Saturday
            // and returns to the schedule page.
            Assert.Equal(DayOff, Day(details));
            Ui.Tap(details.DaySelectedCommand, "6");
            Assert.Equal(WorkDay, Day(details)); // only Saturday was replaced
        }

        [Fact]
        public void A_default_schedule_offers_no_import()
        {
            SignedInWithSite("Home A");
            // This user has only the two defaults, so a default row is the one that opens the
            // details page.
            var list = OpenSchedules(2);
            Ui.Tap(list.ScheduleSelectedCommand, Rows(list).First(s => s.IsDefault));
            var details = Ui.ViewModel<ScheduleDetailsPageViewModel>();
            Ui.Until(() => details.Periods?.Count > 0, "the default's periods");

            // The import link is the Label named importDay. It is still on the page, so its
            // visibility is what is checked.
            Assert.False(Ui.OnMain(() => Ui.Top.FindByName<Label>("importDay").IsVisible));
            // OpenOptionsCommand gets the page's optionsFrame as its parameter, the same way
            // Options below calls it.
            Ui.Tap(details.OpenOptionsCommand, Ui.OnMain(() => Ui.Top.FindByName<Frame>("optionsFrame")));
            var options = Ui.ViewModel<DialogScheduleOptionsViewModel>();
            Assert.True(options.InDefaultMode); // its menu has no import either
            Ui.Tap(options.CloseCommand);
        }

        [Fact]
        public void The_weekly_summary_shows_each_day_and_opens_the_one_tapped()
        {
            var site = SignedInWithSite("Home A");
            var schedule = NewSchedule(site, "Weekdays", WorkDay);
            // The periods are replaced in the cloud so that Monday to Friday follow WorkDay and
            // Saturday and Sunday follow DayOff, which gives the summary two kinds of day.
            Call(() => Api.UpdateSchedulePeriods(new UpdateSchedulePeriodsRequest { SiteId = site.Id, ScheduleId = schedule.Id,
                Periods = Periods(schedule.Id, WorkDay, 0, 1, 2, 3, 4).Concat(Periods(schedule.Id, DayOff, 5, 6)).ToList() }));
            var details = OpenDetails(schedule, 3);

            Ui.Tap(details.OpenWeeklySummaryCommand);
            var week = Ui.ViewModel<DialogScheduleWeeklyViewViewModel>();
            Assert.Equal("Weekdays", week.Title);
            // Each period's bar runs to the next start in its mode's colour, the longest drawn first.
            Assert.Equal(new[] { (1440d, "#FF4A5AED"), (1350d, "#FF9B9B9B"), (570d, "#FFD12948"), (420d, "#FF0E7D0C") }, Bar("barThursday"));
            // On Thursday the 22:30 bar ends at 1440, the 09:30 one at 1350, the 07:00 one at 570
            // and the midnight one at 420. On Saturday, eco from 600 runs to 1440 in #FF0E7D0C,
            // the same colour as Thursday's eco bar. Comfort from midnight runs to 600 in
            // #FFD12948, the same as Thursday's comfort bar.
            Assert.Equal(new[] { (1440d, "#FF0E7D0C"), (600d, "#FFD12948") }, Bar("barSaturday"));
            // Tapping day "6" in the summary returns to the schedule page showing Sunday, which
            // the wait confirms through SelectedDay.
            Ui.Tap(week.DaySelectedCommand, "6");

            Ui.Until(() => Ui.Top?.BindingContext == details && details.SelectedDay == 6, "Sunday in the schedule");
            Assert.Equal(DayOff, Day(details));
        }

        [Fact]
        public void A_schedule_is_copied_over_another()
        {
            var site = SignedInWithSite("Home A");
            NewSchedule(site, "Weekdays", WorkDay);
            NewSchedule(site, "Weekend", DayOff);
            var list = OpenSchedules(4);

            // The returned item texts are not needed here; the call only opens the menu for Pick.
            Menu(list, Row(list, "Weekdays"));
            Pick(Text("CopyScheduleTo"));
            var targets = Ui.ViewModel<SelectScheduleViewModel>();
            // The copy targets hold one row: the site's other schedule, without Weekdays itself
            // and without the defaults.
            Ui.Until(() => targets.Schedules?.Count == 1, "the site's other schedule");
            Ui.Tap(targets.ScheduleSelectedCommand, Ui.OnMain(() => targets.Schedules[0]));
            Ui.Tap(targets.SaveCommand);
            // SaveCommand asks before replacing Weekend's periods, and Overwrite confirms and
            // returns to the main page.
            Answer(Text("Overwrite"));

            Ui.Until(() => Ui.Top is MainPage, "the schedules again");
            Assert.Equal(Text("ScheduleCopied"), LastToast());
            Assert.Equal(Plan(WorkDay), Plan(Cloud().Single(s => s.ScheduleName == "Weekend")));
        }

        [Fact]
        public void A_schedule_is_set_for_the_zones_ticked()
        {
            var site = SignedInWithSite("Home A");
            // Three zones are made through the API so that the picker has one, Kitchen, to leave
            // unticked.
            var zones = new[] { "Living room", "Kitchen", "Office" }
                .Select(n => Call(() => Api.CreateZone(new AddZoneRequest { ZoneDetails = new AddEditDirectZone { SiteId = site.Id, ZoneName = n } }))).ToList();
            var schedule = NewSchedule(site, "Weekdays", WorkDay);
            var list = OpenSchedules(3);

            Menu(list, Row(list, "Weekdays"));
            Pick(Text("SetScheduleForZones"));
            var pick = Ui.ViewModel<SelectZoneViewModel>();
            Ui.Until(() => pick.Zones?.Count == 3, "the site's zones");
            foreach (var name in new[] { "Living room", "Office" })
                Ui.Tap(pick.ZoneSelectedCommand, Ui.OnMain(() => pick.Zones.Single(z => z.ZoneName == name)));
            // With two of the three zones ticked, the set button is offered.
            Assert.True(pick.ShowSetScheduleButton);
            Ui.Tap(pick.SaveCommand);

            Ui.Until(() => Ui.Top is MainPage, "the schedules again");
            // The zones are read back from the cloud and filtered by ScheduleId, so Kitchen must
            // not follow the schedule. Sorting the names keeps the check independent of the order
            // the cloud returns them in.
            var following = Call(() => Api.GetZonesForSite(site.Id)).Where(z => z.DirectZoneSetting.ScheduleId == schedule.Id).Select(z => z.ZoneName);
            Assert.Equal(new[] { "Living room", "Office" }, following.OrderBy(n => n));
        }

        [Fact]
        public void A_schedule_is_deleted_after_confirming()
        {
            var site = SignedInWithSite("Home A");
            NewSchedule(site, "Weekdays", WorkDay);
            NewSchedule(site, "Weekend", DayOff);
            var list = OpenSchedules(4);

            Menu(list, Row(list, "Weekend"));
            Pick(Text("DeleteSchedule"));
            // Deleting asks first, and only after Delete does the schedule leave the cloud and the
            // list.
            Answer(Text("Delete"));

            // Three rows are the two defaults and Weekdays.
            Ui.Until(() => Rows(list).Length == 3, "the schedule gone from the list");
            Assert.Equal(Text("ScheduleWasDeleted"), LastToast());
            Assert.DoesNotContain(Cloud(), s => s.ScheduleName == "Weekend");
        }

        [Fact]
        public void The_schedule_help_opens_on_the_first_visit_and_from_its_button()
        {
            SignedInWithSite("Home A");
            // Here the help is expected to open on its own at the first switch to the schedules
            // tab, whereas OpenSchedules accepts either case.
            Ui.OnMain(() => Main.CurrentPage = Main.Children[1]);
            Ui.Tap(Ui.ViewModel<DialogScheduleFaqViewModel>().CloseHelpCommand); // the first visit
            var list = (SchedulesListViewModel)Ui.OnMain(() => Main.Children[1].BindingContext);
            // Once the help is closed, the list shows just the two defaults.
            Ui.Until(() => Rows(list).Length == 2, "the default schedules");

            Ui.Tap(list.HelpCommand);
            Ui.Tap(Ui.ViewModel<DialogScheduleFaqViewModel>().CloseHelpCommand);
            // OnList stays false while the help popup covers the tab, because Ui.Top returns the
            // top popup first.
            Ui.Until(() => OnList(list), "the help closed");

            // A screen reader names the header's help icon as help, apart from the add icon beside it.
            string Spoken(ICommand command) => Ui.OnMain(() => AutomationProperties.GetName(Ui.Inside(Main.Children[1]).OfType<Frame>()
                .Single(f => f.GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => t.Command == command))));
            // Named resolves a key through the same markup extension the views use, so the test
            // compares against the app's own text rather than a fixed string.
            string Named(string key) => (string)((Xamarin.Forms.Xaml.IMarkupExtension)new TranslateScreenReaderExtension { Text = key }).ProvideValue(null);
            // Spoken finds the Frame in the schedules tab whose tap recognizer runs the command
            // and reads its AutomationProperties name. Single fails if no frame, or more than one,
            // carries that command.
            Assert.Equal(Named("HelpButton"), Spoken(list.HelpCommand));
            Assert.Equal(Named("AddScheduleButton"), Spoken(list.AddScheduleCommand));
        }

        // ---- the rules the periods rest on ----

        [Fact]
        public void A_start_time_the_day_already_has_is_refused_whether_added_or_changed()
        {
            var site = SignedInWithSite("Home A");
            var details = OpenDetails(NewSchedule(site, "Weekdays", WorkDay), 3);

            // Adding at 420 collides with Monday's 07:00 period. The refusal comes as a message,
            // after which the editor is still open and is cancelled.
            var dialog = OpenAdd(details, 420, "1");
            Ui.Tap(dialog.ConfirmPeriodCommand);
            Assert.Equal(Text("StartTimeAlreadyExists"), CloseMessage());
            Ui.Tap(dialog.CancelCommand);

            // Moving a period is checked the same way as adding one.
            dialog = OpenChange(details, 570, 1350, "1"); // the off period moved onto the away one
            Ui.Tap(dialog.ConfirmPeriodCommand);
            Assert.Equal(Text("StartTimeAlreadyExists"), CloseMessage());
            Ui.Tap(dialog.CancelCommand);

            ChangePeriod(details, 570, 570, "2"); // its own time is not taken
            ChangePeriod(details, 570, 600, "2");
            // The 09:30 off period is now comfort at 10:00, while the other three are untouched.
            Assert.Equal(new[] { (0, 1), (420, 2), (600, 2), (1350, 0) }, Day(details));
            Ui.Tap(details.DaySelectedCommand, "1");
            AddPeriod(details, 600, "1"); // a time another day has is free
            // Tuesday keeps its 570 period and gains one at 600 in eco.
            Assert.Equal(new[] { (0, 1), (420, 2), (570, 3), (600, 1), (1350, 0) }, Day(details));
        }

        [Fact]
        public void Periods_are_kept_in_start_time_order_with_their_lengths_and_the_first_stays_at_midnight()
        {
            var site = SignedInWithSite("Home A");
            var details = OpenDetails(NewSchedule(site, "Weekdays", WorkDay), 3);
            AddPeriod(details, 18 * 60, "4");
            AddPeriod(details, 12 * 60 + 15, "1"); // added after a later one

            // 12:15 (735) lands between 570 and 1080 although it was added last, so the list is
            // ordered by start time.
            Assert.Equal(new[] { 0, 420, 570, 735, 1080, 1350 }, Day(details).Select(p => p.Item1));
            // Each length runs to the next start, and the last one runs to midnight. 0 to 420
            // gives "7h " with a trailing space when there are no minutes, 1080 to 1350 gives "4h
            // 30m", and 1350 to 1440 gives "1h 30m".
            Assert.Equal(new[] { "7h ", "2h 30m", "2h 45m", "5h 45m", "4h 30m", "1h 30m" }, Ui.OnMain(() => details.Periods.Select(p => p.FormattedTimeUntilNextPeriod)));
            // Only the midnight period refuses deletion.
            Assert.Equal(new[] { false, true, true, true, true, true }, Ui.OnMain(() => details.Periods.Select(p => p.AllowDelete)));

            Ui.Tap(details.DeletePeriodCommand, Period(details, 0));
            // The delete command runs, yet all six periods remain.
            Assert.Equal(6, Day(details).Length); // the first period cannot be deleted
            // With no time and no mode, OpenChange only opens the editor on the midnight period.
            var dialog = OpenChange(details, 0, null, null);
            Assert.True(dialog.IsFirstPeriod);
            Ui.Tap(dialog.SelectTimeCommand);
            // Asking to pick a new time for the first period is answered with this message.
            Assert.Equal(Text("CannotEditStartTimeOfFirstPeriod"), CloseMessage());
            Ui.Tap(dialog.CancelCommand);
        }

        [Fact]
        public void A_day_takes_eight_periods_at_most()
        {
            var site = SignedInWithSite("Home A");
            var details = OpenDetails(NewSchedule(site, "Weekdays", WorkDay), 3);
            // WorkDay has four periods, so three more make seven and adding is still allowed.
            foreach (var hour in new[] { 12, 14, 16 }) AddPeriod(details, hour * 60, "2");
            Assert.True(details.AllowAddPeriod);
            // The eighth period fills the day, and AllowAddPeriod turns false.
            AddPeriod(details, 20 * 60, "2");
            Assert.Equal(8, Day(details).Length);
            Assert.False(details.AllowAddPeriod);
            Ui.Tap(details.DaySelectedCommand, "1");
            Assert.True(details.AllowAddPeriod); // the limit is per day
        }

        [Fact]
        public void Saving_needs_a_plan_for_every_day_and_leaving_unsaved_asks_first()
        {
            var site = SignedInWithSite("Home A");
            var schedule = NewSchedule(site, "Weekdays", WorkDay);
            // The test relies on this update replacing the schedule's periods, so Sunday, which
            // NewSchedule filled, is left with none.
            Call(() => Api.UpdateSchedulePeriods(new UpdateSchedulePeriodsRequest { SiteId = site.Id, ScheduleId = schedule.Id,
                Periods = Periods(schedule.Id, WorkDay, 0, 1, 2, 3, 4, 5).ToList() })); // no Sunday
            var details = OpenDetails(schedule, 3);
            AddPeriod(details, 12 * 60, "2");

            // The save is refused with a title and a text, the text naming Sunday through the
            // AllDaysMustHaveOneScheduleDetail format.
            Ui.Tap(details.SaveCommand);
            var dialog = Ui.ViewModel<CommonDialogViewModel>();
            Assert.Equal((Text("CouldNotUpdateSchedule"), string.Format(Text("AllDaysMustHaveOneScheduleDetail"), Text("Sunday"))),
                Ui.OnMain(() => (dialog.Config.TitleText, dialog.Config.ContentText)));
            CloseMessage();
            // After the refused save, the noon period is still an unsaved change.
            Assert.True(details.HasUnsavedChanges);

            // Going back with changes asks first; DiscardChanges drops them and returns to the
            // main page.
            Ui.Tap(details.BackCommand);
            Answer(Text("DiscardChanges"));
            Ui.Until(() => Ui.Top is MainPage, "the schedules again");
            // Monday is read from the cloud and still has no noon period.
            Assert.Equal(WorkDay, Plan(Cloud().Single(s => s.ScheduleName == "Weekdays"), 0)); // nothing was sent
        }

        [Fact]
        public void A_new_schedule_needs_a_name_and_a_description_unused_in_its_site()
        {
            var site = SignedInWithSite("Home A");
            NewSchedule(site, "Weekdays", WorkDay);
            var list = OpenSchedules(3);

            // Empty fields fail the request's own validation: Errors holds entries for both keys,
            // and the add page stays on top.
            var add = StartAdd(list, "", "");
            Ui.Tap(add.NextCommand);
            Assert.NotEmpty(add.AddScheduleRequest.Errors["ScheduleName"]);
            Assert.NotEmpty(add.AddScheduleRequest.Errors["ScheduleDescription"]);
            Assert.Same(add, Ui.OnMain(() => Ui.Top.BindingContext));

            // " weekdays " differs from Weekdays only in case and spaces, yet Next still refuses
            // it with CouldNotAddSchedule.
            Do(() => { add.AddScheduleRequest.ScheduleName = " weekdays "; add.AddScheduleRequest.ScheduleDescription = "Again"; });
            Ui.Tap(add.NextCommand);
            Assert.Equal(Text("CouldNotAddSchedule"), CloseMessage()); // the name is taken in this site

            Ui.OnMain(() => add.AddScheduleRequest.ScheduleName = "Weekend");
            Ui.Tap(add.NextCommand);
            var copyFrom = Ui.ViewModel<SelectScheduleViewModel>();
            Ui.Tap(copyFrom.AddScheduleCommand, "1"); // Copy plan, nothing picked
            // Without a picked source, Copy plan only shows the SelectAScheduleToCopyFrom toast.
            Assert.Equal(Text("SelectAScheduleToCopyFrom"), LastToast());
            // Weekdays is still the user's only schedule besides the defaults.
            Assert.Single(Cloud(), s => !s.IsDefault); // nothing created
        }

        // ---- helpers ----

        /// <summary>The app's text for a key, as its views show it.</summary>
        static string Text(string key) => (string)((Xamarin.Forms.Xaml.IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);

        /// <summary>
        /// OnMain takes a function, so the action is wrapped with a dummy result. This lets bound
        /// properties change on the main thread.
        /// </summary>
        static void Do(Action action) => Ui.OnMain(() => { action(); return 0; });
        /// <summary>
        /// The API service comes from the app's own Prism container, so the test's calls go through
        /// the same service the app uses.
        /// </summary>
        static IApiService Api => Ui.App.Container.Resolve<IApiService>();
        /// <summary>
        /// Task.Run starts the call on the thread pool, away from any synchronization context of
        /// the test thread, so blocking on GetResult cannot wait on a continuation that needs this
        /// thread.
        /// </summary>
        static T Call<T>(Func<Task<T>> call) => Task.Run(call).GetAwaiter().GetResult();
        static void Call(Func<Task> call) => Task.Run(call).GetAwaiter().GetResult();
        /// <summary>
        /// The single MainPage in the navigation stack: Children[0] is the sites tab and
        /// Children[1] the schedules tab, as the tests use them.
        /// </summary>
        static MainPage Main => Ui.OnMain(() => Ui.Stack.OfType<MainPage>().Single());
        /// <summary>
        /// Every schedule of the user's sites, defaults included, which is why line checks filter
        /// on IsDefault or on names.
        /// </summary>
        static List<DirectSchedule> Cloud() => Call(() => Api.GetAllSchedulesForSites());
        /// <summary>
        /// The last toast MobileControls.Android recorded, so each check has to follow directly
        /// after the step that raised it.
        /// </summary>
        static string LastToast() => MobileControls.Android.MobileControls.Toasts.Last().Message;

        /// <summary>A new user (sched-a...), past the welcome page, with a site of this name once the app has loaded it.</summary>
        static DirectSite SignedInWithSite(string name)
        {
            Ui.SignIn(Ui.NewEmail("sched-a"));
            // The welcome page may or may not come for a new user. A five-second wait tells
            // whether it did, and if so, Next moves past it.
            if (Ui.TryUntil(() => Ui.Top is WelcomePage, 5)) Ui.Tap(Ui.ViewModel<WelcomePageViewModel>().NextCommand);
            Ui.Until(() => Ui.Top is MainPage, "the main page");
            return NewSite(name);
        }

        static DirectSite NewSite(string name)
        {
            // The site is made in the cloud directly, then the sites tab is refreshed so that the
            // app fetches it.
            var site = Call(() => Api.CreateSite(new AddSiteRequest { SiteDetails = new AddEditDirectSite { Name = name } }));
            Ui.Tap(Ui.OnMain(() => (SitesPageNewViewModel)Main.Children[0].BindingContext).RefreshDataCommand);
            // The wait watches the app's Akavache LocalMachine entry "Sites" rather than the
            // screen. Catch turns a missing entry into an empty list, so the wait keeps polling
            // instead of throwing.
            Ui.Until(() => BlobCache.LocalMachine.GetObject<List<DirectSite>>("Sites").Catch(Observable.Return(new List<DirectSite>()))
                .Wait().Any(s => s.Id == site.Id), "the new site in the app's sites");
            return site;
        }

        /// <summary>
        /// Repeats one day's periods for each given day number (0 Monday to 6 Sunday), with starts
        /// and modes narrowed to short as the model stores them.
        /// </summary>
        static IEnumerable<DirectSchedulePeriod> Periods(Guid id, (int Start, int Mode)[] day, params short[] days) =>
            days.SelectMany(d => day.Select(p => new DirectSchedulePeriod { ScheduleId = id, DayOfWeek = d, StartTime = (short)p.Start, Mode = (short)p.Mode }));

        /// <summary>A schedule of the site in the cloud, with this plan on every day.</summary>
        static DirectSchedule NewSchedule(DirectSite site, string name, (int Start, int Mode)[] day)
        {
            // The description is the name plus " plan", and the periods cover all seven days.
            var schedule = Call(() => Api.CreateSchedule(new AddScheduleRequest { SiteId = site.Id, ScheduleName = name, ScheduleDescription = name + " plan" }));
            Call(() => Api.UpdateSchedulePeriods(new UpdateSchedulePeriodsRequest { SiteId = site.Id, ScheduleId = schedule.Id, Periods = Periods(schedule.Id, day, 0, 1, 2, 3, 4, 5, 6).ToList() }));
            return schedule;
        }

        /// <summary>
        /// One day's periods as (start, mode) pairs sorted by start, the same shape as WorkDay and
        /// DayOff.
        /// </summary>
        static (int, int)[] Plan(DirectSchedule s, int day) =>
            s.DirectSchedulePeriods.Where(p => p.DayOfWeek == day).OrderBy(p => p.StartTime).Select(p => ((int)p.StartTime, (int)p.Mode)).ToArray();
        /// <summary>
        /// Seven day strings joined by "; ". Comparing this with the overload below tests every day
        /// at once.
        /// </summary>
        static string Plan(DirectSchedule s) => string.Join("; ", Enumerable.Range(0, 7).Select(d => string.Join(",", Plan(s, d))));
        /// <summary>
        /// The same day string repeated seven times, so it equals Plan(s) only when every day of s
        /// has exactly these periods.
        /// </summary>
        static string Plan((int, int)[] day) => string.Join("; ", Enumerable.Repeat(string.Join(",", day), 7));

        /// <summary>The schedules tab (the help closed on the first visit), once it lists this many schedules.</summary>
        static SchedulesListViewModel OpenSchedules(int count)
        {
            // Switching the tab is what loads the schedules and, for a new user, may show the
            // help.
            Ui.OnMain(() => Main.CurrentPage = Main.Children[1]);
            var list = (SchedulesListViewModel)Ui.OnMain(() => Main.Children[1].BindingContext);
            // Waits for whichever comes first: the help popup or the loaded list.
            Ui.Until(() => Ui.Top?.BindingContext is DialogScheduleFaqViewModel || list.SiteSchedules != null, "the schedules tab");
            // If the help came up it is closed; otherwise the list is already showing.
            if (Ui.OnMain(() => Ui.Top?.BindingContext) is DialogScheduleFaqViewModel faq) Ui.Tap(faq.CloseHelpCommand);
            // Count means the two defaults plus whatever schedules the test made.
            Ui.Until(() => OnList(list) && Rows(list).Length == count, $"{count} schedules listed");
            return list;
        }

        /// <summary>
        /// True only when no popup or modal covers the main page and the schedules tab is the
        /// current one.
        /// </summary>
        static bool OnList(SchedulesListViewModel list) => Ui.Top is MainPage main && main.CurrentPage.BindingContext == list;
        /// <summary>
        /// Flattens the site groups into one array, which is empty while the list has not loaded.
        /// </summary>
        static DirectSchedule[] Rows(SchedulesListViewModel list) => Ui.OnMain(() => list.SiteSchedules?.SelectMany(g => g).ToArray() ?? Array.Empty<DirectSchedule>());
        /// <summary>
        /// Single fails if the name is missing or appears twice among the rows.
        /// </summary>
        static DirectSchedule Row(SchedulesListViewModel list, string name) => Rows(list).Single(s => s.ScheduleName == name);

        static ScheduleDetailsPageViewModel OpenDetails(DirectSchedule schedule, int listed)
        {
            var list = OpenSchedules(listed);
            Ui.Tap(list.ScheduleSelectedCommand, Row(list, schedule.ScheduleName));
            var details = Ui.ViewModel<ScheduleDetailsPageViewModel>();
            Ui.Until(() => details.Periods?.Count > 0, "the periods of Monday");
            return details;
        }

        /// <summary>The schedule's menu (its item texts); the item to run is then picked with <see cref="Pick"/>.</summary>
        static string[] Menu(SchedulesListViewModel list, DirectSchedule schedule)
        {
            // The menu is opened with the schedule as the parameter, just as its row's tap would
            // pass it.
            Ui.Tap(list.ShowContextCommand, schedule);
            var menu = Ui.ViewModel<ContextDialogViewModel>();
            // The texts come in the menu's own order, which the menu test compares.
            return Ui.OnMain(() => menu.ContextDialogConfig.DialogItems.Select(i => i.Text).ToArray());
        }

        static void Pick(string item)
        {
            var menu = Ui.ViewModel<ContextDialogViewModel>();
            // The item is matched by its visible text and sent back as the selected action.
            Ui.Tap(menu.ActionSelectedCommand, Ui.OnMain(() => menu.ContextDialogConfig.DialogItems.Single(i => i.Text == item)));
        }

        static void Options(ScheduleDetailsPageViewModel details, ScheduleOptionsContextResultCodes item)
        {
            // The options popup is opened with the page's optionsFrame as its parameter.
            Ui.Tap(details.OpenOptionsCommand, Ui.OnMain(() => ((Page)Ui.Top).FindByName<Frame>("optionsFrame")));
            // The option is sent as its result code's number in text form.
            Ui.Tap(Ui.ViewModel<DialogScheduleOptionsViewModel>().ContextItemTappedCommand, ((int)item).ToString());
        }

        static AddScheduleViewModel StartAdd(SchedulesListViewModel list, string name, string description)
        {
            Ui.Tap(list.AddScheduleCommand);
            var site = Ui.ViewModel<SelectSiteViewModel>();
            // Each test user has one site, so the only entry is picked.
            Ui.Until(() => site.Sites?.Count == 1, "the site to pick");
            Ui.Tap(site.SiteSelectedCommand, Ui.OnMain(() => site.Sites[0]));
            var add = Ui.ViewModel<AddScheduleViewModel>();
            // Both fields are set on the main thread, because they are bound to the page.
            Do(() => { add.AddScheduleRequest.ScheduleName = name; add.AddScheduleRequest.ScheduleDescription = description; });
            return add;
        }

        /// <summary>The bars of the gauge of this name on the page on top, as drawn: each one's end and colour.</summary>
        static (double, string)[] Bar(string gauge) =>
            Ui.OnMain(() => Ui.Top.FindByName<SfLinearGauge>(gauge).Scales.Single().Pointers.Cast<BarPointer>().Select(b => (b.Value, b.Color.ToHex())).ToArray());

        /// <summary>
        /// The periods exactly as the page holds them, in their displayed order.
        /// </summary>
        static (int, int)[] Day(ScheduleDetailsPageViewModel details) => Ui.OnMain(() => details.Periods.Select(p => ((int)p.StartTime, (int)p.Mode)).ToArray());
        static DirectSchedulePeriod Period(ScheduleDetailsPageViewModel details, int start) => Ui.OnMain(() => details.Periods.Single(p => p.StartTime == start));

        /// <summary>The period editor with a time (as the time picker sets it) and a mode button ("1" eco .. "4" off).</summary>
        static DialogSchedulePeriodModeAndTimeViewModel Edit(int? minutes, string mode)
        {
            var dialog = Ui.ViewModel<DialogSchedulePeriodModeAndTimeViewModel>();
            // The time is set as the time picker would set it; null leaves the time unchanged, so
            // the editor is only opened.
            if (minutes is int m) Ui.OnMain(() => dialog.SelectedTime = TimeSpan.FromMinutes(m));
            // A null mode leaves the current mode unchanged.
            if (mode != null) Ui.Tap(dialog.SelectModeCommand, mode);
            return dialog;
        }

        static DialogSchedulePeriodModeAndTimeViewModel OpenAdd(ScheduleDetailsPageViewModel details, int minutes, string mode)
        {
            Ui.Tap(details.AddSchedulePeriodCommand);
            return Edit(minutes, mode);
        }

        static DialogSchedulePeriodModeAndTimeViewModel OpenChange(ScheduleDetailsPageViewModel details, int start, int? minutes, string mode)
        {
            // The period is found by its start, so the start must exist on the shown day.
            Ui.Tap(details.ChangePeriodCommand, Period(details, start));
            return Edit(minutes, mode);
        }

        static void Confirm(ScheduleDetailsPageViewModel details, DialogSchedulePeriodModeAndTimeViewModel dialog)
        {
            Ui.Tap(dialog.ConfirmPeriodCommand);
            // If the editor answers with a message instead of closing, this wait fails. Tests that
            // expect a refusal therefore tap ConfirmPeriodCommand directly.
            Ui.Until(() => Ui.Top?.BindingContext == details, "the period editor closed");
        }

        static void AddPeriod(ScheduleDetailsPageViewModel details, int minutes, string mode) => Confirm(details, OpenAdd(details, minutes, mode));
        /// <summary>
        /// Adding and changing share Confirm, so both wait for the schedule page to come back.
        /// </summary>
        static void ChangePeriod(ScheduleDetailsPageViewModel details, int start, int minutes, string mode) => Confirm(details, OpenChange(details, start, minutes, mode));

        /// <summary>The app's message on top (CommonDialog): its title, once its button is tapped.</summary>
        static string CloseMessage()
        {
            var dialog = Ui.ViewModel<CommonDialogViewModel>();
            var title = Ui.OnMain(() => dialog.Config.TitleText);
            // The message's first button dismisses it, and the title is read before the dialog
            // closes.
            Ui.Tap(dialog.ButtonTappedCommand, Ui.OnMain(() => dialog.Config.Buttons[0]));
            Ui.Until(() => Ui.Top?.BindingContext != dialog, "the message closed");
            return title;
        }

        /// <summary>Taps this button of the question on top (CommonDialog).</summary>
        static void Answer(string button)
        {
            var dialog = Ui.ViewModel<CommonDialogViewModel>();
            // The button is matched by its visible text, and Single fails if the question offers
            // no such button or more than one.
            Ui.Tap(dialog.ButtonTappedCommand, Ui.OnMain(() => dialog.Config.Buttons.Single(b => b.ButtonText == button)));
            Ui.Until(() => Ui.Top?.BindingContext != dialog, "the question closed");
        }
    }
}
