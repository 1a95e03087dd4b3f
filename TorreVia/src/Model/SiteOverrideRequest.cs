/*
 * Request for a site carrying its id, a mode held as a raw short and an optional end time; setters
 * notify only on changed values.
 */
using System;
using MobileControls.Common.Validation;

namespace TorreVia.Model
{
    public class SiteOverrideRequest : ValidatableBase
    {
        private Guid _siteId;
        private short _mode;
        private DateTime? _overrideDateTo;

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

        /// <summary>
        /// The mode is held as a plain short, so no enum check applies to the number assigned.
        /// </summary>
        public short Mode
        {
            get => _mode;
            set
            {
                if (_mode == value)
                    return;

                _mode = value;
                OnPropertyChanged();
            }
        }

        public DateTime? OverrideDateTo
        {
            get => _overrideDateTo;
            set
            {
                // The nullable DateTime is compared boxed: null equals null, and equal ticks match
                // regardless of Kind.
                if (Equals(OverrideDateTo, value))
                    return;

                _overrideDateTo = value;
                OnPropertyChanged();
            }
        }
    }
}
