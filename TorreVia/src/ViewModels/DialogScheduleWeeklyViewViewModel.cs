/*
 * Shows one schedule as a read-only week of colored bars, one list of gauge pointers per day.
 * Initialize takes the schedule from navigation, copies its periods into a new list, sets the
 * title and builds all seven pointer lists. Each day's bars come from that day's periods sorted by
 * start time: a bar ends where the next period starts, or at the end of the day. Tapping a day
 * goes back with that day's index as a parameter; close goes back with none. Both commands clear
 * CanNavigate while they run.
 */
using TorreVia.Model;
using MobileControls.Common.Utils;
using Newtonsoft.Json;
using Prism.Navigation;
using Syncfusion.SfGauge.XForms;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using System.Linq;

namespace TorreVia.ViewModels
{
    public class DialogScheduleWeeklyViewViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// Starts empty so GetPointersForDay can filter it before any schedule has been loaded.
        /// </summary>
        private List<DirectSchedulePeriod> _directSchedulePeriods = new List<DirectSchedulePeriod>();
        private DirectSchedule _directSchedule;
        private List<LinearPointer> _periodPointersFri = new List<LinearPointer>();
        private List<LinearPointer> _periodPointersMon = new List<LinearPointer>();
        private List<LinearPointer> _periodPointersSat = new List<LinearPointer>();
        private List<LinearPointer> _periodPointersSun = new List<LinearPointer>();

        private List<LinearPointer> _periodPointersThurs = new List<LinearPointer>();
        private List<LinearPointer> _periodPointersTue = new List<LinearPointer>();
        private List<LinearPointer> _periodPointersWed = new List<LinearPointer>();
        private string _title;

        #endregion

        #region Commands

        public ICommand CloseCommand { get; set; }

        public ICommand DaySelectedCommand { get; set; }

        #endregion

        #region Properties

