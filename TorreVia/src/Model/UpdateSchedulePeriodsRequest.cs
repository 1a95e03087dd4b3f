/*
 * Request carrying a site id, a schedule id and the list of DirectSchedulePeriod entries for that
 * schedule, with setters that notify only on change.
 */
using System;
using System.Collections.Generic;
using MobileControls.Common.Validation;

namespace TorreVia.Model
{
    public class UpdateSchedulePeriodsRequest : ValidatableBase
    {
        private Guid _siteId;
        private Guid _scheduleId;
        private List<DirectSchedulePeriod> _periods;

        public Guid SiteId
        {
            get => _siteId;
            set
            {
                // Guid comparison is by value, and Guid.Empty is the starting value.
                if (_siteId == value)
                    return;

                _siteId = value;
                OnPropertyChanged();
            }
        }

        public Guid ScheduleId
        {
            get => _scheduleId;
            set
            {
                if (_scheduleId == value)
                    return;

                _scheduleId = value;
                OnPropertyChanged();
            }
        }

        public List<DirectSchedulePeriod> Periods
        {
            get => _periods;
            set
            {
                // List equality is by reference, so replacing the periods with an equal-content
                // copy still notifies, while in-place edits do not.
                if (Equals(Periods, value))
                    return;

                _periods = value;
                OnPropertyChanged();
            }
        }
    }
}
