/*
 * Backs a popup where the user picks a start time and a mode for one period of a day's schedule,
 * then returns that choice to the page that opened it. Initialize copies the navigation parameters
 * into private state: popup mode, the period being edited, day, times already used that day, and
 * whether this is the first period. OnNavigatedTo then applies any time handed back and builds the
 * help card. The commands change SelectedTime and SelectedMode, and the confirm command packs them
 * into an AddEditSchedulePeriodPopupResult for GoBackAsync. Every command first checks and closes
 * the shared CanNavigate flag and reopens it in finally, so repeated taps cannot start a second
 * dialog or navigation.
 */
using TorreVia.Common;
using TorreVia.Common.Constants;
using TorreVia.Common.DependancyService;
using TorreVia.Common.Utils;
using TorreVia.Model;
using TorreVia.Resx;
using Parameters = TorreVia.Common.Constants.NavigationParameterConstants;
using MobileControls.Common.Utils;
using Prism.Navigation;
using Syncfusion.SfGauge.XForms;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    public class DialogSchedulePeriodModeAndTimeViewModel : BaseViewModel
    {
        /// <summary>
        /// Supplies the dialog message objects shown for the first-period and duplicate-time cases.
        /// </summary>
        private readonly DialogMessages _dialogMessages;
        /// <summary>
        /// Start times, in minutes from midnight, of the periods already in the day. Confirm
        /// refuses a time found here. It stays empty if the caller passes no list.
        /// </summary>
        private List<short> _existingTimesInSchedule = new List<short>();
        private bool _isFirstPeriod;
        private SchedulePeriodTimePopupMode _schedulePeriodTimePopupMode;
        /// <summary>
        /// Day index received from the caller. It is only passed back in the result and written to
        /// the log.
        /// </summary>
        private short _selectedDay;
        /// <summary>
        /// Period being edited, when the caller supplies one. It is returned unchanged in the
        /// result so the caller can tell which period to update.
        /// </summary>
        private DirectSchedulePeriod _selectedSchedulePeriod;
        private TimeSpan _selectedTime;
        /// <summary>
        /// Stored mode value. The default 3 is the value that ExecuteSelectModeCommand stores for
        /// button 4, which it announces as the off mode.
        /// </summary>
        private short _selectedMode = 3;
        /// <summary>
        /// Starts as midnight in device format, so the label has text before any time is set.
        /// </summary>
        private string _selectedTimeString = (new TimeSpan(0)).ToDeviceFormatString();
        /// <summary>
        /// Gauge bar pointers for the help card. The list is replaced as a whole by SetupHelpCard,
        /// never edited in place.
        /// </summary>
        private List<LinearPointer> _helpPeriodPointers = new List<LinearPointer>();

        /// <summary>
        /// Each command is wired here once. Handlers that take an object receive the view's command
        /// parameter.
        /// </summary>
        public DialogSchedulePeriodModeAndTimeViewModel(INavigationService navigationService, DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            SelectModeCommand = new Command(ExecuteSelectModeCommand);
            CancelCommand = new Command(ExecuteCancelCommand);
            ConfirmPeriodCommand = new Command(ExecuteConfirmPeriodCommand);
            SelectTimeCommand = new Command(ExecuteSelectTimeCommand);
            ShowFirstPeriodMessageCommand = new Command(ExecuteShowFirstTimePeriodCommand);
            HelpCommand = new Command(ExecuteHelpCommand);
            CloseHelpCommand = new Command(ExecuteCloseHelpCommand);
        }

        public List<LinearPointer> HelpPeriodPointers
        {
            get => _helpPeriodPointers;
            set
            {
                if (Equals(HelpPeriodPointers, value))
                {
                    return;
                }

                SetProperty(ref _helpPeriodPointers, value);
            }
        }

        /// <summary>
        /// Toggled by the help and close-help commands. ExecuteCancelCommand also reads it to
        /// decide whether cancel closes the help card or the popup.
        /// </summary>
        public bool HelpVisible { get; set; }

        public string EcoString { get; set; }

        public string ExampleString { get; set; }

        public string ComfortString { get; set; }

        public string AwayString { get; set; }

        public string OffString { get; set; }

        public string HelpTimeString1 { get; set; }

        public string HelpTimeString2 { get; set; }

        public string HelpTimeString3 { get; set; }

        public string HelpTimeString4 { get; set; }

        public string HelpTimeString5 { get; set; }

        public ICommand HelpCommand { get; set; }

        public ICommand CloseHelpCommand { get; set; }

        /// <summary>
        ///     Gets the select mode button command.
        /// </summary>
        public ICommand SelectModeCommand { get; set; }

        /// <summary>
        ///     Gets the cancel button command.
        /// </summary>
        public ICommand CancelCommand { get; set; }

        /// <summary>
        ///     Gets the confirm button command.
        /// </summary>
        public ICommand ConfirmPeriodCommand { get; set; }

        /// <summary>
        ///     Gets the open time picker command.
        /// </summary>
        public ICommand SelectTimeCommand { get; set; }

        public ICommand ShowFirstPeriodMessageCommand { get; set; }

        /// <summary>
        /// Selected start time. Setting it also refreshes SelectedTimeString, the text shown to the
        /// user.
        /// </summary>
        public TimeSpan SelectedTime
        {
            get => _selectedTime;
            set
            {
                if (TimeSpan.Equals(_selectedTime, value))
                {
                    return;
                }

                SetProperty(ref _selectedTime, value);
                // Passing the value through DateTime.TimeOfDay drops whole days, so 25:30 becomes
                // 01:30 before formatting.
                SelectedTimeString = new DateTime(value.Ticks).TimeOfDay.ToDeviceFormatString();
                RaisePropertyChanged(nameof(SelectedTimeString));
            }
        }

        /// <summary>
        /// When true, the start time is locked. Both the select-time and first-period commands show
        /// a message instead of opening the picker.
        /// </summary>
        public bool IsFirstPeriod
        {
            get => _isFirstPeriod;
            set
            {
                if (_isFirstPeriod == value)
                {
                    return;
                }

                SetProperty(ref _isFirstPeriod, value);
            }
        }

        public string SelectedTimeString
        {
            get => _selectedTimeString;
            set
            {
                if (string.Equals(_selectedTimeString, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetProperty(ref _selectedTimeString, value);
            }
        }

        /// <summary>
        /// Raw mode value, cast to ScheduleMode only when logging and when building the result.
        /// </summary>
        public short SelectedMode
        {
            get => _selectedMode;
            set
            {
                if (_selectedMode == value)
                {
                    return;
                }

                SetProperty(ref _selectedMode, value);
            }
        }

        /// <summary>
        /// Keys are read in a fixed order, and later keys overwrite SelectedTime. Add mode resets
        /// it to midnight, then a supplied period sets it from StartTime, then the TimePickerType
        /// key sets it from the SelectedTime parameter. An exception from any step is logged, and
        /// the keys after it are left unread.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            try
            {
                if (parameters.ContainsKey(Parameters.SchedulePeriodTimePopupMode))
                {
                    _schedulePeriodTimePopupMode = parameters.GetValue<SchedulePeriodTimePopupMode>(Parameters.SchedulePeriodTimePopupMode);
                    if (_schedulePeriodTimePopupMode == SchedulePeriodTimePopupMode.Add)
                    {
                        // A new period starts at midnight until the user picks a time.
                        SelectedTime = TimeSpan.FromMinutes(0);
                    }
                }

                if (parameters.ContainsKey(Parameters.SelectedSchedulePeriod))
                {
                    _selectedSchedulePeriod = parameters.GetValue<DirectSchedulePeriod>(Parameters.SelectedSchedulePeriod);
                    // StartTime is taken as minutes from midnight. For example, 450 becomes 07:30.
                    SelectedTime = TimeSpan.FromMinutes(_selectedSchedulePeriod.StartTime);
                    SelectedMode = _selectedSchedulePeriod.Mode;
                }

                if (parameters.ContainsKey(Parameters.SelectedDay))
                {
                    _selectedDay = parameters.GetValue<short>(Parameters.SelectedDay);
                }

                if (parameters.ContainsKey(Parameters.ExistingTimesInSchedule))
                {
                    _existingTimesInSchedule = parameters.GetValue<List<short>>(Parameters.ExistingTimesInSchedule);
                }

                if (parameters.ContainsKey(Parameters.IsFirstPeriod))
                {
                    IsFirstPeriod = parameters.GetValue<bool>(Parameters.IsFirstPeriod);
                }

                if (parameters.ContainsKey(Parameters.TimePickerType))
                {
                    // The presence of TimePickerType is the signal, but the time itself is read
                    // from the SelectedTime key.
                    var time = parameters.GetValue<TimeSpan>(Parameters.SelectedTime);
                    SelectedTime = time;
                }

                // Adds a flag to the parameters so that OnNavigatedTo, if it receives this same
                // parameters object, builds the help card.
                parameters.Add(Parameters.SetupHelpCard, true);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Runs each time the page is navigated to. It picks up a time returned under
        /// TimePickerType and builds the help card when the SetupHelpCard flag is present.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                if (parameters.ContainsKey(Parameters.TimePickerType))
                {
                    var time = parameters.GetValue<TimeSpan>(Parameters.SelectedTime);
                    SelectedTime = time;
                }

                if (parameters.ContainsKey(Parameters.SetupHelpCard))
                {
                    SetupHelpCard();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Fills the help card's text and bar gauge. The five time ranges are formatted in the
        /// device's clock style, so 15:00 may show as 3:00 PM. The mode labels come from localized
        /// resources.
        /// </summary>
        private void SetupHelpCard()
        {
            HelpTimeString1 = $"{TimeSpan.FromHours(0).ToDeviceFormatString()} - {TimeSpan.FromHours(7).ToDeviceFormatString()}";
            HelpTimeString2 = $"{TimeSpan.FromHours(7).ToDeviceFormatString()} - {TimeSpan.FromHours(9).ToDeviceFormatString()}";
            HelpTimeString3 = $"{TimeSpan.FromHours(9).ToDeviceFormatString()} - {TimeSpan.FromHours(15).ToDeviceFormatString()}";
            HelpTimeString4 = $"{TimeSpan.FromHours(15).ToDeviceFormatString()} - {TimeSpan.FromHours(21).ToDeviceFormatString()}";
            HelpTimeString5 = $"{TimeSpan.FromHours(21).ToDeviceFormatString()} - {TimeSpan.FromHours(0).ToDeviceFormatString()}";

            EcoString = LanguageResources.EcoUppercase;
            ComfortString = LanguageResources.ComfortUppercaseC;
            AwayString = LanguageResources.AwayUppercaseA;
            OffString = LanguageResources.OffUppercaseO;
            ExampleString = LanguageResources.Example;

            // Each Value is the point on the gauge scale where that bar ends. All bars start at
            // the scale's origin, so shorter bars overlap the start of longer ones.
            var tempHelpPeriodPointers = new List<LinearPointer>
            {
                new BarPointer
                {
                    Value = 360,
                    Color = Color.FromHex("9B9B9B"),
                    CornerRadiusType = CornerRadiusType.Start,
                    CornerRadius = 6,
                    Thickness = 27
                },
                new BarPointer
                {
                    Value = 600,
                    Color = Color.FromHex("D7324F"),
                    CornerRadiusType = CornerRadiusType.Start,
                    CornerRadius = 6,
                    Thickness = 27,
                },
                new BarPointer
                {
                    Value = 1080,
                    Color = Color.FromHex("4A5AED"),
                    CornerRadiusType = CornerRadiusType.Start,
                    CornerRadius = 6,
                    Thickness = 27
                },
                new BarPointer
                {
                    Value = 1440,
                    Color = Color.FromHex("0E7D0C"),
                    CornerRadiusType = CornerRadiusType.End,
                    CornerRadius = 6,
                    Thickness = 27
                }
            };

            // Reversing puts the 1440 bar first and the 360 bar last. If pointers are drawn in
            // list order, the shorter bars then sit on top of the longer ones and stay visible.
            tempHelpPeriodPointers.Reverse();

            HelpPeriodPointers = tempHelpPeriodPointers;
        }

        /// <summary>
        /// Tells the user that the first period's start time cannot be changed. It fills the
        /// message's Detail with midnight in device format before showing it.
        /// </summary>
        private async void ExecuteShowFirstTimePeriodCommand()
        {
            try
            {
                var message = _dialogMessages.EditSchedulePeriod_CannotEditStartTimeOfFirstPeriod;
                message.Detail = string.Format(LanguageResources.CannotEditStartTimeOfFirstPeriodDetail, new TimeSpan(0).ToDeviceFormatString());
                await ShowSimpleDialogMessage(message);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        private void ExecuteHelpCommand()
        {
            try
            {
                HelpVisible = true;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        private void ExecuteCloseHelpCommand()
        {
            try
            {
                HelpVisible = false;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Opens the native time picker, preselected with the current time, unless this is the
        /// first period, in which case it shows the locked-start message. The picker call is not
        /// awaited, so finally reopens CanNavigate as soon as the picker is shown.
        /// </summary>
        private async void ExecuteSelectTimeCommand(object obj)
        {
            Logger.LogEvent(
                $"User has pressed the select time button. Is First Period: {_isFirstPeriod}. Time to preselect: {SelectedTime}. Is Quarter Hour: false");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (IsFirstPeriod)
                    {
                        var message = _dialogMessages.EditSchedulePeriod_CannotEditStartTimeOfFirstPeriod;
                        message.Detail = string.Format(LanguageResources.CannotEditStartTimeOfFirstPeriodDetail, new TimeSpan(0).ToDeviceFormatString());
                        await ShowSimpleDialogMessage(message);
                    }
                    else
                    {
                        // Both callbacks close CanNavigate, wait 100 ms, and then restore
                        // PageIsActive and CanNavigate. The confirm callback also stores the
                        // chosen time. The last argument makes the picker follow the device's 12-
                        // or 24-hour setting.
                        DependencyService.Get<IMaterialPickers>().ShowMaterialTimePicker(new DateTime(SelectedTime.Ticks).TimeOfDay, async time =>
                                                                                                                                    {
                                                                                                                                        CanNavigate = false;
                                                                                                                                        await Task.Delay(100);
                                                                                                                                        SelectedTime = time;
                                                                                                                                        PageIsActive = true;
                                                                                                                                        CanNavigate = true;
                                                                                                                                    }, async () =>
                                                                                                                                       {
                                                                                                                                           CanNavigate = false;
                                                                                                                                           await Task.Delay(100);
                                                                                                                                           PageIsActive = true;
                                                                                                                                           CanNavigate = true;
                                                                                                                                       }, DateTimeExtensions.Is24HourClock());
                        // On Android with accessibility on, the page is marked inactive while the
                        // picker is open. The picker callbacks set it active again.
                        if (Device.RuntimePlatform == Device.Android && IsAccessbilityEnabled)
                        {
                            PageIsActive = false;
                        }
                    }
                }
                catch (Exception ex)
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
        /// When the help card is open, cancel only hides it. Otherwise it leaves the popup without
        /// returning a result.
        /// </summary>
        private async void ExecuteCancelCommand(object obj)
        {
            Logger.LogEvent("User has pressed the cancel button.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (HelpVisible)
                    {
                        HelpVisible = false;
                    }
                    else
                    {
                        await NavigationService.GoBackAsync();
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Converts the selected time to whole minutes by truncating. For example, 07:30:45 becomes
        /// 450. If those minutes already start a period in the day, it shows a duplicate-time
        /// message and stays open. Otherwise it returns the time, popup mode, edited period, mode
        /// and day to the caller.
        /// </summary>
        private async void ExecuteConfirmPeriodCommand(object obj)
        {
            Logger.LogEvent(
                $"User has pressed the confirm period button. Time already exists? {_existingTimesInSchedule.Contains((short)_selectedTime.TotalMinutes)}. Selected Time: {SelectedTime}. Mode : {(ScheduleMode)SelectedMode}. Day: {_selectedDay}.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Compares minutes only, so a time that differs from an existing start only in
                    // seconds also counts as a duplicate.
                    if (_existingTimesInSchedule.Contains((short)_selectedTime.TotalMinutes))
                    {
                        await ShowSimpleDialogMessage(_dialogMessages.AddSchedulePeriod_StartTimeAlreadyExists);
                    }
                    else
                    {
                        var popupResult = new AddEditSchedulePeriodPopupResult
                        {
                            TimeSelectedInMinutes = (short)_selectedTime.TotalMinutes,
                            SchedulePeriodTimePopupMode = _schedulePeriodTimePopupMode,
                            SelectedSchedulePeriod = _selectedSchedulePeriod,
                            SelectedMode = (ScheduleMode)SelectedMode,
                            SelectedDay = _selectedDay
                        };

                        // The result travels under a single key, which the calling page reads when
                        // navigation returns to it.
                        var param = new NavigationParameters
                        {
                            {
                                Parameters.AddEditSchedulePeriodPopupResult,
                                popupResult
                            }
                        };
                        await NavigationService.GoBackAsync(param);
                    }
                }
                catch (Exception ex)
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
        /// Maps the button parameter to a stored mode: 1 to 1, 2 to 2, 3 to 0, and 4 to 3. With a
        /// screen reader on, it also announces the chosen mode.
        /// </summary>
        private void ExecuteSelectModeCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Accepts a number or numeric string. A null parameter converts to 0 and ends
                    // in the default branch.
                    var mode = Convert.ToInt32(obj);
                    Logger.LogEvent($"User has selected {(ScheduleMode)mode} mode");
                    switch (mode)
                    {
                        case 1:
                            SelectedMode = 1;
                            if (IsAccessbilityEnabled)
                            {
                                DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{ScreenReaderLanguageResources.EcoMode} {ScreenReaderLanguageResources.Selected}");
                            }

                            break;
                        case 2:
                            SelectedMode = 2;
                            if (IsAccessbilityEnabled)
                            {
                                DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{ScreenReaderLanguageResources.ConfortMode} {ScreenReaderLanguageResources.Selected}");
                            }

                            break;
                        case 3:
                            SelectedMode = 0;
                            if (IsAccessbilityEnabled)
                            {
                                DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{ScreenReaderLanguageResources.AwayMode} {ScreenReaderLanguageResources.Selected}");
                            }

                            break;
                        case 4:
                            SelectedMode = 3;
                            if (IsAccessbilityEnabled)
                            {
                                DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{ScreenReaderLanguageResources.OffMode} {ScreenReaderLanguageResources.Selected}");
                            }

                            break;

                        default:
                            // An unknown parameter throws. The exception is caught and logged just
                            // below, and SelectedMode keeps its previous value.
                            throw new ResultOutOfRangeException($"Invalid override mode: {mode}.");
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
