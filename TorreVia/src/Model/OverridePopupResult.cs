/*
 * Carries a popup's outcome: the appliance mode, an optional end time, the target zone and the
 * popup mode it ran in. Each setter skips unchanged values before notifying.
 */
using System;
using TorreVia.Common.Constants;
using MobileControls.Common.Validation;

namespace TorreVia.Model
{
    public class OverridePopupResult : ValidatableBase
    {
        private ApplianceMode _mode;
        /// <summary>
        /// This field stays null until a value is assigned, which is the default for a nullable
        /// field.
        /// </summary>
        private DateTime? _overrideDateTo;
        private Guid _zoneId;
        private OverridePopupMode _overridePopupMode;

        public ApplianceMode Mode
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
                // Equals boxes both nullable values, so two nulls match and two DateTimes match on
                // ticks alone. Changing only the Kind of the same instant therefore raises no
                // notification.
                if (Equals(OverrideDateTo, value))
                    return;

                _overrideDateTo = value;
                OnPropertyChanged();
            }
        }

        public Guid ZoneId
        {
            get => _zoneId;
            set
            {
                if (_zoneId == value)
                    return;

                _zoneId = value;
                OnPropertyChanged();
            }
        }

        public OverridePopupMode OverridePopupMode
        {
            get => _overridePopupMode;
            set
            {
                if (_overridePopupMode == value) return;
                _overridePopupMode = value;
                OnPropertyChanged();
            }
        }
    }
}
