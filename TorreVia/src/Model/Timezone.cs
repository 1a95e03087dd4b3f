/*
 * Selectable time zone entry holding an id, a display name, a separate TimeZone string and a
 * selection flag. Each setter returns early on an unchanged value, then stores the field and calls
 * OnPropertyChanged.
 */
using System;
using MobileControls.Common.Validation;

namespace TorreVia.Model
{
    public class Timezone : ValidatableBase
    {
        private string _id;
        private string _displayName;
        private string _timeZone;
        private bool _isSelected;

        public string Id
        {
            get => _id;
            set
            {
                // The comparison is ordinal and case-sensitive, so "utc" after "UTC" counts as a
                // change and notifies.
                if (String.Equals(_id, value, StringComparison.Ordinal))
                    return;

                _id = value;
                OnPropertyChanged();
            }
        }

        public string DisplayName
        {
            get => _displayName;
            set
            {
                if (String.Equals(_displayName, value, StringComparison.Ordinal) )
                    return;

                _displayName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This string is kept apart from Id; the two are compared and notified independently.
        /// </summary>
        public string TimeZone
        {
            get => _timeZone;
            set
            {
                if (String.Equals(_timeZone, value, StringComparison.Ordinal))
                    return;

                _timeZone = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The value is assigned directly and notified through OnPropertyChanged, not through
        /// SetProperty as PredefinedZone does.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                    return;

                _isSelected = value;
                OnPropertyChanged();
            }
        }
    }
}
