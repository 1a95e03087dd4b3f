using System;
using TorreVia.Common.Constants;
using TorreVia.Common.Utils;
using TorreVia.Resx;
using MobileControls.Common.Validation;
using Xamarin.Forms;

namespace TorreVia.Model
{
    /// <summary>
    /// The mode, temperatures and schedule of a zone.
    /// </summary>
    public class DirectZoneSetting : ValidatableBase
    {
        private short _currentMode;
        private int _comfortTemp;
        private int _ecoTemp;
        private Guid _scheduleId;
        private DirectSchedule _directSchedule;
        private DateTime? _overrideDateTo;
        private short _lockStatus;

        /// <summary>
        /// An ApplianceMode value: 0 follows the schedule, 1-3 away, 4-6 comfort, 7-9 eco, 12-14 off.
        /// </summary>
        public short CurrentMode
        {
            get => _currentMode;
            set
            {
                if (_currentMode == value) return;
                SetProperty(ref _currentMode, value);
                OnPropertyChanged(nameof(NextPeriodString));
                OnPropertyChanged(nameof(UntilNextModeChangeString));
            }
        }

        public int ComfortTemp
        {
            get => _comfortTemp;
            set
            {
                if (_comfortTemp == value) return;
                SetProperty(ref _comfortTemp, value);
            }
        }

        public int EcoTemp
        {
            get => _ecoTemp;
            set
            {
                if (_ecoTemp == value) return;
                SetProperty(ref _ecoTemp, value);
            }
        }

        [Newtonsoft.Json.JsonConverter(typeof(NullToDefaultConverter<Guid>))]
        public Guid ScheduleId
        {
            get => _scheduleId;
            set
            {
                if (_scheduleId == value) return;
                SetProperty(ref _scheduleId, value);
            }
        }

        public DirectSchedule DirectSchedule
        {
            get => _directSchedule;
            set
            {
                if (Equals(_directSchedule, value)) return;
                SetProperty(ref _directSchedule, value);
                OnPropertyChanged(nameof(NextPeriodString));
                OnPropertyChanged(nameof(UntilNextModeChangeString));
            }
        }

        /// <summary>
        /// The end of a timed override, in UTC.
        /// </summary>
        public DateTime? OverrideDateTo
        {
            get => _overrideDateTo;
            set
            {
                if (Equals(_overrideDateTo, value)) return;
                SetProperty(ref _overrideDateTo, value);
                OnPropertyChanged(nameof(NextPeriodString));
                OnPropertyChanged(nameof(UntilNextModeChangeString));
            }
        }

        /// <summary>
        /// 1 when the zone's appliances are child-locked, 0 when not.
        /// </summary>
        public short LockStatus
        {
            get => _lockStatus;
            set
            {
                if (_lockStatus == value) return;
                SetProperty(ref _lockStatus, value);
                OnPropertyChanged(nameof(IsApplianceChildLocked));
            }
        }
        public bool IsApplianceChildLocked => LockStatus == 1;

        /// <summary>
        /// When the zone's mode next changes, in the site's time: the end of a timed override, or
        /// else the start of the schedule's next period. Empty when neither is known. Other modes
        /// keep the end of an earlier timed override in OverrideDateTo, so only the timed modes
        /// read it.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string NextPeriodString
        {
            get
            {
                if (OverrideDateTo.HasValue && (CurrentMode == (short)ApplianceMode.AwayTimed || CurrentMode == (short)ApplianceMode.ComfortTimed
                    || CurrentMode == (short)ApplianceMode.EcoTimed || CurrentMode == (short)ApplianceMode.ShutdownTimed))
                {
                    var app = (App)Application.Current;
                    var end = app.GetDateTimeForSiteTimeZone(OverrideDateTo.Value);
                    return end.Date == app.GetDateTimeForSiteTimeZone(DateTime.UtcNow).Date
                        ? end.TimeOfDay.ToDeviceFormatString()
                        : end.ToCurrentCultureWithTimeString();
                }

                return DirectSchedule?.NextPeriod?.FormattedStartTime ?? string.Empty;
            }
        }

        /// <summary>
        /// As the zone screen shows it: "Continuous" for a permanent override, else "Until"
        /// and the next change.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string UntilNextModeChangeString
        {
            get
            {
                switch ((ApplianceMode)CurrentMode)
                {
                    case ApplianceMode.AwayPermanentOverride:
                    case ApplianceMode.ComfortPermanentOverride:
                    case ApplianceMode.EcoPermanentOverride:
                    case ApplianceMode.ShutdownPermanentOverride:
                        return LanguageResources.Continuous;
                }

                var next = NextPeriodString;
                return string.IsNullOrEmpty(next) ? string.Empty : $"{LanguageResources.Until} {next}";
            }
        }
    }
}
