/*
 * Backs a page for editing one schedule's periods one weekday at a time. Initialize takes the
 * schedule and a cloned baseline of its periods from navigation parameters. Every edit changes
 * DirectSchedule.DirectSchedulePeriods in memory, recomputes HasUnsavedChanges against that
 * baseline, then rebuilds the selected day's list and its gauge bars. Popups and picker pages hand
 * their results back through OnNavigatedTo parameters, which route each result to the matching
 * edit method. Saving checks that all seven days have a period, sends the whole period list to the
 * API, writes the schedule into the local Akavache cache and resets the baseline. Navigating
 * commands share the CanNavigate flag so overlapping taps are ignored.
 */
using Acr.UserDialogs;
using Akavache;
using TorreVia.Common.Constants;
using TorreVia.Common.DependancyService;
using TorreVia.Common.Utils;
using TorreVia.Interfaces;
using TorreVia.Model;
using TorreVia.Resx;
using MobileControls.Common;
using MobileControls.Common.DependancyService;
using MobileControls.Common.Utils;
using MobileControls.Extensions;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Prism.Navigation;
using Syncfusion.SfGauge.XForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Days = TorreVia.Common.Constants.Days;

namespace TorreVia.ViewModels
{
    public class ScheduleDetailsPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Kept equal to "current periods differ from baseline" by CheckForUnsavedChanges, which
        /// runs after every edit and after a save; it decides whether leaving or copying first asks
        /// to save.
        /// </summary>
        private bool _hasUnsavedChanges = false;
        /// <summary>
        /// Baseline of periods as last loaded or saved; Initialize and a successful save replace it
        /// with a Clone() of the live list, and ResetScheduleForSelectedDay restores a day from it.
        /// </summary>
        private List<DirectSchedulePeriod> _originalDirectSchedulePeriods = new List<DirectSchedulePeriod>();
        private readonly IApiService _apiService;
        private readonly DialogMessages _dialogMessages;
        private bool _allowAddPeriod;
        /// <summary>
        /// Rebuilt as a new list by UpdateGauge, one bar per period of the selected day.
        /// </summary>
        private List<LinearPointer> _periodPointers = new List<LinearPointer>();
        /// <summary>
        /// Weekday shown on the page; it is cast to Days and used as an index into
        /// Constants.ShortToWeekDayText, and periods are matched to it through DayOfWeek.
        /// </summary>
        private short _selectedDay = 0;
        private DirectSchedule _directSchedule;
        private bool _hasPeriods;
        /// <summary>
        /// Only the selected day's periods, sorted by start time. The items are the same objects
        /// held in DirectSchedule.DirectSchedulePeriods, so edits made through either list affect
        /// both.
        /// </summary>
        private ObservableCollection<DirectSchedulePeriod> _periods;
        private DirectSchedulePeriod _selectedSchedulePeriod;
        /// <summary>
        /// Remembers which options action waited on the "update schedule" prompt: 1 for copy to
        /// schedules, 3 for assign to zones, 0 for none. The prompt's update button reads it after
        /// saving to run that action again.
        /// </summary>
        private short _optionSelectedBeforeScheduleChanged;

        public ScheduleDetailsPageViewModel(INavigationService navigationService, IApiService apiService, DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;
            // ResetCommand is not assigned here, so anything bound to it gets null.
            OpenWeeklySummaryCommand = new Command(ExecuteOpenWeeklySummaryCommand);
            DaySelectedCommand = new Command(ExecuteDaySelectedCommand);
            AddSchedulePeriodCommand = new Command(ExecuteAddSchedulePeriodCommand);
            BackCommand = new Command(ExecuteBackCommand);
            ChangePeriodCommand = new Command(ExecuteChangePeriodCommand);
            DeletePeriodCommand = new Command(ExecuteDeletePeriodCommand);
            ImportDayCommand = new Command(ExecuteImportDayCommand);
            SaveCommand = new Command(ExecuteSaveCommand);
            OpenOptionsCommand = new Command(ExecuteOpenOptionsCommand);
        }

        #region Commands

        public ICommand OpenOptionsCommand { get; set; }

        public ICommand OpenWeeklySummaryCommand { get; set; }
        
        public ICommand DaySelectedCommand { get; set; }

        public ICommand DeletePeriodCommand { get; set; }

        public ICommand ChangePeriodCommand { get; set; }

        public ICommand ResetCommand { get; set; }
        
        public ICommand BackCommand { get; set; }

        public ICommand SaveCommand { get; set; }

        public ICommand ImportDayCommand { get; set; }

        public ICommand AddSchedulePeriodCommand { get; set; }

        #endregion

        #region Bindable properties

        public DirectSchedule DirectSchedule
        {
            get => _directSchedule;
            set
            {
                if (Equals(_directSchedule, value))
                {
                    return;
                }

                SetProperty(ref _directSchedule, value);
            }
        }

        /// <summary>
        /// Replaced with a new list instead of mutated, so the Equals guard, which compares List
        /// references, lets the change through.
        /// </summary>
        public List<DirectSchedulePeriod> OriginalDirectSchedulePeriods
        {
            get => _originalDirectSchedulePeriods;
            set
            {
                if (Equals(OriginalDirectSchedulePeriods, value))
                {
                    return;
                }

                SetProperty(ref _originalDirectSchedulePeriods, value);
            }
        }

        public DirectSchedulePeriod SelectedSchedulePeriod
        {
            get => _selectedSchedulePeriod;
            set
            {
                if (Equals(_selectedSchedulePeriod, value))
                {
                    return;
                }

                SetProperty(ref _selectedSchedulePeriod, value);
            }
        }

        /// <summary>
        /// LoadPeriodsForSelectedDay always sets a new collection, so views see one reset
        /// notification rather than per-item changes.
        /// </summary>
        public ObservableCollection<DirectSchedulePeriod> Periods
        {
            get => _periods;
            set
            {
                if (Equals(Periods, value))
                {
                    return;
                }

                SetProperty(ref _periods, value);
            }
        }

        /// <summary>
        /// Screen-reader fragments exposed so the view can bind localized text.
        /// </summary>
        public string StartsAtText
        {
            get
            {
                return ScreenReaderLanguageResources.StartsAt;
            }
        }

        public string ForText
        {
            get
            {
                return ScreenReaderLanguageResources.For;
            }
        }

        /// <summary>
        /// Assigning a new list is what raises the change notification; adding to the existing list
        /// would go through the reference-equal guard and notify nothing.
        /// </summary>
        public List<LinearPointer> PeriodPointers
        {
            get => _periodPointers;
            set
            {
                if (Equals(PeriodPointers, value))
                {
                    return;
                }

                SetProperty(ref _periodPointers, value);
            }
        }

        public short SelectedDay
        {
            get => _selectedDay;
            set
            {
                if (_selectedDay == value)
                {
                    return;
                }

                SetProperty(ref _selectedDay, value);
            }
        }

