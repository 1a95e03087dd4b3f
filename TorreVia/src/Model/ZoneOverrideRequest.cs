/*
 * Carries a zone override request made of the site and zone, a mode value and an optional end
 * time, and each setter notifies only on a real change.
 */
using System;
using MobileControls.Common.Validation;

namespace TorreVia.Model
{
    public class ZoneOverrideRequest : ValidatableBase
    {
        private Guid siteId;
        private Guid zoneId;
        private short mode;
        private DateTime? overrideDateTo;

        public Guid SiteId
        {
            get => siteId;
            set
            {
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

        public short Mode
        {
            get => mode;
            set
            {
                // Mode is a raw short, and setting the value it already holds sends no
                // notification.
                if (mode == value) return;
                mode = value;
                OnPropertyChanged(nameof (Mode));
            }
        }

        public DateTime? OverrideDateTo
        {
            get => overrideDateTo;
            set
            {
                // Nullable.Equals counts two nulls as equal and compares set values with DateTime
                // equality, so clearing an end time that is already empty raises nothing.
                if (Nullable.Equals(overrideDateTo, value)) return;
                overrideDateTo = value;
                OnPropertyChanged(nameof (OverrideDateTo));
            }
        }
    }
}
