/*
 * Bindable row for one weekday in a day list. It carries the Days value, its display string and
 * two independent flags, selected and copy-to-day. Each setter returns early on an unchanged
 * value, so change notifications fire only on real changes.
 */
using System;
using TorreVia.Common.Constants;
using MobileControls.Common.Validation;

namespace TorreVia.Model
{
    public class ListDayItem : ValidatableBase
    {
        private Days _day;
        private string _dayString;
        private bool _isSelected;
        private bool _isCopyToDay;

        public Days Day
        {
            get => _day;
            set
            {
                if (_day == value)
                    return;

                _day = value;
                OnPropertyChanged();
            }
        }

        public string DayString
        {
            get => _dayString;
            set
            {
                // The ordinal comparison is case-sensitive, so "mon" replacing "Mon" still counts
                // as a change and notifies.
                if (String.Equals(_dayString, value, StringComparison.Ordinal))
                    return;

                _dayString = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The new modifier hides the base IsSelected, so code holding the item as a
        /// ValidatableBase reads the base member, not this field.
        /// </summary>
        public new bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected == value) return;
                SetProperty(ref _isSelected, value);
            }
        }

        public bool IsCopyToDay
        {
            get => _isCopyToDay;
            set
            {
                if (_isCopyToDay == value)
                    return;

                _isCopyToDay = value;
                OnPropertyChanged();
            }
        }
    }
}
