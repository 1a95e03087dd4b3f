/*
 * Bindable input identifying one direct appliance at a site. Id and SecurityCode are validated by
 * data annotations and read back uppercased and trimmed, while SiteId and an optional
 * DirectAppliance object are plain notified values.
 */
using System;
using System.ComponentModel.DataAnnotations;
using TorreVia.Common.Utils;
using MobileControls.Common.Validation;

namespace TorreVia.Model
{
    public class DirectApplianceParameter : ValidatableBase
    {
        #region Local Variables

        private string _id;
        private string _securityCode;
        private Guid _siteId;
        private DirectAppliance _directAppliance;

        #endregion

        #region JSON properties

        /// <summary>
        /// The pattern accepts only hex digits in repeated blocks of twelve;
        /// RegularExpressionAttribute treats null and empty as valid, so [Required] is what rejects
        /// a missing value.
        /// </summary>
        [Required]
        [RegularExpression("^([0-9A-Fa-f]{2}[0-9A-Fa-f]{2}[0-9A-Fa-f]{4}[0-9A-Fa-f]{4})*$",
            ErrorMessage = "This field contains invalid characters.")]
        public string Id
        {
            // Normalizes on read, e.g. a stored " ab12 " reads as "AB12", but the setter compares
            // against the raw stored text, so setting "AB12" then still counts as a change.
            get => _id?.ToUpper().Trim();
            set
            {
                if (string.Equals(_id, value, StringComparison.Ordinal)) return;
                SetProperty(ref _id, value);
            }
        }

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

        [Required]
        public string SecurityCode
        {
            get => _securityCode?.ToUpper().Trim();
            set
            {
                if (string.Equals(_securityCode, value, StringComparison.Ordinal)) return;
                SetProperty(ref _securityCode, value);
            }
        }

        public DirectAppliance DirectAppliance
        {
            get => _directAppliance;
            set
            {
                if (Equals(_directAppliance, value)) return;
                _directAppliance = value;
                OnPropertyChanged(nameof(DirectAppliance));
            }
        }


        #endregion
    }
}
