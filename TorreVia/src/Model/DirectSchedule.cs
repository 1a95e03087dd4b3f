/*
 * Bindable weekly schedule of DirectSchedulePeriod entries that supplies display text and the
 * periods in effect now and next. Default schedules, recognised by IsDefault plus one of three
 * fixed ids, show localized names and descriptions, and read-only schedules show a shortened name.
 * CurrentPeriod and NextPeriod are computed on every read from the current UTC time, converted
 * through the App's GetDateTimeForSiteTimeZone and matched against a Monday-based day index.
 * Setters also raise the derived properties that read them, so bindings refresh when an input
 * changes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.Linq;
using TorreVia.Common.Utils;
using TorreVia.Resx;
using MobileControls.Common.Utils;
using MobileControls.Common.Validation;
using Xamarin.Forms;

namespace TorreVia.Model
{
    public class DirectSchedule : ValidatableBase
    {
        #region Local Variables

        /// <summary>
        /// Starting with an empty list lets CurrentPeriod and NextPeriod run their queries on a new
        /// instance instead of on a null list.
        /// </summary>
        public DirectSchedule()
        {
            DirectSchedulePeriods = new List<DirectSchedulePeriod>();
        }

        private bool _isSelected;
        private string _scheduleDescription;
        private string _scheduleName;
        private string _siteName;
        private Guid _id;
        private Guid? _siteId;
        private bool _isDefault;
        private bool _isReadOnly;
        private List<DirectSchedulePeriod> _periods;

        #endregion

        #region JSON properties

        public Guid Id
        {
            get => _id;
            set
            {
                if (_id == value) return;
                _id = value;
                // ScheduleName and ScheduleDescription pick localized text by Id, so they are
                // notified too.
                OnPropertyChanged(nameof(ScheduleName));
                OnPropertyChanged(nameof(ScheduleDescription));
                OnPropertyChanged(nameof(Id));
            }
        }

        public Guid? SiteId
        {
            get => _siteId;
            set
            {
                if (Equals(SiteId, value)) return;
                _siteId = value;
                OnPropertyChanged(nameof(SiteName));
                OnPropertyChanged(nameof(SiteId));
            }
        }

        public string SiteName
        {
            get
            {
                // A default schedule with no site shows the localized default-schedules label
                // instead of the stored site name.
                if (!SiteId.HasValue && IsDefault)
                    return LanguageResources.DefaultSchedules;
                return _siteName;
            }
            set
            {
                if (string.Equals(_siteName, value, StringComparison.Ordinal)) return;
                SetProperty(ref _siteName, value);
            }
        }

        [Required]
        public string ScheduleName
        {
            get
            {
                if (IsDefault)
                    switch (Id.ToString().ToUpper())
                    {
                        case "2C280CEA-AF96-4C0B-9974-5D13B3EC5138":
                            return LanguageResources.Default24;
                        case "D29C9A5C-2DE5-42BB-B977-AD8418D6317B":
                            return LanguageResources.Default24Away;
                        case "95799C85-8AC6-4053-9C86-6C778AF333D3":
                            return LanguageResources.Default24Off;
                    }

                if (IsReadOnly && _scheduleName.Contains("{{"))
                    try
                    {
                        // Splitting on '{' keeps the text before the first brace, e.g.
                        // "Office{{x}}" gives "Office" plus a space and the localized Schedule
                        // word; any exception here is swallowed and the stored name is returned.
                        var extractedScheduleName = _scheduleName.Split(new[] {'{', '{'})[0];
                        return extractedScheduleName + " " + LanguageResources.Schedule;
                    }
                    catch
                    {
                    }

                return _scheduleName;
            }
            set
            {
                if (string.Equals(_scheduleName, value, StringComparison.Ordinal)) return;
                SetProperty(ref _scheduleName, value);
            }
        }

        [Required]
        public string ScheduleDescription
        {
            get
            {
                // Same fixed-id lookup as ScheduleName; other ids and non-default schedules use
                // the stored description.
                if (IsDefault)
                    switch (Id.ToString().ToUpper())
                    {
                        case "2C280CEA-AF96-4C0B-9974-5D13B3EC5138":
                            return LanguageResources.DefaultComfortSchedule;
                        case "D29C9A5C-2DE5-42BB-B977-AD8418D6317B":
                            return LanguageResources.DefaultAwaySchedule;
                        case "95799C85-8AC6-4053-9C86-6C778AF333D3":
                            return LanguageResources.DefaultOffSchedule;
                    }

                return _scheduleDescription;
            }
            set
            {
                if (string.Equals(_scheduleDescription, value, StringComparison.Ordinal)) return;
                SetProperty(ref _scheduleDescription, value);
            }
        }

        public bool IsDefault
        {
            get => _isDefault;
            set
            {
                if (_isDefault == value) return;
                _isDefault = value;
                OnPropertyChanged(nameof(SiteName));
                OnPropertyChanged(nameof(ScheduleName));
                OnPropertyChanged(nameof(ScheduleDescription));
                // SiteName, ScheduleName, ScheduleDescription and IsLocked all read IsDefault, so
                // each is raised with it.
                OnPropertyChanged(nameof(IsLocked));
                OnPropertyChanged(nameof(IsDefault));
            }
        }

        public bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                if (_isReadOnly == value) return;
                _isReadOnly = value;
                OnPropertyChanged(nameof(ScheduleName));
                OnPropertyChanged(nameof(IsLocked));
                OnPropertyChanged(nameof(IsReadOnly));
            }
        }

        public bool IsLocked => IsDefault || IsReadOnly;

        public List<DirectSchedulePeriod> DirectSchedulePeriods
        {
            get => _periods;
            set
            {
                if (Equals(DirectSchedulePeriods, value)) return;
                _periods = value;
                // Both computed periods read this list, so replacing it raises them; Equals
                // compares list references, so editing items in the same list raises nothing.
                OnPropertyChanged(nameof(CurrentPeriod));
                OnPropertyChanged(nameof(NextPeriod));
                OnPropertyChanged(nameof(DirectSchedulePeriods));
            }
        }

        public DirectSchedulePeriod CurrentPeriod
        {
            get
            {
                var siteTimezoneTime = ((App) Application.Current).GetDateTimeForSiteTimeZone(DateTime.UtcNow);
                var minsFromMidnight = siteTimezoneTime.TimeOfDay.TotalMinutes;
                // Shifts System.DayOfWeek so Monday is 0 and Sunday is 6, e.g. Sunday (0) gives
                // (0+6)%7 = 6 and Monday (1) gives 0.
                var dayOfWeek = ((int) siteTimezoneTime.DayOfWeek + 6) % 7;
                // Latest period of today that has already started, e.g. with starts 360 and 1320
                // at 08:00 (480 minutes) this picks 360; before today's first start it yields
                // null, not yesterday's last period.
                var currentPeriod = DirectSchedulePeriods
                    .Where(x => x.DayOfWeek == dayOfWeek)
                    .OrderByDescending(x => x.StartTime)
                    .FirstOrDefault(x => x.StartTime <= minsFromMidnight);

                // Returns Clone() of the match rather than the list entry, or null when none
                // matched.
                return currentPeriod?.Clone();
            }
        }

        public DirectSchedulePeriod NextPeriod
        {
            get
            {
                var siteTimezoneTime = ((App) Application.Current).GetDateTimeForSiteTimeZone(DateTime.UtcNow);
                var minsFromMidnight = siteTimezoneTime.TimeOfDay.TotalMinutes;
                var dayOfWeek = ((int) siteTimezoneTime.DayOfWeek + 6) % 7;
                var lastPeriod = DirectSchedulePeriods
                    .Where(x => x.DayOfWeek == dayOfWeek)
                    .OrderByDescending(x => x.StartTime)
                    .FirstOrDefault();

                DirectSchedulePeriod nextPeriod;
                //when last period of the day, next is first period from tomorrow or from last day of the week is tomrrow
                if (lastPeriod?.StartTime == CurrentPeriod?.StartTime)
                {
                    // Day 6 (Sunday) wraps to day 0 (Monday); the earliest period of that day is
                    // taken, or null if it has none.
                    if (dayOfWeek != 6)
                        nextPeriod = DirectSchedulePeriods
                            .Where(x => x.DayOfWeek == dayOfWeek + 1)
                            .OrderBy(x => x.StartTime)
                            .FirstOrDefault();
                    else
                        nextPeriod = DirectSchedulePeriods
                            .Where(x => x.DayOfWeek == 0)
                            .OrderBy(x => x.StartTime)
                            .FirstOrDefault();
                }
                else
                {
                    // Earliest period today starting after now, e.g. at 08:00 with starts 360 and
                    // 1320 this is 1320; before the first start it is today's first period.
                    nextPeriod = DirectSchedulePeriods
                        .Where(x => x.DayOfWeek == dayOfWeek)
                        .OrderBy(x => x.StartTime)
                        .FirstOrDefault(x => x.StartTime > minsFromMidnight);
                }

                return nextPeriod?.Clone();
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value) return;
                SetProperty(ref _isSelected, value);
            }
        }

        #endregion
    }
}