        /// <summary>
        /// Set by LoadPeriodsForSelectedDay: adding is allowed only when the schedule is neither
        /// locked nor default and the day has fewer than 8 periods.
        /// </summary>
        public bool AllowAddPeriod
        {
            get => _allowAddPeriod;
            set
            {
                if (_allowAddPeriod == value)
                {
                    return;
                }

                SetProperty(ref _allowAddPeriod, value);
            }
        }

        public bool HasUnsavedChanges
        {
            get => _hasUnsavedChanges;
            set
            {
                if (_hasUnsavedChanges == value)
                {
                    return;
                }

                SetProperty(ref _hasUnsavedChanges, value);
            }
        }

        /// <summary>
        /// True when the selected day has at least one period; recalculated on every day load.
        /// </summary>
        public bool HasPeriods
        {
            get => _hasPeriods;
            set
            {
                if (_hasPeriods == value)
                {
                    return;
                }

                SetProperty(ref _hasPeriods, value);
            }
        }

        #endregion

        /// <summary>
        /// Reads the starting day and the schedule from the incoming parameters. OnNavigatedTo
        /// loads periods only when the same "selectedSchedule" key is present, so both methods
        /// depend on it arriving together with the schedule.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            if (parameters.ContainsKey("currentDay"))
            {
                SelectedDay = parameters.GetValue<short>("currentDay");
            }
            if (parameters.ContainsKey("selectedSchedule"))
            {
                DirectSchedule = parameters.GetValue<DirectSchedule>("selectedSchedule");
                // The baseline is a Clone() of the period list taken before any edit.
                // CheckForUnsavedChanges compares against it, ResetScheduleForSelectedDay copies
                // from it, and it is only replaced after a save.
                OriginalDirectSchedulePeriods = new List<DirectSchedulePeriod>(DirectSchedule.DirectSchedulePeriods.Clone());
            }
        }

        /// <summary>
        /// Each key below is an independent result from a page or popup this view model opened.
        /// More than one can be handled in a single call, in the order written. Any exception is
        /// logged, and CanNavigate is set back to true in every case.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                // First arrival with a schedule: build the list and gauge for SelectedDay, which
                // Initialize set.
                if (parameters.ContainsKey("selectedSchedule"))
                {
                    LoadPeriodsForSelectedDay();
                }

                // Returning from the weekly summary with a chosen day switches to that day through
                // the same path as a tap.
                if (parameters.ContainsKey("weeklyScheduleDaySelected"))
                {
                    ExecuteDaySelectedCommand(parameters.GetValue<short>("weeklyScheduleDaySelected"));
                }

                // FromDay's periods replace those of every day in ToDays; afterwards only the
                // selected day is reloaded.
                if (parameters.ContainsKey("copyToDaysPopupResult"))
                {
                    CopyToDaysPopupResult result = parameters.GetValue<CopyToDaysPopupResult>("copyToDaysPopupResult");
                    CopyCurrentDayPeriodsToSelectedDays(result.FromDay, result.ToDays);
                }
                
                // Only the selected day is replaced with the other schedule's periods for that
                // same weekday; other days are untouched.
                if (parameters.ContainsKey("importFromSchedule"))
                {
                    DirectSchedule scheduleToImportFrom = parameters.GetValue<DirectSchedule>("importFromSchedule");
                    ReplaceCurrentDayPeriodsWithPeriodsFromSelectedSchedule(scheduleToImportFrom);
                }

                if (parameters.ContainsKey("addEditSchedulePeriodPopupResult"))
                {
                    AddEditSchedulePeriodPopupResult result = parameters.GetValue<AddEditSchedulePeriodPopupResult>("addEditSchedulePeriodPopupResult");

                    switch (result.SchedulePeriodTimePopupMode)
                    {
                        case SchedulePeriodTimePopupMode.Add:

                            // Appends the new period; the list is re-sorted by start time when it
                            // reloads.
                            InsertPeriodForSelectedDay(result.SelectedDay, result.TimeSelectedInMinutes, result.SelectedMode);
                            
                            if (IsAccessbilityEnabled)
                            {
                                // Counts this day's periods after the insert, so the announced
                                // number is the new total. For example, with three periods already
                                // present, adding one at 390 minutes reads "Period 4 added and set
                                // to <mode> at 06:30:00".
                                DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{ScreenReaderLanguageResources.Period} {DirectSchedule.DirectSchedulePeriods.Where(x => x.DayOfWeek == SelectedDay).Count()} {ScreenReaderLanguageResources.Added} {ScreenReaderLanguageResources.And} {ScreenReaderLanguageResources.SetTo} {Constants.ShortToModeText[(short)result.SelectedMode]} {ScreenReaderLanguageResources.At} {TimeSpan.FromMinutes(result.TimeSelectedInMinutes).ToString()}");
                            }

                            break;
                        case SchedulePeriodTimePopupMode.Edit:
                            // SelectedSchedulePeriod is set by ExecuteChangePeriodCommand before
                            // the popup opens and cleared by day loads, so a stale edit result
                            // with no current selection is dropped.
                            if (SelectedSchedulePeriod != null)
                            {
                                UpdateSelectedPeriod(result.SelectedSchedulePeriod, result.TimeSelectedInMinutes, result.SelectedMode);

                                // The 1-based position is taken in the schedule list's own order,
                                // filtered to the day, and after UpdateSelectedPeriod has already
                                // applied the new time and mode.
                                DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{ScreenReaderLanguageResources.Period} {DirectSchedule.DirectSchedulePeriods.Where(x => x.DayOfWeek == SelectedDay).ToList().IndexOf(result.SelectedSchedulePeriod)+1} {ScreenReaderLanguageResources.SetTo} {Constants.ShortToModeText[(short)result.SelectedMode]} {ScreenReaderLanguageResources.At} {TimeSpan.FromMinutes(result.TimeSelectedInMinutes).ToString()}");
                            }

                            break;
                    };
                }
                
                // The options popup reports one chosen action. Each action either opens a
                // confirmation dialog or navigates on; CanNavigate stays false until the finally
                // block.
                if (parameters.ContainsKey("scheduleOptionsContextResultCodes"))
                {
                    // Blocks the guarded commands while an options action is dispatched.
                    CanNavigate = false;
                    ScheduleOptionsContextResultCodes result = parameters.GetValue<ScheduleOptionsContextResultCodes>("scheduleOptionsContextResultCodes");
                    switch (result)
                    {
                        case ScheduleOptionsContextResultCodes.ResetDailyPlan:
                            // Confirmation before resetting; the message names the day through
                            // ShortToWeekDayText[SelectedDay].
                            CommonDialogConfig config = new CommonDialogConfig(LanguageResources.ResetDailyPlan, $"{string.Format(LanguageResources.AreYourSureYouWantToResetTheDaySchedule, Constants.ShortToWeekDayText[SelectedDay])}", "", "OnNavigatedTo");
                            List<DialogButton> buttons = new List<DialogButton>()
                            {
                                new DialogButton()
                                {
                                    ButtonText = LanguageResources.Cancel,
                                },
                                new DialogButton()
                                {
                                    ButtonText = LanguageResources.ResetDay,
                                    IsBold = true,
                                    TextColor = Color.FromHex("#72246C"),
                                    ButtonAction = () =>
                                    {
                                        // Reads SelectedDay when the button is pressed, not when
                                        // the dialog was built.
                                        ResetScheduleForSelectedDay(SelectedDay);
                                        return Task.CompletedTask;
                                    }
                                },
                            };
                            config.Buttons = buttons;
                            NavigationParameters param = new NavigationParameters()
                            {
                                { "commonDialogConfig", config }
                            };
                            await NavigationService.NavigateAsync("CommonDialog", param);
                            break;
                        case ScheduleOptionsContextResultCodes.CopyDailyPlan:
                            await CopyDailyPlan();
                            break;
                        case ScheduleOptionsContextResultCodes.CopyScheduleTo:
                            await SelectSchedulesToCopyScheduleTo();
                            break;
                        case ScheduleOptionsContextResultCodes.ImportScheduleFrom:
                            await ImportScheduleFrom();
                            break;
                        case ScheduleOptionsContextResultCodes.SetScheduleForZones:
                            await SelectZonesToAssignScheduleTo();
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, nameof(OnNavigatedTo), nameof(ScheduleDetailsPageViewModel));
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Opens the options popup anchored to the tapped control. The command parameter must be
        /// the Frame itself: any other type throws the cast exception, which is logged. The popup
        /// receives whether the schedule is default and whether there are unsaved changes.
        /// </summary>
        public async void ExecuteOpenOptionsCommand(object obj)
        {
            if (CanNavigate == false)
            {
                return;
            }

            CanNavigate = false;

            try
            {
                Frame optionsButton = (Frame)obj;
                NavigationParameters param = new NavigationParameters()
                {
                    { "frame", optionsButton },
                    { "inDefaultMode", DirectSchedule.IsDefault },
                    { "hasUnsavedChanges", _hasUnsavedChanges },
                };
                await NavigationService.NavigateAsync("DialogScheduleOptions", param);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteOpenOptionsCommand), nameof(ScheduleDetailsPageViewModel));
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Starts copying this schedule to other schedules. With unsaved edits it first asks to
        /// save, because the copy works from the saved schedule; otherwise it goes to multi-select
        /// by site id, or to site selection when the schedule has no site yet.
        /// </summary>
        private async Task SelectSchedulesToCopyScheduleTo()
        {
            try
            {
                if (HasUnsavedChanges)
                {
                    // Recorded before the prompt so the update button knows to re-enter this
                    // method once the save finishes.
                    _optionSelectedBeforeScheduleChanged = 1;
                    CommonDialogConfig config = new CommonDialogConfig(LanguageResources.UpdateSchedule, LanguageResources.UpdateScheduleDetail,"", nameof(SelectSchedulesToCopyScheduleTo));
                    List<DialogButton> buttons = new List<DialogButton>()
                    {
                        new DialogButton()
                        {
                            ButtonText = LanguageResources.Cancel,
                            ButtonAction = () =>
                            {
                                _optionSelectedBeforeScheduleChanged = 0;
                                return Task.CompletedTask;
                            }
                        },
                        new DialogButton()
                        {
                            ButtonText = LanguageResources.UpdateSchedule,
                            IsBold = true,
                            TextColor = Color.FromHex("#72246C"),
                            ButtonAction = async () =>
                            {
                                // Saves without leaving the page. If the save fails or is skipped
                                // for lack of network, HasUnsavedChanges stays true and
                                // re-entering below shows this prompt again.
                                await SaveSchedulePeriods(false);

                                // The same dispatch appears in SelectZonesToAssignScheduleTo, so
                                // the field, not the dialog that was built, picks which action
                                // resumes.
                                if (_optionSelectedBeforeScheduleChanged == 1)
                                {
                                    await SelectSchedulesToCopyScheduleTo();
                                }
                                else if (_optionSelectedBeforeScheduleChanged == 3)
                                {
                                    await SelectZonesToAssignScheduleTo();
                                }

                                // Cleared after the resumed action so a later prompt starts from
                                // 0.
                                _optionSelectedBeforeScheduleChanged = 0;
                            }
                        },
                    };
                    config.Buttons = buttons;
                    NavigationParameters param = new NavigationParameters()
                    {
                        { "commonDialogConfig", config }
                    };
                    await NavigationService.NavigateAsync("CommonDialog", param);
                }
                else
                {
                    Logger.LogEvent($"Executing {nameof(SelectSchedulesToCopyScheduleTo)}. Selected Schedule Id: {DirectSchedule?.Id}.", nameof(SelectSchedulesToCopyScheduleTo), nameof(ScheduleDetailsPageViewModel));

                    if (DirectSchedule != null)
                    {
                        // A schedule with a site id lets the user pick target schedules directly;
                        // without one, SelectSite in CopyScheduleTo mode receives the schedule
                        // instead.
                        if (DirectSchedule.SiteId != null)
                        {
                            NavigationParameters param = new NavigationParameters()
                            {
                                { "selectScheduleMode", SelectScheduleMode.CopyScheduleToOtherSchedules },
                                { "currentScheduleId", DirectSchedule.Id },
                                { "siteId", DirectSchedule.SiteId },
                            };
                            await NavigationService.NavigateAsync("SelectScheduleMulti", param);
                        }
                        else
                        {
                            NavigationParameters param = new NavigationParameters()
                            {
                                { "selectSiteMode", SelectSiteMode.CopyScheduleTo },
                                { "selectedSchedule", DirectSchedule },
                                { "siteId", DirectSchedule.SiteId },
                            };
                            await NavigationService.NavigateAsync("SelectSite", parameters: param);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(SelectSchedulesToCopyScheduleTo), nameof(ScheduleDetailsPageViewModel));
            }
        }

        /// <summary>
        /// Starts assigning this schedule to zones. It uses the same save-first prompt as
        /// SelectSchedulesToCopyScheduleTo, with 3 as the remembered action. It then opens zone
        /// multi-select for the site, or site selection in ApplyScheduleTo mode when there is no
        /// site id.
        /// </summary>
        private async Task SelectZonesToAssignScheduleTo()
        {
            try
            {
                if (HasUnsavedChanges)
                {
                    // Makes the update button's dispatch call this method again after saving.
                    _optionSelectedBeforeScheduleChanged = 3;

                    CommonDialogConfig config = new CommonDialogConfig(LanguageResources.UpdateSchedule, LanguageResources.UpdateScheduleDetail, "", nameof(SelectZonesToAssignScheduleTo));
                    List<DialogButton> buttons = new List<DialogButton>()
                    {
                        new DialogButton()
                        {
                            ButtonText = LanguageResources.Cancel,
                            ButtonAction = () =>
                            {
                                _optionSelectedBeforeScheduleChanged = 0;
                                return Task.CompletedTask;
                            }
                        },
                        new DialogButton()
                        {
                            ButtonText = LanguageResources.UpdateSchedule,
                            IsBold = true,
                            TextColor = Color.FromHex("#72246C"),
                            ButtonAction = async () =>
                            {
                                // Saves in place; the dispatch below reruns the remembered action.
                                await SaveSchedulePeriods(false);

                                if (_optionSelectedBeforeScheduleChanged == 1)
                                {
                                    await SelectSchedulesToCopyScheduleTo();
                                }
                                else if (_optionSelectedBeforeScheduleChanged == 3)
                                {
                                    await SelectZonesToAssignScheduleTo();
                                }

                                _optionSelectedBeforeScheduleChanged = 0;
                            }
                        },
                    };
                    config.Buttons = buttons;
                    NavigationParameters param = new NavigationParameters()
                    {
                        { "commonDialogConfig", config }
                    };
                    await NavigationService.NavigateAsync("CommonDialog", param);
                }
                else
                {
                    Logger.LogEvent($"Executing {nameof(SelectZonesToAssignScheduleTo)}. Selected Schedule Id: {DirectSchedule?.Id}.", nameof(SelectZonesToAssignScheduleTo), nameof(ScheduleDetailsPageViewModel));
                    if (DirectSchedule != null)
                    {
                        if (DirectSchedule.SiteId != null)
                        {
                            NavigationParameters param = new NavigationParameters()
                            {
                                { "selectZoneMode", SelectZoneMode.CopyScheduleTo },
                                { "selectedSchedule", DirectSchedule },
                                { "siteId", DirectSchedule.SiteId },
                            };
                            await NavigationService.NavigateAsync("SelectZoneMulti", param);
                        }
                        else
                        {
                            NavigationParameters param = new NavigationParameters()
                            {
                                { "selectSiteMode", SelectSiteMode.ApplyScheduleTo },
                                { "selectedSchedule", DirectSchedule },
                                { "siteId", DirectSchedule.SiteId },
                            };
                            await NavigationService.NavigateAsync("SelectSite", parameters: param);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(SelectZonesToAssignScheduleTo), nameof(ScheduleDetailsPageViewModel));
            }
        }

        /// <summary>
        /// Opens the schedule picker in import mode for this site, excluding nothing itself; a
        /// chosen schedule comes back under "importFromSchedule" and replaces only the selected
        /// day.
        /// </summary>
        private async Task ImportScheduleFrom()
        {
            try
            {
                Logger.LogEvent($"Executing {nameof(ImportScheduleFrom)}. Selected Schedule Id: {DirectSchedule?.Id}.", nameof(ImportScheduleFrom), nameof(ScheduleDetailsPageViewModel));
                NavigationParameters param = new NavigationParameters()
                {
                    { "selectScheduleMode", SelectScheduleMode.ImportSchedule },
                    { "siteId", DirectSchedule.SiteId },
                    { "currentScheduleId", DirectSchedule.Id },
                };
                await NavigationService.NavigateAsync("SelectSchedule", param);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ImportScheduleFrom), nameof(ScheduleDetailsPageViewModel));
            }
        }

        /// <summary>
        /// Opens day selection seeded with the current day as a Days value; a later
        /// "copyToDaysPopupResult" is applied by CopyCurrentDayPeriodsToSelectedDays.
        /// </summary>
        private async Task CopyDailyPlan()
        {
            try
            {
                Logger.LogEvent($"Executing {nameof(CopyDailyPlan)}. Selected Schedule Id: {DirectSchedule?.Id}.", nameof(CopyDailyPlan), nameof(ScheduleDetailsPageViewModel));
                NavigationParameters param = new NavigationParameters()
                {
                    { "selectedDay", (Days)SelectedDay },
                };
                await NavigationService.NavigateAsync("SelectDayPage", param);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(CopyDailyPlan), nameof(ScheduleDetailsPageViewModel));
            }
        }

        /// <summary>
        /// Switches the shown weekday. The selection is cleared on every tap, but the list and
        /// gauge are rebuilt only when the day actually changes, so tapping the current day keeps
        /// edits to Periods' display state.
        /// </summary>
        private void ExecuteDaySelectedCommand(object obj)
        {
            if (CanNavigate == false)
            {
                return;
            }

            CanNavigate = false;

            try
            {
                SelectedSchedulePeriod = null;
                // Convert.ToInt16 accepts a boxed number or a numeric string such as "3", and
                // turns a null parameter into 0.
                short day = Convert.ToInt16(obj);
                Logger.LogEvent($"User has selected a day. Selected Day: {day}. Schedule Id: {DirectSchedule.Id}", nameof(ExecuteDaySelectedCommand), nameof(ScheduleDetailsPageViewModel));
                // Compared before SelectedDay is overwritten; afterwards the two would always
                // match.
                bool dayChanged = day != SelectedDay;
                SelectedDay = day;

                if (dayChanged)
                {
                    LoadPeriodsForSelectedDay();
                }

                if (IsAccessbilityEnabled)
                {
                    DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{Constants.ShortToWeekDayText[day]} {ScreenReaderLanguageResources.Selected}");
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteDaySelectedCommand), nameof(ScheduleDetailsPageViewModel));
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Leaves the page. With unsaved edits it asks whether to discard or save; saving passes
        /// true so navigation back happens only after a successful save.
        /// </summary>
        private async void ExecuteBackCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the back button. Has unsaved changes: {_hasUnsavedChanges}. Schedule Id: {DirectSchedule.Id}", nameof(ExecuteBackCommand), nameof(ScheduleDetailsPageViewModel));

            if (CanNavigate == false)
            {
                return;
            }

            CanNavigate = false;

            try
            {
                if (HasUnsavedChanges)
                {
                    CommonDialogConfig config = new CommonDialogConfig(LanguageResources.SaveYourChanges, LanguageResources.UnsavedChangesDetail, "", nameof(ExecuteBackCommand));
                    List<DialogButton> buttons = new List<DialogButton>()
                    {
                        new DialogButton()
                        {
                            ButtonText = LanguageResources.DiscardChanges,
                            ButtonAction = async () =>
                            {
                                // A 100 ms wait runs before navigating back after the discard
                                // button is pressed.
                                await Task.Delay(100);
                                GoBack();
                            }
                        },
                        new DialogButton()
                        {
                            ButtonText = LanguageResources.SaveChanges,
                            IsBold = true,
                            TextColor = Color.FromHex("#72246C"),
                            ButtonAction = async () =>
                            {
                                // Goes back only if the save completes; on validation failure,
                                // missing network or an error the page stays open.
                                await SaveSchedulePeriods(true);
                            }
                        },
                    };
                    config.Buttons = buttons;
                    NavigationParameters param = new NavigationParameters()
                    {
                        { "commonDialogConfig", config }
                    };
                    await NavigationService.NavigateAsync("CommonDialog", param);
                }
                else
                {
                    GoBack();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteBackCommand), nameof(ScheduleDetailsPageViewModel));
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Sorting both lists by day, then start time, makes the comparison ignore list order, so
        /// an insert appended to the end still matches an identical baseline. Item equality comes
        /// from SchedulePeriodComparer.
        /// </summary>
        private void CheckForUnsavedChanges()
        {
            HasUnsavedChanges = !DirectSchedule.DirectSchedulePeriods.OrderBy(x => x.DayOfWeek).ThenBy(x => x.StartTime).SequenceEqual(OriginalDirectSchedulePeriods.OrderBy(x => x.DayOfWeek).ThenBy(x => x.StartTime), new SchedulePeriodComparer());
        }

        /// <summary>
        /// Tells the previous page, through "returningFromSchedulePeriods", that it is being
        /// returned to from here.
        /// </summary>
        private async void GoBack()
        {
            NavigationParameters param = new NavigationParameters()
            {
                { "returningFromSchedulePeriods", true }
            };
            Logger.LogEvent($"Navigating back from {nameof(ScheduleDetailsPageViewModel)}.", nameof(GoBack), nameof(ScheduleDetailsPageViewModel));
            await NavigationService.GoBackAsync(param);
        }

        /// <summary>
        /// Opens the week view modally and without animation, passing the whole schedule; a day
        /// picked there returns as "weeklyScheduleDaySelected".
        /// </summary>
        private async void ExecuteOpenWeeklySummaryCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the open weekly summary button. Site Id: {DirectSchedule?.SiteId}. Schedule Id: {DirectSchedule?.Id}.", nameof(ExecuteOpenWeeklySummaryCommand), nameof(ScheduleDetailsPageViewModel));

            if (CanNavigate == false)
            {
                return;
            }

            CanNavigate = false;

            try
            {
                NavigationParameters param = new NavigationParameters()
                {
                    { "selectedSchedule", _directSchedule }
                };
                await NavigationService.NavigateAsync("DialogScheduleWeeklyView", param, useModalNavigation: true, animated: false);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteOpenWeeklySummaryCommand), nameof(ScheduleDetailsPageViewModel));
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Opens the mode-and-time popup in Add mode. The result arrives in OnNavigatedTo under
        /// "addEditSchedulePeriodPopupResult".
        /// </summary>
        private async void ExecuteAddSchedulePeriodCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the add schedule period button. Selected day:{SelectedDay}. Site Id: {DirectSchedule?.SiteId}. Schedule Id: {DirectSchedule?.Id}.", nameof(ExecuteAddSchedulePeriodCommand), nameof(ScheduleDetailsPageViewModel));

            if (CanNavigate == false)
            {
                return;
            }

            CanNavigate = false;

            try
            {
                SelectedSchedulePeriod = null;
                // The popup receives the start times already used on this day under the key
                // "existingTimesInSchedule", produced by nameof.
                List<short> existingTimesInSchedule = Periods.Select(x => x.StartTime).ToList();

                NavigationParameters param = new NavigationParameters()
                {
                    { "selectedDay", SelectedDay },
                    { "schedulePeriodTimePopupMode", SchedulePeriodTimePopupMode.Add },
                    { nameof(existingTimesInSchedule), existingTimesInSchedule }
                };
                await NavigationService.NavigateAsync("DialogSchedulePeriodModeAndTime", param);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteAddSchedulePeriodCommand), nameof(ScheduleDetailsPageViewModel));
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Sends the same parameters to the same page as ImportScheduleFrom, so both routes end in
        /// ReplaceCurrentDayPeriodsWithPeriodsFromSelectedSchedule.
        /// </summary>
        private async void ExecuteImportDayCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the import day button. Selected day:{SelectedDay}. Site Id: {DirectSchedule?.SiteId}. Schedule Id: {DirectSchedule?.Id}.", nameof(ExecuteImportDayCommand), nameof(ScheduleDetailsPageViewModel));

            if (CanNavigate == false)
            {
                return;
            }

            CanNavigate = false;

            try
            {
                NavigationParameters param = new NavigationParameters()
                {
                    { "selectScheduleMode", SelectScheduleMode.ImportSchedule },
                    { "siteId", DirectSchedule.SiteId },
                    { "currentScheduleId", DirectSchedule.Id },
                };
                await NavigationService.NavigateAsync("SelectSchedule", param);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteImportDayCommand), nameof(ScheduleDetailsPageViewModel));
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Rebuilds the selected day's view from DirectSchedule. Each period gets the length until
        /// the next period starts, or until midnight (1440 minutes) for the last one, in display
        /// text and spoken form. It also gets its delete flag. HasPeriods, AllowAddPeriod and the
        /// gauge are then refreshed. Errors are logged and IsRefreshing is always cleared.
        /// </summary>
        private void LoadPeriodsForSelectedDay()
        {
            // Emptied first so the view clears before the rebuilt collection is assigned.
            Periods = new ObservableCollection<DirectSchedulePeriod>();
            SelectedSchedulePeriod = null;
            IsRefreshing = true;
            try
            {
                // The items are the live period objects, so the formatted fields set below are
                // written onto the schedule's own periods.
                List<DirectSchedulePeriod> day = DirectSchedule.DirectSchedulePeriods.Where(x => x.DayOfWeek == SelectedDay).OrderBy(x => x.StartTime).ToList();

                for (int x = 0; x < day.Count; x++)
                {
                    TimeSpan currentPeriodStartTime = TimeSpan.FromMinutes(day[x].StartTime);
                    // End of day in minutes; the last period runs up to it.
                    TimeSpan timeToAdd = TimeSpan.FromMinutes(1440);
                    bool isLastPeriod = x == day.Count - 1;

                    int hours = 0;
                    int minutes = 0;

                    if (isLastPeriod)
                    {
                        TimeSpan difference = timeToAdd - currentPeriodStartTime;
                        // A full 24-hour gap has TimeSpan.Hours of 0 and Days of 1, so it is
                        // special-cased. For example, a single period at 0 gives 1440 minutes, so
                        // hours is 24 and the text is "24h ".
                        if (difference.Days == 1)
                        {
                            hours = 24;
                        }
                        else
                        {
                            hours = difference.Hours;
                            minutes = difference.Minutes;
                        }

                        day[x].FormattedTimeUntilForVoice =
                            (hours > 0 ? $"{difference.Hours}{ScreenReaderLanguageResources.Hours}" : String.Empty) +
                            " :" +
                            (minutes > 0 ? $" & {difference.Minutes}{ScreenReaderLanguageResources.Minutes}" : String.Empty);
                    }
                    else
                    {
                        // Gap to the following period. For example, starts at 0, 390 and 1320 give
                        // 390 minutes for the first (6h 30m) and 930 for the second (15h 30m); the
                        // last, through the branch above, gets 120 (2h).
                        TimeSpan nextStartingTime = TimeSpan.FromMinutes(day[x + 1].StartTime);
                        TimeSpan difference = nextStartingTime - currentPeriodStartTime;
                        if (difference.Days == 1)
                        {
                            hours = 24;
                        }
                        else
                        {
                            hours = difference.Hours;
                            minutes = difference.Minutes;
                        }

                        day[x].FormattedTimeUntilForVoice =
                            (hours > 0 ? $"{difference.Hours}{ScreenReaderLanguageResources.Hours}" : String.Empty) +
                            " :" +
                            (minutes > 0 ? $" & {difference.Minutes}{ScreenReaderLanguageResources.Minutes}" : String.Empty);
                    }

                    // Short label such as "6h 30m"; a zero part is left out, while the space
                    // between parts is always present, so 120 minutes gives "2h ".
                    string formattedNextPeriodTime =
                       (hours > 0 ? $"{hours}{"h"}" : String.Empty) +
                       " " +
                       (minutes > 0 ? $"{minutes}{"m"}" : String.Empty);

                    day[x].FormattedTimeUntilNextPeriod = $"{formattedNextPeriodTime}";
                    // The first period of the day can never be deleted, and none can be when the
                    // schedule is locked; ExecuteDeletePeriodCommand enforces the same rule.
                    day[x].AllowDelete = !DirectSchedule.IsLocked && x > 0;
                }

                HasPeriods = day.Count > 0;
                // Default schedules and locked schedules can't gain periods, and a day is capped
                // at 8.
                AllowAddPeriod = !DirectSchedule.IsLocked && day.Count < 8 && !DirectSchedule.IsDefault;
                Periods = new ObservableCollection<DirectSchedulePeriod>(day);
                // Runs after Periods is assigned, because the gauge is built from that collection.
                UpdateGauge();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(LoadPeriodsForSelectedDay), nameof(ScheduleDetailsPageViewModel));
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Builds one bar per period of the selected day on a 0 to 1440 minute scale. Each bar's
        /// Value is the minute where its period ends, meaning the next period's start or 1440 for
        /// the last. Its colour comes from the period's mode: 0, 1 and 2 have their own colours and
        /// any other value is grey.
        /// </summary>
        private void UpdateGauge()
        {
            try
            {
                List<LinearPointer> barPointers = new List<LinearPointer>();

                for (int x = 0; x < Periods.Count; x++)
                {
                    bool isLastPeriod = x == Periods.Count - 1;

                    // Only the last bar rounds both corners; the others round only their start.
                    barPointers.Add(new BarPointer()
                    {
                        Value = isLastPeriod ? 1440 : Periods[x + 1].StartTime,
                        Color = Periods[x].Mode switch
                        {
                            2 => Color.FromHex("D7324F"),
                            0 => Color.FromHex("4A5AED"),
                            1 => Color.FromHex("0E7D0C"),
                            _ => Color.FromHex("9B9B9B"),
                        },
                        CornerRadiusType = isLastPeriod ? CornerRadiusType.Both : CornerRadiusType.Start,
                        CornerRadius = 6,
                        Thickness = 27,
                    });
                }
                // After reversing, the bar ending at 1440 comes first and the earliest-ending bar
                // last.
                barPointers.Reverse();
                PeriodPointers = barPointers;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(UpdateGauge), nameof(ScheduleDetailsPageViewModel));
            }
        }

        /// <summary>
        /// Opens the mode-and-time popup in Edit mode for the tapped period. It does nothing when
        /// the schedule is locked or no period is passed. The chosen period becomes
        /// SelectedSchedulePeriod, which OnNavigatedTo requires before applying the result.
        /// </summary>
        private async void ExecuteChangePeriodCommand(object obj)
        {
            if (CanNavigate == false)
            {
                return;
            }

            CanNavigate = false;

            try
            {
                if (!DirectSchedule.IsLocked && obj != null)
                {
                    DirectSchedulePeriod schedulePeriod = (DirectSchedulePeriod)obj;
                    SelectedSchedulePeriod = schedulePeriod;

                    Logger.LogEvent($"User has pressed the change period button. Site Id: {DirectSchedule?.SiteId}. Schedule Id: {DirectSchedule?.Id}.  Period Start Time: {SelectedSchedulePeriod.StartTime}", nameof(ExecuteChangePeriodCommand), nameof(ScheduleDetailsPageViewModel));

                    // The period's own time is excluded so keeping its current start time doesn't
                    // count as taken.
                    List<short> existingTimesInSchedule = Periods
                    .Where(x => x != schedulePeriod)
                    .Select(x => x.StartTime).ToList();

                    // "isFirstPeriod" is true only for a period starting at minute 0.
                    NavigationParameters param = new NavigationParameters()
                    {
                        { "selectedSchedulePeriod", schedulePeriod },
                        { "selectedDay", SelectedDay },
                        { "schedulePeriodTimePopupMode", SchedulePeriodTimePopupMode.Edit },
                        { nameof(existingTimesInSchedule), existingTimesInSchedule },
                        { "isFirstPeriod", schedulePeriod.StartTime == 0 }
                    };
                    await NavigationService.NavigateAsync("DialogSchedulePeriodModeAndTime", param);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteChangePeriodCommand), nameof(ScheduleDetailsPageViewModel));
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Applies an edit result to the period in the live schedule list and then recomputes the
        /// unsaved flag and reloads the day. Because the item is changed in place, the Periods
        /// entry showing it is the same object. If Find returns no match, the null access throws
        /// and OnNavigatedTo logs the exception.
        /// </summary>
        private void UpdateSelectedPeriod(DirectSchedulePeriod selectedPeriod, short selectedTime, ScheduleMode selectedMode)
        {
            Logger.LogEvent($"Executing {nameof(UpdateSelectedPeriod)}. Selected Time:{selectedTime}. Site Id: {DirectSchedule?.SiteId}. Schedule Id: {DirectSchedule?.Id}. Selected Mode: {selectedMode}.", nameof(UpdateSelectedPeriod), nameof(ScheduleDetailsPageViewModel));
            DirectSchedulePeriod editedPeriod = DirectSchedule.DirectSchedulePeriods.Find(x => x == selectedPeriod);

            editedPeriod.StartTime = selectedTime;
            editedPeriod.Mode = (short)selectedMode;
            CheckForUnsavedChanges();

            LoadPeriodsForSelectedDay();
        }

        /// <summary>
        /// Restores one day to the baseline: the day's current periods are removed and a Clone() of
        /// each baseline period for that day is added. Other days and their edits are left alone.
        /// </summary>
        private void ResetScheduleForSelectedDay(short selectedDay)
        {
            Logger.LogEvent($"Executing {nameof(ResetScheduleForSelectedDay)}. Selected Day: {SelectedDay}. Site Id: {DirectSchedule?.SiteId}. Schedule Id: {DirectSchedule?.Id}.", nameof(ResetScheduleForSelectedDay), nameof(ScheduleDetailsPageViewModel));

            // Both lists are materialized first, so removing from DirectSchedulePeriods below
            // doesn't disturb the enumeration.
            List<DirectSchedulePeriod> selectedDayCurrentPeriods = DirectSchedule.DirectSchedulePeriods.Where(x => x.DayOfWeek == selectedDay).ToList();
            List<DirectSchedulePeriod> selectedDayOriginalPeriods = OriginalDirectSchedulePeriods.Where(x => x.DayOfWeek == selectedDay).ToList();

            foreach (DirectSchedulePeriod period in selectedDayCurrentPeriods)
            {
                DirectSchedule.DirectSchedulePeriods.Remove(period);
            }

            foreach (DirectSchedulePeriod period in selectedDayOriginalPeriods)
            {
                DirectSchedule.DirectSchedulePeriods.Add(period.Clone());
            }

            CheckForUnsavedChanges();

            LoadPeriodsForSelectedDay();
        }

        /// <summary>
        /// Overwrites each target day with new period objects carrying FromDay's mode, schedule id
        /// and start time. For example, fromDay 0 with periods at 0 and 420 and toDays [2, 4] gives
        /// days 2 and 4 exactly those two start times. Only DayOfWeek, Mode, ScheduleId and
        /// StartTime are set on the copies.
        /// </summary>
        private void CopyCurrentDayPeriodsToSelectedDays(short fromDay, List<short> toDays)
        {
            Logger.LogEvent($"Executing {nameof(CopyCurrentDayPeriodsToSelectedDays)}. Site Id: {DirectSchedule?.SiteId}. Schedule Id: {DirectSchedule?.Id}. From day: {fromDay}. To Days: {String.Join(", ", toDays)}.", nameof(CopyCurrentDayPeriodsToSelectedDays), nameof(ScheduleDetailsPageViewModel));

            foreach (short day in toDays)
            {
                // The target day is emptied before copying, so the result replaces rather than
                // merges.
                DirectSchedule.DirectSchedulePeriods.RemoveAll(x => x.DayOfWeek == day);

                // Re-read for every target day from the live list.
                List<DirectSchedulePeriod> currentDayPeriodsToCopy = DirectSchedule.DirectSchedulePeriods.Where(x => x.DayOfWeek == fromDay).ToList();
                foreach (DirectSchedulePeriod periodToCopy in currentDayPeriodsToCopy)
                {
                    DirectSchedule.DirectSchedulePeriods.Add(new DirectSchedulePeriod()
                    {
                        DayOfWeek = day,
                        Mode = periodToCopy.Mode,
                        ScheduleId = periodToCopy.ScheduleId,
                        StartTime = periodToCopy.StartTime
                    });
                }
            }

            CheckForUnsavedChanges();

            LoadPeriodsForSelectedDay();
        }        
        
        /// <summary>
        /// Replaces only the selected day with new periods built from the other schedule's periods
        /// for the same weekday. If that schedule has none for the day, the day ends up empty, and
        /// saving will then be refused by the all-days check.
        /// </summary>
        private void ReplaceCurrentDayPeriodsWithPeriodsFromSelectedSchedule(DirectSchedule copyFromDirectSchedule)
        {
            Logger.LogEvent($"Executing {nameof(ReplaceCurrentDayPeriodsWithPeriodsFromSelectedSchedule)}. Site Id: {DirectSchedule?.SiteId}. From Schedule Id: {copyFromDirectSchedule.Id}. To Schedule Id: {DirectSchedule?.Id}", nameof(ReplaceCurrentDayPeriodsWithPeriodsFromSelectedSchedule), nameof(ScheduleDetailsPageViewModel));

            DirectSchedule.DirectSchedulePeriods.RemoveAll(x => x.DayOfWeek == SelectedDay);

            List<DirectSchedulePeriod> currentDayPeriodsToCopy = copyFromDirectSchedule.DirectSchedulePeriods.Where(x => x.DayOfWeek == SelectedDay).ToList();
            foreach (DirectSchedulePeriod periodToCopy in currentDayPeriodsToCopy)
            {
                DirectSchedule.DirectSchedulePeriods.Add(new DirectSchedulePeriod()
                {
                    DayOfWeek = SelectedDay,
                    Mode = periodToCopy.Mode,
                    ScheduleId = periodToCopy.ScheduleId,
                    StartTime = periodToCopy.StartTime
                });
            }

            CheckForUnsavedChanges();

            LoadPeriodsForSelectedDay();
        }        

        /// <summary>
        /// Adds one period from an Add popup result to the live schedule under this schedule's id,
        /// then refreshes the unsaved flag and the view. Nothing here rejects a start time already
        /// in use; the popup receives the taken times instead.
        /// </summary>
        private void InsertPeriodForSelectedDay(short selectedDay, short selectedTime, ScheduleMode selectedMode)
        {
            Logger.LogEvent($"Executing {nameof(InsertPeriodForSelectedDay)}. Day Of Week: {selectedDay}. Time: {selectedTime}. Mode: {selectedMode}.  Schedule Id: {DirectSchedule?.Id}",
                nameof(InsertPeriodForSelectedDay),
                nameof(ScheduleDetailsPageViewModel));

            DirectSchedulePeriod periodToAdd = new DirectSchedulePeriod()
            {
                DayOfWeek = selectedDay,
                Mode = (short)selectedMode,
                ScheduleId = DirectSchedule.Id,
                StartTime = selectedTime,
            };

            // Appended at the end; CheckForUnsavedChanges and LoadPeriodsForSelectedDay both sort,
            // so position is irrelevant.
            DirectSchedule.DirectSchedulePeriods.Add(periodToAdd);
            CheckForUnsavedChanges();

            LoadPeriodsForSelectedDay();
        }

        /// <summary>
        /// Removes the tapped period from the live schedule. Locked schedules and the day's first
        /// period, as shown in Periods, are refused without feedback; either way CanNavigate is
        /// restored.
        /// </summary>
        private void ExecuteDeletePeriodCommand(object obj)
        {
            if (CanNavigate == false)
            {
                return;
            }

            CanNavigate = false;

            try
            {
                if (DirectSchedule.IsLocked)
                { 
                    return;
                }

                DirectSchedulePeriod selectedPeriod = (DirectSchedulePeriod)obj;
                
                if (selectedPeriod == Periods[0])
                {
                    // Can't delete first schedule period
                    return;
                }

                Logger.LogEvent($"User has pressed the delete period button. Site Id: {DirectSchedule?.SiteId}. Schedule Id: {DirectSchedule?.Id}.  Period start time: {selectedPeriod?.StartTime}", nameof(ExecuteDeletePeriodCommand), nameof(ScheduleDetailsPageViewModel));

                if (IsAccessbilityEnabled)
                {
                    // The position is computed before Remove, since afterwards the period is no
                    // longer in the list and IndexOf would give -1.
                    DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{ScreenReaderLanguageResources.Period} {DirectSchedule.DirectSchedulePeriods.Where(x => x.DayOfWeek == SelectedDay).ToList().IndexOf(selectedPeriod)+1} {ScreenReaderLanguageResources.Deleted}");
                }

                DirectSchedule.DirectSchedulePeriods.Remove(selectedPeriod);
                CheckForUnsavedChanges();
                LoadPeriodsForSelectedDay();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteDeletePeriodCommand), nameof(ScheduleDetailsPageViewModel));
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Plain save that stays on the page; SaveSchedulePeriods handles its own errors, so only
        /// the guard flag needs the finally block.
        /// </summary>
        private async void ExecuteSaveCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the save button. Site Id: {DirectSchedule?.SiteId}. Schedule Id: {DirectSchedule?.Id}.", nameof(ExecuteSaveCommand), nameof(ScheduleDetailsPageViewModel));

            if (CanNavigate == false)
            {
                return;
            }

            CanNavigate = false;

            try
            {
                await SaveSchedulePeriods();
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Saves the whole schedule. It requires network access and at least one period on each day
        /// 0 to 6, then sends every period to the API. On success it replaces this schedule in the
        /// cached "Schedules" list, points cached zones that use it at the updated object, resets
        /// the baseline and optionally goes back. Failures before or during the API call show the
        /// CouldNotUpdateSchedule message through HandleError.
        /// </summary>
        private async Task SaveSchedulePeriods(bool goBackWhenComplete = false)
        {
            Logger.LogEvent($"Executing {nameof(SaveSchedulePeriods)}. Site Id: {DirectSchedule?.SiteId}. Schedule Id: {DirectSchedule?.Id}.", nameof(SaveSchedulePeriods), nameof(ScheduleDetailsPageViewModel));

            try
            {
                IProgressDialog progressDialog = null;
                try
                {
                    // Without internet a toast is shown and nothing is saved; the finally block
                    // still runs with a null dialog.
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        progressDialog = _dialogs.Loading(LanguageResources.Saving);
                    }
                    else
                    {
                        DependencyService.Get<IToast>().ShowToast(LanguageResources.NoInternetTitle, ToastDuration.Long, "#D7324F", ToastLocation.Bottom);
                        return;
                    }

                    // Collects localized names of days with no period. For example, a schedule
                    // whose periods cover only days 0 to 5 yields the single name for (Days)6.
                    List<string> daysMissingSchedule = new List<string>();
                    for (int i = 0; i < 7; i++)
                    {
                        if (DirectSchedule != null)
                        {
                            if (DirectSchedule.DirectSchedulePeriods.All(x => x.DayOfWeek != i))
                            {
                                Days day = (Days)i;
                                switch (day)
                                {
                                    case Days.Monday:
                                        daysMissingSchedule.Add(LanguageResources.Monday);
                                        break;
                                    case Days.Tuesday:
                                        daysMissingSchedule.Add(LanguageResources.Tuesday);
                                        break;
                                    case Days.Wednesday:
                                        daysMissingSchedule.Add(LanguageResources.Wednesday);
                                        break;
                                    case Days.Thursday:
                                        daysMissingSchedule.Add(LanguageResources.Thursday);
                                        break;
                                    case Days.Friday:
                                        daysMissingSchedule.Add(LanguageResources.Friday);
                                        break;
                                    case Days.Saturday:
                                        daysMissingSchedule.Add(LanguageResources.Saturday);
                                        break;
                                    case Days.Sunday:
                                        daysMissingSchedule.Add(LanguageResources.Sunday);
                                        break;
                                }
                            }
                        }
                    }

                    if (daysMissingSchedule.Any())
                    {
                        DialogMessage dialogMessage = _dialogMessages.CouldNotUpdateSchedule_DayMissingSchedule;
                        // The shared DialogMessage from DialogMessages gets its Detail overwritten
                        // with the comma-joined day names each time.
                        dialogMessage.Detail = string.Format(LanguageResources.AllDaysMustHaveOneScheduleDetail, String.Join(", ", daysMissingSchedule));
                        await ShowSimpleDialogMessage(dialogMessage);
                    }
                    else
                    {
                        Logger.LogEvent($"Calling API to update schedule periods. Site Id: {DirectSchedule?.SiteId}. Schedule Id: {DirectSchedule?.Id}", nameof(SaveSchedulePeriods), nameof(ScheduleDetailsPageViewModel));
                        // SiteId.Value throws when the schedule has no site id, and HandleError
                        // reports it like any API failure.
                        await _apiService.UpdateSchedulePeriods(new UpdateSchedulePeriodsRequest()
                        {
                            SiteId = DirectSchedule.SiteId.Value,
                            ScheduleId = DirectSchedule.Id,
                            Periods = DirectSchedule.DirectSchedulePeriods,
                        });

                        Logger.LogEvent($"Successfully returned from API.  Updating cache. Site Id: {DirectSchedule?.SiteId}. Schedule Id: {DirectSchedule?.Id}", nameof(SaveSchedulePeriods), nameof(ScheduleDetailsPageViewModel));

                        // A missing or unreadable cache entry becomes an empty list through Catch,
                        // so a first save still writes the schedule.
                        List<DirectSchedule> schedules = await Akavache.BlobCache.LocalMachine.GetObject<List<DirectSchedule>>("Schedules").Catch(Observable.Return(new List<DirectSchedule>()));

                        if (schedules == null)
                        {
                            schedules = new List<DirectSchedule>();
                        }

                        // Drops any older copy with the same id before appending, so the cache
                        // holds at most one entry per schedule id.
                        schedules = schedules.Where(x => x.Id != DirectSchedule.Id).ToList();
                        schedules.Add(DirectSchedule);
                        await Akavache.BlobCache.LocalMachine.InsertObject("Schedules", schedules);

                        // Zones are cached per site under "Zones" followed by the site id.
                        List<DirectZone> zones = await Akavache.BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{DirectSchedule.SiteId.Value}").Catch(Observable.Return(new List<DirectZone>()));

                        if (zones == null)
                        {
                            zones = new List<DirectZone>();
                        }

                        // Only zones whose setting references this schedule id are updated; the
                        // whole zone list is then written back.
                        List<DirectZone> zonesInSchedule = zones.Where(x => x.DirectZoneSetting.ScheduleId == DirectSchedule.Id).ToList();
                        foreach (DirectZone zone in zonesInSchedule)
                        {
                            zone.DirectZoneSetting.DirectSchedule = DirectSchedule;
                        }

                        await Akavache.BlobCache.LocalMachine.InsertObject($"Zones{DirectSchedule.SiteId.Value}", zones);

                        Logger.LogEvent($"Local storage updated successfully. Site Id: {DirectSchedule?.SiteId}. Schedule Id: {DirectSchedule?.Id}", nameof(SaveSchedulePeriods), nameof(ScheduleDetailsPageViewModel));

                        DependencyService.Get<IToast>().ShowToast(LanguageResources.ScheduleSaved, ToastDuration.Long, "#D7324F", ToastLocation.Bottom);
                        // The saved state becomes the new baseline, so the following check clears
                        // HasUnsavedChanges and the save prompts stop appearing.
                        OriginalDirectSchedulePeriods = new List<DirectSchedulePeriod>(DirectSchedule.DirectSchedulePeriods.Clone());
                        CheckForUnsavedChanges();

                        // Used by the back and save dialog so leaving happens only after the cache
                        // and baseline are updated.
                        if (goBackWhenComplete)
                        {
                            GoBack();
                        }
                    }
                }
                catch (Exception e)
                {
                    // Covers the validation dialog, API and cache steps.
                    HandleError(e, nameof(SaveSchedulePeriods), nameof(ScheduleDetailsPageViewModel), _dialogMessages.CouldNotUpdateSchedule);
                }
                finally
                {
                    // Closes the loading dialog on every path, including the early return.
                    progressDialog?.Dispose();
                }
            }
            catch (Exception e)
            {
                // Catches anything escaping the inner handler, such as a failure inside
                // HandleError, so the async callers never see it.
                Logger.LogException(e, nameof(SaveSchedulePeriods), nameof(ScheduleDetailsPageViewModel));
            }
        }
    }
}
