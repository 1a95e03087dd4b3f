/*
 * Backs a dialog where the user chooses an override for a site or a zone: a mode, a duration
 * choice and, for timed durations, an end date and time, and hands the choice back to the previous
 * page. Initialize reads the opening navigation parameters to pick one of three popup modes and
 * may prefill the duration and end time from the zone's current setting. The picker commands and
 * OnNavigatedTo all write into the same SelectedDate, SelectedTime and SelectedOverrideDuration
 * properties. ExecuteConfirmPeriodCommand folds OverrideMode and the duration into one
 * ApplianceMode, rejects end times before the current site time, and navigates back with an
 * OverridePopupResult.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using TorreVia.Common.Constants;
using TorreVia.Common.Utils;
using TorreVia.Model;
using MobileControls.Common.Utils;
using Prism.Navigation;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    /// <summary>
    /// Every command body except ExecutePeriodSelectedCommand checks CanNavigate first and clears
    /// it while it works, so a second tap during a delay, picker or navigation is ignored; each of
    /// those bodies sets it back to true in a finally block.
    /// </summary>
    public class DialogOverrideViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// Supplies the messages for the error and validation dialogs shown through
        /// ShowSimpleDialogMessage; set once by the constructor.
        /// </summary>
        private readonly DialogMessages _dialogMessages;
        /// <summary>
        /// Starts as today's device date; the constructor replaces it through the SelectedDate
        /// setter with the date derived from site time.
        /// </summary>
        private string _selectedDateString = DateTime.Today.ToCurrentCultureString();
        private bool _modeSelectionVisible;
        private OverrideMode _overrideMode;
        private bool _contextMenuOpen;
        private OverridePopupMode _overridePopupMode;
        /// <summary>
        /// Holds an OverrideDuration value as an int, so ints from navigation results and parsed
        /// command text can be stored without conversion; stays 0 until something assigns it.
        /// </summary>
        private int _selectedOverrideDuration = 0;
        private DateTime _selectedDate;
        /// <summary>
        /// Shows a formatted zero TimeSpan until the constructor assigns SelectedTime.
        /// </summary>
        private string _selectedTimeString = new TimeSpan().ToDeviceFormatString();
        private TimeSpan _selectedTime;
        private ApplianceMode _modeSelected = ApplianceMode.Unknown;
        /// <summary>
        /// Assigned only in the two zone popup modes; in a site override it stays Guid.Empty and
        /// that value is still copied into every result.
        /// </summary>
        private Guid _zoneId;
        /// <summary>
        /// Kept only when ZoneOverrrideModePreselected arrives with a currentZoneSetting, and read
        /// only to prefill the duration and end time.
        /// </summary>
        private DirectZoneSetting _currentZoneSetting;
        #endregion

        #region Constructors
        public DialogOverrideViewModel(INavigationService navigationService, DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            // All commands are built here once; OnNavigatedTo and Initialize never replace them.
            OpenContextCommand = new Command(ExecuteOpenContextCommand);
            CancelCommand = new Command(ExecuteCancelCommand);
            ConfirmPeriodCommand = new Command(ExecuteConfirmPeriodCommand);
            SelectModeCommand = new Command(ExecuteSelectModeCommand);
            SelectTimeCommand = new Command(ExecuteSelectTimeCommand);
            SelectDateCommand = new Command(ExecuteSelectDateCommand);
            // The view passes the duration as text, which ExecutePeriodSelectedCommand parses.
            PeriodSelectedCommand = new Command<string>(selected => ExecutePeriodSelectedCommand(selected));
            // Defaults the end to one hour after the current site time, as returned by
            // GetDateTimeForSiteTimeZone for the UTC clock. Example: 14:37:42 becomes 15:37:42,
            // giving today's date and a time of 15:37:00. At 23:30 the added hour crosses
            // midnight, so SelectedDate becomes the next day and SelectedTime 00:30.
            DateTime todayInLocalTimeZone = ((App)Application.Current).GetDateTimeForSiteTimeZone(DateTime.UtcNow).AddHours(1);
            TimeSpan time = todayInLocalTimeZone.TimeOfDay;
            SelectedDate = todayInLocalTimeZone.Date;
            // Seconds are dropped here; ExecuteConfirmPeriodCommand also zeroes seconds when it
            // builds the end time.
            SelectedTime = new TimeSpan(time.Hours, time.Minutes, 0);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Public setters let these commands be swapped, but nothing in this class reassigns them
        /// after construction.
        /// </summary>
        public ICommand OpenContextCommand { get; set; } 
        public ICommand CancelCommand { get; set; }
        public ICommand PeriodSelectedCommand { get; set; }
        public ICommand ConfirmPeriodCommand { get; set; }
        public ICommand SelectModeCommand { get; set; } 
        public ICommand SelectDateCommand { get; set; }
        public ICommand SelectTimeCommand { get; set; }

        /// <summary>
        /// The equality guard returns before SetProperty, so writing the current value does
        /// nothing; the same guard appears in every setter below.
        /// </summary>
        public int SelectedOverrideDuration
        {
            get => _selectedOverrideDuration;
            set
            {
                if (_selectedOverrideDuration == value) return;
                SetProperty(ref _selectedOverrideDuration, value);
            }
        }
        public ApplianceMode ModeSelected
        {
            get => _modeSelected;
            set
            {
                if (_modeSelected == value) return;
                SetProperty(ref _modeSelected, value);
            }
        }
        /// <summary>
        /// Setting the date also refreshes SelectedDateString in the current culture's format, so
        /// views bound to the string follow changes made by the constructor, Initialize, the date
        /// picker and navigation results alike.
        /// </summary>
        public DateTime SelectedDate
        {
            get => _selectedDate;
            set
            {
                if (_selectedDate == value) return;
                SetProperty(ref _selectedDate, value);
                SelectedDateString = value.ToCurrentCultureString();
                RaisePropertyChanged(nameof(SelectedDateString));
            }
        }
        /// <summary>
        /// Written by the SelectedDate setter; assigning it directly changes only the displayed
        /// text, not SelectedDate.
        /// </summary>
        public string SelectedDateString
        {
            get => _selectedDateString;
            set
            {
                if (_selectedDateString == value) return;
                SetProperty(ref _selectedDateString, value);
            }
        }
        /// <summary>
        /// Whatever sets the time, the bound string is refreshed from it in the device format.
        /// </summary>
        public TimeSpan SelectedTime
        {
            get => _selectedTime;
            set
            {
                if (_selectedTime == value) return;
                SetProperty(ref _selectedTime, value);
                // new DateTime(value.Ticks).TimeOfDay keeps only the part below one day, so a
                // value of 1 day 02:15 shows as 02:15. A negative TimeSpan makes the DateTime
                // constructor throw ArgumentOutOfRangeException after the field has already been
                // stored.
                SelectedTimeString = new DateTime(value.Ticks).TimeOfDay.ToDeviceFormatString();
                RaisePropertyChanged(nameof(SelectedTimeString));
            }
        }

        /// <summary>
        /// Lower and upper bounds for the date picker, recomputed on every read from the current
        /// site time: the site's today through 255 days later.
        /// </summary>
        public DateTime MinimumDate => ((App)Application.Current).GetDateTimeForSiteTimeZone(DateTime.UtcNow).Date;
        public DateTime MaximumDate => ((App)Application.Current).GetDateTimeForSiteTimeZone(DateTime.UtcNow).Date + TimeSpan.FromDays(255);
        
        /// <summary>
        /// Like SelectedDateString, assigning this directly does not change SelectedTime.
        /// </summary>
        public string SelectedTimeString
        {
            get => _selectedTimeString;
            set
            {
                if (_selectedTimeString == value) return;
                SetProperty(ref _selectedTimeString, value);
            }
        }
        /// <summary>
        /// Override kind that ExecuteConfirmPeriodCommand combines with SelectedOverrideDuration;
        /// any value other than Eco, Comfort, Away or Shutdown makes confirmation fail with the
        /// error dialog.
        /// </summary>
        public OverrideMode OverrideMode
        {
            get => _overrideMode;
            set
            {
                if (_overrideMode == value) return;
                SetProperty(ref _overrideMode, value);
            }
        }

        /// <summary>
        /// Records which layout Initialize chose and is copied unchanged into every
        /// OverridePopupResult this dialog returns.
        /// </summary>
        public OverridePopupMode OverridePopupMode
        {
            get => _overridePopupMode;
            set
            {
                if (_overridePopupMode == value) return;
                SetProperty(ref _overridePopupMode, value);
            }
        }

        /// <summary>
        /// Shows the mode buttons. In this class only Initialize sets it true, for a zone override
        /// that allows mode selection, and ExecuteSelectModeCommand sets it false after a non-timer
        /// mode is picked.
        /// </summary>
        public bool ModeSelectionVisible
        {
            get => _modeSelectionVisible;
            set
            {
                if (_modeSelectionVisible == value) return;
                SetProperty(ref _modeSelectionVisible, value);
            }
        }

        /// <summary>
        /// Whether the duration options are open; ExecuteOpenContextCommand toggles it and
        /// ExecutePeriodSelectedCommand closes it.
        /// </summary>
        public bool ContextMenuOpen
        {
            get => _contextMenuOpen;
            set
            {
                if (_contextMenuOpen == value) return;
                SetProperty(ref _contextMenuOpen, value);
            }
        }

        #endregion

        #region Service Methods

        /// <summary>
        /// Reads the parameters of the navigation that opened the dialog. Without an
        /// overridePopupMode key nothing is set and the constructor defaults remain. Any exception,
        /// including the one thrown for an unknown popup mode, is only logged, so properties
        /// assigned before the failure keep their values.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            try
            {
                if (parameters.ContainsKey("overridePopupMode"))
                {
                    OverridePopupMode = parameters.GetValue<OverridePopupMode>("overridePopupMode");
                    // Only the ZoneOverrride case can set this true; the other cases leave the
                    // mode buttons hidden.
                    bool allowModeSelection = false;
                    switch (OverridePopupMode)
                    {
                        case OverridePopupMode.SiteOverride:
                            // A site override arrives with its mode fixed and without a zone id.
                            OverrideMode = parameters.GetValue<OverrideMode>("overrideMode");
                            break;
                        case OverridePopupMode.ZoneOverrride:
                            // This case leaves OverrideMode unset, so the user must choose a mode
                            // through ExecuteSelectModeCommand before confirming; that requires
                            // allowModeSelection to be true.
                            allowModeSelection = parameters.GetValue<bool>("allowModeSelection");
                            _zoneId = parameters.GetValue<Guid>("zoneId");
                            break;
                        case OverridePopupMode.ZoneOverrrideModePreselected:
                            OverrideMode = parameters.GetValue<OverrideMode>("overrideMode");
                            _zoneId = parameters.GetValue<Guid>("zoneId");
                            // Without currentZoneSetting the duration and end time keep their
                            // defaults.
                            if (parameters.ContainsKey("currentZoneSetting"))
                            {
                                _currentZoneSetting = parameters.GetValue<DirectZoneSetting>("currentZoneSetting");
                                // Maps the zone's current appliance mode onto a duration within
                                // the same override kind: the plain mode gives Constant, the Now
                                // mode gives Now, and the Timed mode gives Timed plus its stored
                                // end. Example: OverrideMode Eco with CurrentMode EcoTimed selects
                                // Timed and loads OverrideDateTo. A current mode from another
                                // family leaves SelectedOverrideDuration unchanged.
                                switch (OverrideMode)
                                {
                                    case OverrideMode.Away:
                                        if (_currentZoneSetting.CurrentMode == (int)ApplianceMode.Away)
                                        {
                                            SelectedOverrideDuration = (int) OverrideDuration.Constant;
                                        }else if (_currentZoneSetting.CurrentMode == (int) ApplianceMode.AwayNow)
                                        {
                                            SelectedOverrideDuration = (int) OverrideDuration.Now;
                                        }
                                        else if (_currentZoneSetting.CurrentMode == (int) ApplianceMode.AwayTimed)
                                        {
                                            SelectedOverrideDuration = (int) OverrideDuration.Timed;
                                            // The stored end goes through
                                            // GetDateTimeForSiteTimeZone before being split into
                                            // date and time of day; the time keeps any seconds,
                                            // which ExecuteConfirmPeriodCommand later drops. The
                                            // same steps repeat in the Eco, Comfort and Shutdown
                                            // branches.
                                            DateTime dateTo = ((App)Application.Current).GetDateTimeForSiteTimeZone((DateTime)_currentZoneSetting.OverrideDateTo);
                                            SelectedDate = dateTo.Date;
                                            SelectedTime = dateTo.TimeOfDay;
                                        }

                                        break;
                                    case OverrideMode.Eco:
                                        if (_currentZoneSetting.CurrentMode == (int)ApplianceMode.Eco)
                                        {
                                            SelectedOverrideDuration = (int) OverrideDuration.Constant;
                                        }else if (_currentZoneSetting.CurrentMode == (int) ApplianceMode.EcoNow)
                                        {
                                            SelectedOverrideDuration = (int) OverrideDuration.Now;
                                        }
                                        else if (_currentZoneSetting.CurrentMode == (int) ApplianceMode.EcoTimed)
                                        {
                                            SelectedOverrideDuration = (int) OverrideDuration.Timed;
                                            DateTime dateTo = ((App)Application.Current).GetDateTimeForSiteTimeZone((DateTime)_currentZoneSetting.OverrideDateTo);
                                            SelectedDate = dateTo.Date;
                                            SelectedTime = dateTo.TimeOfDay;
                                        }
                                        break;
                                    case OverrideMode.Comfort:
                                        if (_currentZoneSetting.CurrentMode == (int)ApplianceMode.Comfort)
                                        {
                                            SelectedOverrideDuration = (int) OverrideDuration.Constant;
                                        }else if (_currentZoneSetting.CurrentMode == (int) ApplianceMode.ComfortNow)
                                        {
                                            SelectedOverrideDuration = (int) OverrideDuration.Now;
                                        }
                                        else if (_currentZoneSetting.CurrentMode == (int) ApplianceMode.ComfortTimed)
                                        {
                                            SelectedOverrideDuration = (int) OverrideDuration.Timed;
                                            DateTime dateTo = ((App)Application.Current).GetDateTimeForSiteTimeZone((DateTime)_currentZoneSetting.OverrideDateTo);
                                            SelectedDate = dateTo.Date;
                                            SelectedTime = dateTo.TimeOfDay;
                                        }
                                        break;
                                    case OverrideMode.Shutdown:
                                        if (_currentZoneSetting.CurrentMode == (int)ApplianceMode.Shutdown)
                                        {
                                            SelectedOverrideDuration = (int) OverrideDuration.Constant;
                                        }else if (_currentZoneSetting.CurrentMode == (int) ApplianceMode.ShutdownNow)
                                        {
                                            SelectedOverrideDuration = (int) OverrideDuration.Now;
                                        }
                                        else if (_currentZoneSetting.CurrentMode == (int) ApplianceMode.ShutdownTimed)
                                        {
                                            SelectedOverrideDuration = (int) OverrideDuration.Timed;
                                            DateTime dateTo = ((App)Application.Current).GetDateTimeForSiteTimeZone((DateTime)_currentZoneSetting.OverrideDateTo);
                                            SelectedDate = dateTo.Date;
                                            SelectedTime = dateTo.TimeOfDay;
                                        }
                                        break;
                                }
                            }
                            break;
                        default:
                            // Caught below and only logged; the dialog stays open with whatever
                            // was set so far.
                            throw new ResultOutOfRangeException("Invalid override popup mode: " + OverridePopupMode);
                    }
                    if(allowModeSelection)
                    {
                        ModeSelectionVisible = true;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        /// <summary>
        /// Takes values passed back when a picker or the duration menu returns to this dialog. Each
        /// key is checked on its own, so one return can update several properties; failures are
        /// logged and not shown.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                if (parameters.ContainsKey("contextItemSelected"))
                {
                    // Stored without a range check; ExecuteConfirmPeriodCommand later rejects
                    // numbers that match no OverrideDuration case.
                    int selected = parameters.GetValue<int>("contextItemSelected");
                    SelectedOverrideDuration = selected;
                }
                // The presence of timePickerType triggers the update, but the time itself is read
                // from the selectedTime key.
                if (parameters.ContainsKey("timePickerType"))
                {
                    TimeSpan selected = parameters.GetValue<TimeSpan>("selectedTime");
                    SelectedTime = selected;
                }
                if (parameters.ContainsKey("pickerSelectedDate"))
                {
                    // Goes through the SelectedDate setter, so the displayed date string follows.
                    SelectedDate = parameters.GetValue<DateTime>("pickerSelectedDate");
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }

        }

        #endregion

        #region Command Methods

        /// <summary>
        /// Opens the date picker of the IMaterialPickers service from DependencyService,
        /// preselecting SelectedDate within MinimumDate and MaximumDate. The first callback
        /// receives the chosen date; the second receives nothing. Both block navigation for a 100
        /// ms pause, then set PageIsActive and CanNavigate to true; only the first one changes
        /// SelectedDate.
        /// </summary>
        private void ExecuteSelectDateCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the select date button. Date to preselect: {SelectedDate}.");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    DependencyService.Get<Common.DependancyService.IMaterialPickers>()
                        .ShowMaterialDatePicker(SelectedDate, MinimumDate, MaximumDate, async dateTime =>
                        {
                            CanNavigate = false;
                            await Task.Delay(100);
                            SelectedDate = dateTime;
                            PageIsActive = true;
                            CanNavigate = true;
                        },
                        async () =>
                        {
                            CanNavigate = false;
                            await Task.Delay(100);
                            PageIsActive = true;
                            CanNavigate = true;
                        });

                    // On Android with accessibility enabled the page is marked inactive while the
                    // picker is shown; either callback sets it active again.
                    if (Device.RuntimePlatform == Device.Android && IsAccessbilityEnabled)
                    {
                        PageIsActive = false;
                    }
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                }
                finally
                {
                    // Runs as soon as ShowMaterialDatePicker returns, independent of when the
                    // callbacks later run.
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// The text must be an integer; it is parsed before the delay, so bad text fails before the
        /// menu closes. After 250 ms the menu closes and the duration is stored. Unlike the other
        /// commands this one does not check CanNavigate.
        /// </summary>
        private async void ExecutePeriodSelectedCommand(string selected)
        {
            int period = int.Parse(selected);

            await Task.Delay(250);
            ContextMenuOpen = false;
            SelectedOverrideDuration = period;
        }

        /// <summary>
        /// Follows the same flow as ExecuteSelectDateCommand with the time picker. The preselected
        /// value is reduced to its time of day, and the result of
        /// DateTimeExtensions.Is24HourClock() is passed as the last argument.
        /// </summary>
        private void ExecuteSelectTimeCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the select time button. Time to preselect: {SelectedTime}.");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    DependencyService.Get<Common.DependancyService.IMaterialPickers>()
                    .ShowMaterialTimePicker(new DateTime(SelectedTime.Ticks).TimeOfDay, async time =>
                    {
                        CanNavigate = false;
                        await Task.Delay(100);
                        // Goes through the SelectedTime setter, so the display string updates too.
                        SelectedTime = time;
                        PageIsActive = true;
                        CanNavigate = true;
                    },
                    async () =>
                    {
                        CanNavigate = false;
                        await Task.Delay(100);
                        PageIsActive = true;
                        CanNavigate = true;
                    },
                    DateTimeExtensions.Is24HourClock());

                    if (Device.RuntimePlatform == Device.Android && IsAccessbilityEnabled)
                    {
                        PageIsActive = false;
                    }
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Toggles the duration menu, so pressing the same button again closes it.
        /// </summary>
        private void ExecuteOpenContextCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the override duration button - opening options.");

            if (!CanNavigate)
                return;

            CanNavigate = false;

            try
            {
                ContextMenuOpen = !ContextMenuOpen;
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Navigates back without parameters, so the previous page receives no overridePopupResult.
        /// </summary>
        private async void ExecuteCancelCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the cancel button.");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await NavigationService.GoBackAsync();
                }
                catch(Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Builds the result in order: zone id and popup mode first, then an ApplianceMode from the
        /// OverrideMode and duration pair, so Comfort with Now becomes ComfortNow. Only Timed
        /// durations set OverrideDateTo. An unknown mode or duration throws, and the catch shows
        /// ErrorApplyingOverride without navigating.
        /// </summary>
        private async void ExecuteConfirmPeriodCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    OverridePopupResult popupResult = new OverridePopupResult
                    {
                        ZoneId = _zoneId, 
                        OverridePopupMode = OverridePopupMode
                    };
                    // Reads the backing field, which holds the same value the OverrideMode
                    // property returns.
                    switch (_overrideMode)
                    {
                        case OverrideMode.Eco:
                            switch (SelectedOverrideDuration)
                            {
                                case (int)OverrideDuration.Constant:
                                    popupResult.Mode = ApplianceMode.EcoConstant;
                                    break;
                                case (int)OverrideDuration.Now:
                                    popupResult.Mode = ApplianceMode.EcoNow;
                                    break;
                                case (int)OverrideDuration.Timed:
                                    popupResult.Mode = ApplianceMode.EcoTimed;
                                    // Combines the picked day with the hours and minutes of
                                    // SelectedTime and zero seconds, so 18:45:30 becomes 18:45:00
                                    // on that day. The same construction repeats in the other
                                    // three modes.
                                    popupResult.OverrideDateTo = new DateTime(SelectedDate.Year, SelectedDate.Month,
                                        SelectedDate.Day, SelectedTime.Hours, SelectedTime.Minutes, 0);
                                    break;
                                default:
                                    throw new ResultOutOfRangeException($"Invalid override duration: {SelectedOverrideDuration}.");
                            }

                            break;
                        case OverrideMode.Comfort:
                            switch (SelectedOverrideDuration)
                            {
                                case (int)OverrideDuration.Constant:
                                    popupResult.Mode = ApplianceMode.ComfortConstant;
                                    break;
                                case (int)OverrideDuration.Now:
                                    popupResult.Mode = ApplianceMode.ComfortNow;
                                    break;
                                case (int)OverrideDuration.Timed:
                                    popupResult.Mode = ApplianceMode.ComfortTimed;
                                    popupResult.OverrideDateTo = new DateTime(SelectedDate.Year, SelectedDate.Month,
                                        SelectedDate.Day, SelectedTime.Hours, SelectedTime.Minutes, 0);
                                    break;
                                default:
                                    throw new ResultOutOfRangeException($"Invalid override duration: {SelectedOverrideDuration}.");
                            }

                            break;
                        case OverrideMode.Away:
                            switch (SelectedOverrideDuration)
                            {
                                case (int)OverrideDuration.Constant:
                                    popupResult.Mode = ApplianceMode.AwayConstant;
                                    break;
                                case (int)OverrideDuration.Now:
                                    popupResult.Mode = ApplianceMode.AwayNow;
                                    break;
                                case (int)OverrideDuration.Timed:
                                    popupResult.Mode = ApplianceMode.AwayTimed;
                                    popupResult.OverrideDateTo = new DateTime(SelectedDate.Year, SelectedDate.Month,
                                        SelectedDate.Day, SelectedTime.Hours, SelectedTime.Minutes, 0);
                                    break;
                                default:
                                    throw new ResultOutOfRangeException($"Invalid override duration: {SelectedOverrideDuration}.");
                            }

                            break;
                        case OverrideMode.Shutdown:
                            switch (SelectedOverrideDuration)
                            {
                                case (int)OverrideDuration.Constant:
                                    popupResult.Mode = ApplianceMode.ShutdownConstant;
                                    break;
                                case (int)OverrideDuration.Now:
                                    popupResult.Mode = ApplianceMode.ShutdownNow;
                                    break;
                                case (int)OverrideDuration.Timed:
                                    popupResult.Mode = ApplianceMode.ShutdownTimed;
                                    popupResult.OverrideDateTo = new DateTime(SelectedDate.Year, SelectedDate.Month,
                                        SelectedDate.Day, SelectedTime.Hours, SelectedTime.Minutes, 0);
                                    break;
                                default:
                                    throw new ResultOutOfRangeException($"Invalid override duration: {SelectedOverrideDuration}.");
                            }

                            break;
                        default:
                            throw new ResultOutOfRangeException($"Invalid override mode: {(int)_overrideMode}.");
                    }

                    // Only timed results are checked. An end earlier than the current site time
                    // shows OverrideEndDateShouldBeInTheFuture and returns with the dialog still
                    // open; the finally block still re-enables navigation.
                    if (popupResult.OverrideDateTo.HasValue && popupResult.OverrideDateTo.Value < ((App)Application.Current).GetDateTimeForSiteTimeZone(DateTime.UtcNow))
                    {
                        Logger.LogEvent($"User has selected an override end date in the the past: {popupResult.OverrideDateTo}");
                        await ShowSimpleDialogMessage(_dialogMessages.OverrideEndDateShouldBeInTheFuture);
                        return;
                    }

                    // Uses the same overridePopupResult key that ExecuteSelectModeCommand uses for
                    // a timer result, so the previous page reads both from one place.
                    NavigationParameters parameters = new NavigationParameters { { "overridePopupResult", popupResult } };

                    Logger.LogEvent($"User has pressed the confirm period button. Override Mode Selected: {OverrideMode}. Duration: {(OverrideDuration)SelectedOverrideDuration}.");

                    // The previous page receives the result under overridePopupResult.
                    await NavigationService.GoBackAsync(parameters);
                }
                catch (Exception e)
                {
                    // The error dialog is awaited before the exception is logged.
                    await ShowSimpleDialogMessage(_dialogMessages.ErrorApplyingOverride);
                    Logger.LogException(e);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// obj is the button's CommandParameter and goes through Convert.ToInt32, so both 3 and "3"
        /// work. Values outside 1 to 5 throw and show ErrorApplyingOverride.
        /// </summary>
        private async void ExecuteSelectModeCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    int buttonSelected = Convert.ToInt32(obj);
                    switch (buttonSelected)
                    {
                        // A timer needs no duration, so the dialog returns at once with Mode Timer
                        // and no OverrideDateTo, skipping ExecuteConfirmPeriodCommand.
                        case 1:
                            Logger.LogEvent("User has selected the timer button.");
                            OverridePopupResult result = new OverridePopupResult
                            {
                                ZoneId = _zoneId, 
                                Mode = ApplianceMode.Timer, 
                                OverridePopupMode = OverridePopupMode
                            };
                            ModeSelected = ApplianceMode.Timer;
                            NavigationParameters parameters = new NavigationParameters { { "overridePopupResult", result } };
                            // ModeSelected changes before the 500 ms pause, so the chosen button
                            // state is on screen before the dialog closes.
                            await Task.Delay(500);
                            await NavigationService.GoBackAsync(parameters);
                            break;
                        case 2:
                            Logger.LogEvent("User has selected the eco button.");
                            // Eco, Comfort, Away and Shutdown keep the dialog open. Each sets
                            // OverrideMode for the later confirmation, marks the matching Now mode
                            // as selected, and after 500 ms hides the mode buttons.
                            OverrideMode = OverrideMode.Eco;
                            ModeSelected = ApplianceMode.EcoNow;
                            await Task.Delay(500);
                            ModeSelectionVisible = false;
                            break;
                        case 3:
                            Logger.LogEvent("User has selected the comfort button.");
                            OverrideMode = OverrideMode.Comfort;
                            ModeSelected = ApplianceMode.ComfortNow;
                            await Task.Delay(500);
                            ModeSelectionVisible = false;
                            break;
                        case 4:
                            Logger.LogEvent("User has selected the away button.");
                            OverrideMode = OverrideMode.Away;
                            ModeSelected = ApplianceMode.AwayNow;
                            await Task.Delay(500);
                            ModeSelectionVisible = false;
                            break;
                        case 5:
                            Logger.LogEvent("User has selected the shutdown button.");
                            OverrideMode = OverrideMode.Shutdown;
                            ModeSelected = ApplianceMode.ShutdownNow;
                            await Task.Delay(500);
                            ModeSelectionVisible = false;
                            break;
                        default:
                            throw new ResultOutOfRangeException($"Invalid override mode: {buttonSelected}.");
                    }
                }
                catch (Exception e)
                {
                    // CanNavigate stays false until this dialog finishes, because the finally
                    // block runs after it.
                    await ShowSimpleDialogMessage(_dialogMessages.ErrorApplyingOverride);
                    Logger.LogException(e);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        #endregion
    }
}