        public DirectSchedule DirectSchedule
        {
            get => _directSchedule;
            set
            {
                if (Equals(_directSchedule, value)) return;
                SetProperty(ref _directSchedule, value);
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal)) return;
                SetProperty(ref _title, value);
            }
        }
        
        public List<DirectSchedulePeriod> DirectSchedulePeriods
        {
            get => _directSchedulePeriods;
            set
            {
                if (Equals(DirectSchedulePeriods, value)) return;
                SetProperty(ref _directSchedulePeriods, value);
            }
        }

        public List<LinearPointer> PeriodPointersMon
        {
            get => _periodPointersMon;
            set
            {
                if (Equals(PeriodPointersMon, value)) return;
                SetProperty(ref _periodPointersMon, value);
            }
        }

        public List<LinearPointer> PeriodPointersTue
        {
            get => _periodPointersTue;
            set
            {
                if (Equals(PeriodPointersTue, value)) return;
                SetProperty(ref _periodPointersTue, value);
            }
        }

        public List<LinearPointer> PeriodPointersWed
        {
            get => _periodPointersWed;
            set
            {
                if (Equals(PeriodPointersWed, value)) return;
                SetProperty(ref _periodPointersWed, value);
            }
        }

        public List<LinearPointer> PeriodPointersThurs
        {
            get => _periodPointersThurs;
            set
            {
                if (Equals(PeriodPointersThurs, value)) return;
                SetProperty(ref _periodPointersThurs, value);
            }
        }

        public List<LinearPointer> PeriodPointersFri
        {
            get => _periodPointersFri;
            set
            {
                if (Equals(PeriodPointersFri, value)) return;
                SetProperty(ref _periodPointersFri, value);
            }
        }

        public List<LinearPointer> PeriodPointersSat
        {
            get => _periodPointersSat;
            set
            {
                if (Equals(PeriodPointersSat, value)) return;
                SetProperty(ref _periodPointersSat, value);
            }
        }

        public List<LinearPointer> PeriodPointersSun
        {
            get => _periodPointersSun;
            set
            {
                if (Equals(PeriodPointersSun, value)) return;
                SetProperty(ref _periodPointersSun, value);
            }
        }

        #endregion

        public DialogScheduleWeeklyViewViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            CloseCommand = new Command(ExecuteCloseCommand);
            DaySelectedCommand = new Command(ExecuteDaySelectedCommand);
        }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            // The schedule must be non-null here. Nothing in Initialize catches the error that a
            // null value would cause.
            if (parameters.ContainsKey("selectedSchedule"))
            {
                DirectSchedule = parameters.GetValue<DirectSchedule>("selectedSchedule");
                // A new list is built from the result of Clone, so reassigning or changing
                // DirectSchedulePeriods here does not touch the schedule's own list object.
                DirectSchedulePeriods = new List<DirectSchedulePeriod>(DirectSchedule.DirectSchedulePeriods.Clone());
                Title = DirectSchedule.ScheduleName;
                // Runs after DirectSchedulePeriods is set, because the pointers are built from
                // that list.
                UpdateGauges();
            }
        }

        #region Command Methods

        private async void ExecuteCloseCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the close button. {DirectSchedule?.Id}.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await NavigationService.GoBackAsync();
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

        private async void ExecuteDaySelectedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The command parameter is turned into a day index: a string "3" gives 3, and
                    // null gives 0. A non-numeric value throws, the error is logged and the page
                    // stays open.
                    var selection = Convert.ToInt16(obj);
                    var param = new NavigationParameters { { "weeklyScheduleDaySelected", selection } };
                    await NavigationService.GoBackAsync(param);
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

        #region Private Methods

        /// <summary>
        /// Day numbers 0 to 6 are filled in Monday-to-Sunday property order. If one day throws, the
        /// days after it keep their earlier lists.
        /// </summary>
        private void UpdateGauges()
        {
            try
            {
                PeriodPointersMon = GetPointersForDay(0);
                PeriodPointersTue = GetPointersForDay(1);
                PeriodPointersWed = GetPointersForDay(2);
                PeriodPointersThurs = GetPointersForDay(3);
                PeriodPointersFri = GetPointersForDay(4);
                PeriodPointersSat = GetPointersForDay(5);
                PeriodPointersSun = GetPointersForDay(6);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Returns an empty list for a day with no periods. Example: periods at 360 (mode 0) and
        /// 1320 (mode 2) give a mode 0 bar ending at 1320 and a mode 2 bar ending at 1440, the
        /// minutes in a day. After the reverse the 1440 bar comes first.
        /// </summary>
        private List<LinearPointer> GetPointersForDay(short selectedDay)
        {
            var pointers = new List<LinearPointer>();
            var list = DirectSchedulePeriods.Where(x => x.DayOfWeek == selectedDay).OrderBy(x => x.StartTime).ToList();

            for (var i = 0; i < list.Count; i++)
            {
                // The last period of the day has no next start, so its bar runs to 1440.
                var isLast = i == list.Count - 1;

                var pointer = new BarPointer
                {
                    Value = isLast ? 1440 : list[i + 1].StartTime,
                };

                // Modes 0, 1 and 2 each get their own color; any other mode gets the fallback
                // color.
                switch (list[i].Mode)
                {
                    case 2:
                        pointer.Color = Color.FromHex("D12948");
                        break;

                    case 0:
                        pointer.Color = Color.FromHex("4A5AED");
                        break;

                    case 1:
                        pointer.Color = Color.FromHex("0E7D0C");
                        break;

                    default:
                        pointer.Color = Color.FromHex("9B9B9B");
                        break;
                }

                // Only the bar running to 1440 gets a rounded end.
                pointer.CornerRadiusType = isLast ? CornerRadiusType.End : CornerRadiusType.None;
                pointer.CornerRadius = 6;
                pointer.Thickness = 26;
                pointers.Add(pointer);
            }

            // Periods are sorted by start time, so bar ends rise through the list. After the
            // reverse they fall from 1440, and the bar that ends latest comes first.
            pointers.Reverse();
            return pointers;
        }

        #endregion
    }
}
