/*
 * Lets the user pick a start time, in minutes from midnight, for a schedule period, and returns
 * that time to the previous page. Navigation parameters supply the mode, the period being edited,
 * the day, the start times already used that day and a time sent back from a picker, and each of
 * these can set SelectedTime. The select-time command opens a native time picker whose callbacks
 * write SelectedTime, and that setter refreshes the display string. Confirm rejects a time already
 * in the list with a dialog; otherwise it goes back with a result object. CanNavigate gates every
 * command against repeated taps.
 */
using TorreVia.Common.Constants;
using TorreVia.Common.DependancyService;
using TorreVia.Common.Utils;
using TorreVia.Model;
using MobileControls.Common.Utils;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    public class DialogSchedulePeriodTimeViewModel : BaseViewModel
    {
        private readonly DialogMessages _dialogMessages;

        /// <summary>
        /// Starts empty so the clash check in confirm works when the caller passes no existing
        /// times.
        /// </summary>
        private List<short> _existingTimesInSchedule = new List<short>();

        private SchedulePeriodTimePopupMode _schedulePeriodTimePopupMode;
        private short _selectedDay;
        private DirectSchedulePeriod _selectedSchedulePeriod;

        /// <summary>
        /// Starts as zero ticks formatted for the device. The SelectedTime setter ignores a value
        /// equal to the current one, so setting zero in Add mode does not rebuild this string; this
        /// initial value covers that case.
        /// </summary>
        private string _selectedTimeString = new TimeSpan(0).ToDeviceFormatString();
        private TimeSpan _selectedTime;
        #region Commands

        public ICommand CancelCommand { get; set; }

        public ICommand ConfirmPeriodCommand { get; set; }

        public ICommand SelectTimeCommand { get; set; }

        #endregion

        #region Properties

        public TimeSpan SelectedTime
        {
            get => _selectedTime;
            set
            {
                // An equal value returns here without raising anything, so the string is left as
                // it is.
                if (TimeSpan.Equals(_selectedTime, value)) return;
                SetProperty(ref _selectedTime, value);
                // The string is rebuilt from the TimeSpan's ticks so the text shown always follows
                // the value. The select-time command preselects the picker from the TimeSpan itself.
                SelectedTimeString = new DateTime(value.Ticks).TimeOfDay.ToDeviceFormatString();
                RaisePropertyChanged(nameof(SelectedTimeString));
            }
        }

        public string SelectedTimeString
        {
            get => _selectedTimeString;
            set
            {
                if (string.Equals(_selectedTimeString, value, StringComparison.Ordinal)) return;
                SetProperty(ref _selectedTimeString, value);
            }
        }

        #endregion

        public DialogSchedulePeriodTimeViewModel(INavigationService navigationService,
            DialogMessages dialogMessages)
            : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            CancelCommand = new Command(ExecuteCancelCommand);
            ConfirmPeriodCommand = new Command(ExecuteConfirmPeriodCommand);
            SelectTimeCommand = new Command(ExecuteSelectTimeCommand);
        }

        /// <summary>
        /// The parameter blocks run in order, and each later one that sets SelectedTime wins. For
        /// example, Add mode sets 00:00, but a passed period with StartTime 450 then sets 07:30.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                // Without this key the mode keeps its enum default.
                if (parameters.ContainsKey("schedulePeriodTimePopupMode"))
                {
                    _schedulePeriodTimePopupMode =
                        parameters.GetValue<SchedulePeriodTimePopupMode>("schedulePeriodTimePopupMode");
                    if (_schedulePeriodTimePopupMode == SchedulePeriodTimePopupMode.Add)
                    {
                        SelectedTime = TimeSpan.FromMinutes(0);
                    }
                }

                if (parameters.ContainsKey("selectedSchedulePeriod"))
                {
                    _selectedSchedulePeriod = parameters.GetValue<DirectSchedulePeriod>("selectedSchedulePeriod");
                    // StartTime is read as minutes: 450 becomes 07:30, and the setter formats it
                    // for display.
                    SelectedTime = TimeSpan.FromMinutes(_selectedSchedulePeriod.StartTime);
                }

                if (parameters.ContainsKey("selectedDay"))
                {
                    _selectedDay = parameters.GetValue<short>("selectedDay");
                }

                if (parameters.ContainsKey("existingTimesInSchedule"))
                {
                    _existingTimesInSchedule = parameters.GetValue<List<short>>("existingTimesInSchedule");
                }

                // The "timePickerType" key only marks that a picker result is present; the time
                // itself is read from "selectedTime".
                if (parameters.ContainsKey("timePickerType"))
                {
                    var timeReturned = parameters.GetValue<TimeSpan>("selectedTime");
                    SelectedTime = timeReturned;
                }
            }
            catch (Exception e)
            {
                // One try covers every block, so a bad value, such as a wrong type, stops all the
                // later keys from being read. The error is logged and the page stays open.
                Logger.LogException(e);
            }
        }

        /// <summary>
        /// Handles the same picker-result marker when navigation comes back to this page, so a
        /// returned time replaces the current selection.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                if (parameters.ContainsKey("timePickerType"))
                {
                    var timeReturned = parameters.GetValue<TimeSpan>("selectedTime");
                    SelectedTime = timeReturned;
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        #region Command Methods

        private void ExecuteSelectTimeCommand(object obj)
        {
            Logger.LogEvent(
                    $"User has pressed the select time button. Picker Type: {ETimePickerType.OneTime}. Time to preselect: {SelectedTime}. Is Quarter Hour: false");

            // Ignores the tap while another command or picker callback has CanNavigate cleared.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The picker is preselected from the TimeSpan value, not the device-formatted
                    // string, so the display format does not matter here.
                    DependencyService.Get<IMaterialPickers>().ShowMaterialTimePicker(SelectedTime, async time =>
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

                    // On Android with accessibility enabled, the page is marked inactive while the
                    // picker is up. Both picker callbacks set it active again.
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        if (IsAccessbilityEnabled)
                        {
                            PageIsActive = false;
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                }
                finally
                {
                    // Runs as soon as the picker is shown, not when it closes. The picker
                    // callbacks set CanNavigate again themselves after their 100 ms delay.
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteCancelCommand(object obj)
        {
            Logger.LogEvent("User has pressed the cancel button.");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await NavigationService.GoBackAsync();
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteConfirmPeriodCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The check uses whole minutes cast to short, so 07:30 is checked as 450. On a
                    // clash the popup stays open and no result is returned.
                    if (_existingTimesInSchedule.Contains((short)_selectedTime.TotalMinutes))
                    {
                        Logger.LogEvent(
                            $"Start Time already exists. Selected Time: {_selectedTime}. Selected Day: {_selectedDay}. Mode: {_selectedSchedulePeriod?.Mode}.");
                        await ShowSimpleDialogMessage(_dialogMessages.AddSchedulePeriod_StartTimeAlreadyExists);
                    }
                    else
                    {
                        Logger.LogEvent(
                            $"User has pressed the confirm period button. Selected Time: {_selectedTime}. Selected Day: {_selectedDay}. Mode: {_selectedSchedulePeriod?.Mode}.");

                        // Carries the minutes with the mode, day and original period. The period
                        // is null when the caller passed none.
                        var popupResult = new AddEditSchedulePeriodPopupResult()
                        {
                            TimeSelectedInMinutes = (short)_selectedTime.TotalMinutes,
                            SchedulePeriodTimePopupMode = _schedulePeriodTimePopupMode,
                            SelectedSchedulePeriod = _selectedSchedulePeriod,
                            SelectedDay = _selectedDay
                        };

                        var param = new NavigationParameters { { "addEditSchedulePeriodPopupResult", popupResult } };
                        // The previous page receives the result under this key. Cancel goes back
                        // without it.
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

        #endregion
    }
}
