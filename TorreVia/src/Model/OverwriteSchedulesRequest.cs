/*
 * Request naming a site, one schedule and a list of schedule ids to overwrite, built as a bindable
 * object whose setters notify only on change.
 */
using System;
using System.Collections.Generic;
using MobileControls.Common.Validation;

namespace TorreVia.Model
{
    public class OverwriteSchedulesRequest : ValidatableBase
    {
        private Guid _siteId;
        private List<Guid> _scheduleIdsToOverwrite;
        /// <summary>
        /// This id is Guid.Empty until it is set.
        /// </summary>
        private Guid _scheduleId;

        public Guid SiteId
        {
            get => _siteId;
            set
            {
                if (_siteId == value)
                    return;

                _siteId = value;
                OnPropertyChanged();
            }
        }

        public List<Guid> ScheduleIdsToOverwrite
        {
            get => _scheduleIdsToOverwrite;
            set
            {
                // The list check is by reference: a new list with identical ids notifies, and
                // adding ids to the existing list raises nothing.
                if (Equals(ScheduleIdsToOverwrite, value))
                    return;

                _scheduleIdsToOverwrite = value;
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
    }
}
