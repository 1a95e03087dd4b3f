/*
 * Carries the site, zone and lock status for a zone lock change as a change-notifying model, where
 * each setter skips an equal value and otherwise stores it and raises PropertyChanged for its own
 * property.
 */
using System;
using System.ComponentModel.DataAnnotations;
using MobileControls.Common.Validation;
using Microsoft.AppCenter.Analytics;

namespace TorreVia.Model
{
    public class UpdateZoneLockRequest : ValidatableBase
    {
        private Guid siteId;
        private Guid zoneId;
        private short lockStatus;

        public Guid SiteId
        {
            get => siteId;
            set
            {
                // Guid equality is by value, so reassigning the same id raises nothing.
                if (siteId == value) return;
                siteId = value;
                OnPropertyChanged(nameof (SiteId));
            }
        }

        public Guid ZoneId
        {
            get => zoneId;
            set
            {
                if (zoneId == value) return;
                zoneId = value;
                OnPropertyChanged(nameof (ZoneId));
            }
        }

        public short LockStatus
        {
            get => lockStatus;
            set
            {
                if (lockStatus == value) return;
                lockStatus = value;
                OnPropertyChanged(nameof (LockStatus));
            }
        }
    }
}
