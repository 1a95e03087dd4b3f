using System;
using MobileControls.Common.Validation;

namespace TorreVia.Model
{
    /// <summary>
    /// A country in the country picker.
    /// </summary>
    public class CountryListItem : ValidatableBase
    {
        private string _name;
        private string _displayName;
        private string _code;
        private bool _selected;

        /// <summary>
        /// The English name of the country (RegionInfo.EnglishName).
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal)) return;
                SetProperty(ref _name, value);
            }
        }

        /// <summary>
        /// The name in the user's language.
        /// </summary>
        public string DisplayName
        {
            get => _displayName;
            set
            {
                if (string.Equals(_displayName, value, StringComparison.Ordinal)) return;
                SetProperty(ref _displayName, value);
                OnPropertyChanged(nameof(TrimmedDisplayName));
            }
        }

        /// <summary>
        /// The region code (RegionInfo.Name), for example "GB".
        /// </summary>
        public string Code
        {
            get => _code;
            set
            {
                if (string.Equals(_code, value, StringComparison.Ordinal)) return;
                SetProperty(ref _code, value);
            }
        }

        public bool Selected
        {
            get => _selected;
            set
            {
                if (_selected == value) return;
                SetProperty(ref _selected, value);
            }
        }
        /// <summary>
        /// As ListItem.TrimmedDisplayName: at most 37 characters and "...".
        /// </summary>
        public string TrimmedDisplayName => DisplayName == null || DisplayName.Length <= 37 ? DisplayName : DisplayName.Substring(0, 37) + "...";
    }
}
