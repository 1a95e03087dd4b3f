/*
 * Pairs a zone id with an ApplianceMode as a popup result; each setter notifies only when the
 * value actually changes.
 */
using System;
using TorreVia.Common.Constants;
using MobileControls.Common.Validation;

namespace TorreVia.Model
{
    public class NowOverridePopupResult : ValidatableBase
    {
        private Guid _zoneId;
        private ApplianceMode _mode;

        public Guid ZoneId
        {
            get => _zoneId;
            set
            {
                // Guid equality is by value, so setting the same zone id again raises nothing.
                if (_zoneId == value)
                    return;

                _zoneId = value;
                OnPropertyChanged();
            }
        }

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
    }
}
