/*
 * Bindable result of sending a command to direct appliances. It carries the site id, a
 * DatabaseUpdated flag and a sequence of DirectApplianceCommandResult entries, and each setter
 * raises a change notification only when the value differs.
 */
using System;
using System.Collections.Generic;
using MobileControls.Common.Validation;

namespace TorreVia.Model
{
    public class DirectApplianceCommandResponse : ValidatableBase
    {
        private Guid _siteId;
        private bool _databaseUpdated;
        private IEnumerable<DirectApplianceCommandResult> _directApplianceCommandResults;

        public Guid SiteId
        {
            get => _siteId;
            set
            {
                if (_siteId == value) return;
                _siteId = value;
                OnPropertyChanged(nameof(SiteId));
            }
        }


        public bool DatabaseUpdated
        {
            get => _databaseUpdated;
            set
            {
                if (_databaseUpdated == value) return;
                _databaseUpdated = value;
                OnPropertyChanged(nameof(DatabaseUpdated));
            }
        }

        public IEnumerable<DirectApplianceCommandResult> DirectApplianceCommandResults
        {
            get => _directApplianceCommandResults;
            set
            {
                // Equals on standard collections such as List or arrays compares references, so
                // assigning a new sequence with the same items still raises a notification.
                if (Equals(DirectApplianceCommandResults, value)) return;
                _directApplianceCommandResults = value;
                OnPropertyChanged(nameof(DirectApplianceCommandResults));
            }
        }
    }
}
