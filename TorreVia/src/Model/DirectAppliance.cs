/*
 * Bindable model of a directly connected appliance as read from JSON. Each setter returns early on
 * an unchanged value; otherwise it stores the value and raises a change notification, so bound
 * views refresh only on real changes. Two read-only properties, InstallationDateToDisplay and
 * HasSeriesIdentifier, are derived from stored values. The setters of their sources also raise the
 * derived names so bindings to them stay current. Validation comes from ValidatableBase together
 * with the data-annotation attributes on the properties.
 */
using System;
using System.ComponentModel.DataAnnotations;
using TorreVia.Common.Utils;
using MobileControls.Common.Validation;
using Xamarin.Forms;

namespace TorreVia.Model
{
    public class DirectAppliance : ValidatableBase
    {
        #region Local Variables

        private bool _isSelected;
        private string _id;
        private Guid _zoneId;
        private string _friendlyName;
        private string _securityCode;
        private string _bleIdentifier;
        private string _productModelName;
        private string _zoneName;
        private bool _isConnected;
        private DateTime? _installationDate;
        private string _serialNumber;
        private string _firmwareVersion;
        private string _seriesIdentifier;
        #endregion

        #region JSON properties

        public string Id
        {
            get => _id;
            set
            {
                // Ordinal comparison treats a change of letter case as a new value and raises the
                // notification; equal values, including null to null, return early.
                if (string.Equals(_id, value, StringComparison.Ordinal)) return;
                _id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        /// <summary>
        /// Guid is a non-nullable struct, so a JSON null cannot be stored as-is; this property's
        /// deserialization is routed through NullToDefaultConverter&lt;Guid&gt; instead of the
        /// default reader.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(NullToDefaultConverter<Guid>))]
        public Guid ZoneId
        {
            get => _zoneId;
            set
            {
                if (_zoneId == value) return;
                _zoneId = value;
                OnPropertyChanged(nameof(ZoneId));
            }
        }

        /// <summary>
        /// RequiredAttribute by default rejects null, empty and whitespace-only strings, so a blank
        /// friendly name fails validation.
        /// </summary>
        [Required] public string FriendlyName
        {
            get => _friendlyName;
            set
            {
                if (string.Equals(_friendlyName, value, StringComparison.Ordinal)) return;
                _friendlyName = value;
                OnPropertyChanged(nameof(FriendlyName));
            }
        }

        public string SecurityCode
        {
            get => _securityCode;
            set
            {
                if (string.Equals(_securityCode, value, StringComparison.Ordinal)) return;
                _securityCode = value;
                OnPropertyChanged(nameof(SecurityCode));
            }
        }

        public string BLEIdentifier
        {
            get => _bleIdentifier;
            set
            {
                if (string.Equals(_bleIdentifier, value, StringComparison.Ordinal)) return;
                _bleIdentifier = value;
                OnPropertyChanged(nameof(BLEIdentifier));
            }
        }

        public string ProductModelName
        {
            get => _productModelName;
            set
            {
                if (string.Equals(_productModelName, value, StringComparison.Ordinal)) return;
                _productModelName = value;
                OnPropertyChanged(nameof(ProductModelName));
            }
        }

        public string ZoneName
        {
            get => _zoneName;
            set
            {
                if (string.Equals(_zoneName, value, StringComparison.Ordinal)) return;
                _zoneName = value;
                OnPropertyChanged(nameof(ZoneName));
            }
        }

        public bool IsConnected
        {
            get => _isConnected;
            set
            {
                // Same early-return rule for value types: assigning the current bool raises
                // nothing.
                if (_isConnected == value) return;
                _isConnected = value;
                OnPropertyChanged(nameof(IsConnected));
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value) return;
                SetProperty(ref _isSelected, value);
            }
        }

        public DateTime? InstallationDate
        {
            get => _installationDate;
            set
            {
                if (Equals(InstallationDate, value)) return;
                _installationDate = value;
                // InstallationDateToDisplay is computed from this value, so it is notified
                // together with it.
                OnPropertyChanged(nameof(InstallationDateToDisplay));
                OnPropertyChanged(nameof(InstallationDate));
            }
        }

        public string InstallationDateToDisplay
        {
            get
            {
                // Starts empty so a missing installation date shows as an empty string rather than
                // null.
                var fDate = string.Empty;
                if (InstallationDate.HasValue)
                {
                    // Converts the stored date through the App's GetDateTimeForSiteTimeZone before
                    // formatting; the cast throws InvalidCastException if Application.Current is
                    // not the App type.
                    var fdate = ((App) Application.Current).GetDateTimeForSiteTimeZone(InstallationDate.Value);
                    fDate = $"{fdate.ToCurrentCultureWithTimeString()}";
                }

                return fDate;
            }
        }

        public string SerialNumber
        {
            get => _serialNumber;
            set
            {
                if (string.Equals(_serialNumber, value, StringComparison.Ordinal)) return;
                _serialNumber = value;
                OnPropertyChanged(nameof(SerialNumber));
            }
        }

        public string FirmwareVersion
        {
            get => _firmwareVersion;
            set
            {
                if (string.Equals(_firmwareVersion, value, StringComparison.Ordinal)) return;
                _firmwareVersion = value;
                OnPropertyChanged(nameof(FirmwareVersion));
            }
        }

        public string SeriesIdentifier
        {
            get => _seriesIdentifier;
            set
            {
                if (string.Equals(_seriesIdentifier, value, StringComparison.Ordinal)) return;
                _seriesIdentifier = value;
                // HasSeriesIdentifier is computed from this field, so its change is raised
                // alongside.
                OnPropertyChanged(nameof(HasSeriesIdentifier));
                OnPropertyChanged(nameof(SeriesIdentifier));
            }
        }

        /// <summary>
        /// True for any non-null, non-empty identifier; whitespace alone still counts as present.
        /// </summary>
        public bool HasSeriesIdentifier =>
            !string.IsNullOrEmpty(SeriesIdentifier)
                ? true
                : false;

        #endregion
    }
}
