/*
 * Request assigning one new schedule id to a list of zone ids within a site, as a bindable object
 * that notifies only on change.
 */
using System;
using System.Collections.Generic;
using MobileControls.Common.Validation;

namespace TorreVia.Model
{
    public class UpdateScheduleForZonesRequest : ValidatableBase
    {
        private Guid _siteId;
        private List<Guid> _zoneIds;
        private Guid _newScheduleId;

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

        public List<Guid> ZoneIds
        {
            get => _zoneIds;
            set
            {
                // The list check is by reference: a fresh list with the same zones notifies, while
                // editing the current list in place raises nothing.
                if (Equals(ZoneIds, value))
                    return;

                _zoneIds = value;
                OnPropertyChanged();
            }
        }

        public Guid NewScheduleId
        {
            get => _newScheduleId;
            set
            {
                // Guid compares by value, so setting the same id twice notifies only once.
                if (_newScheduleId == value)
                    return;

                _newScheduleId = value;
                OnPropertyChanged();
            }
        }
    }
}
