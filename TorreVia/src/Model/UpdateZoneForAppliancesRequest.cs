/*
 * Request pairing a list of appliance ids, held as strings rather than Guids, with a new zone id
 * inside a site; setters skip unchanged values.
 */
using System;
using System.Collections.Generic;
using MobileControls.Common.Validation;

namespace TorreVia.Model
{
    public class UpdateZoneForAppliancesRequest : ValidatableBase
    {
        private Guid _siteId;
        /// <summary>
        /// This list is null until it is assigned.
        /// </summary>
        private List<string> _applianceIds;
        private Guid _newZoneId;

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

        public List<string> ApplianceIds
        {
            get => _applianceIds;
            set
            {
                // The check is by reference: a new list notifies even with the same ids, and
                // adding to the held list does not.
                if (Equals(ApplianceIds, value))
                    return;

                _applianceIds = value;
                OnPropertyChanged();
            }
        }

        public Guid NewZoneId
        {
            get => _newZoneId;
            set
            {
                // Guid compares by value, so only a different id notifies.
                if (_newZoneId == value)
                    return;

                _newZoneId = value;
                OnPropertyChanged();
            }
        }
    }
}
