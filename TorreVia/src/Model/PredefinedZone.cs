/*
 * Selectable zone entry with an integer id, a name and an order, whose IsSelected shadows the base
 * class's. Setters skip unchanged values; Name and IsSelected store through SetProperty, while the
 * others assign the field and call OnPropertyChanged.
 */
using System;
using MobileControls.Common.Validation;

namespace TorreVia.Model
{
    public class PredefinedZone : ValidatableBase
    {
        private string _name;

        private int _id;
        private int _order;
        private bool _isSelected;

        public int Id
        {
            get => _id;
            set
            {
                if (_id == value) return;
                _id = value;
                OnPropertyChanged();
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // The comparison is ordinal, so a change of letter case alone still goes on to
                // SetProperty.
                if (String.Equals(_name, value, StringComparison.Ordinal)) return;
                SetProperty(ref _name, value);
            }
        }

        public int Order
        {
            get => _order;
            set
            {
                if (_order == value)
                    return;

                _order = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Because of the new modifier, reads through a ValidatableBase reference see the base
        /// IsSelected, not this field.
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
    }
}
