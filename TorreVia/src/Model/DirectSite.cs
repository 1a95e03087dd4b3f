/*
 * Holds a site's identity, time zone, location, the user's role on it, its zone count and its
 * connection state as change-notifying properties. Every setter returns early on an unchanged
 * value. The role and owner e-mail setters also raise change notifications for the two read-only
 * display properties computed from them, so bound labels refresh without separate calls.
 */
using System;
using System.ComponentModel.DataAnnotations;
using TorreVia.Resx;
using MobileControls.Common.Validation;

namespace TorreVia.Model
{
    /// <summary>
    /// A site (a home or building) of the user, as the server sends it.
    /// </summary>
    public class DirectSite : ValidatableBase
    {
        /// <summary>
        /// Backing fields; the nullable ones stay null when the server omits the value.
        /// </summary>
        private Guid _id;
        private string _name;
        private string _timezone;
        private string _timeZoneName;
        private int? _timeZoneId;
        private double? _latitude;
        private double? _longitude;
        private string _roleName;
        private int _numberOfZones;
        private string _primaryUserEmail;
        private int _connectionState;

        /// <summary>
        /// Guid comparison is by value, so setting an equal id does nothing.
        /// </summary>
        public Guid Id
        {
            get => _id;
            set
            {
                if (_id == value) return;
                SetProperty(ref _id, value);
            }
        }

        /// <summary>
        /// The only required field of a site.
        /// </summary>
        [Required]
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
        /// The time zone's display text, for example "(UTC+00:00) Dublin, Edinburgh, Lisbon, London".
        /// </summary>
        public string Timezone
        {
            get => _timezone;
            set
            {
                if (string.Equals(_timezone, value, StringComparison.Ordinal)) return;
                SetProperty(ref _timezone, value);
            }
        }

        /// <summary>
        /// The Windows time-zone id, for example "GMT Standard Time".
        /// </summary>
        public string TimeZoneName
        {
            get => _timeZoneName;
            set
            {
                if (string.Equals(_timeZoneName, value, StringComparison.Ordinal)) return;
                SetProperty(ref _timeZoneName, value);
            }
        }

        public int? TimeZoneId
        {
            get => _timeZoneId;
            set
            {
                // The static Equals treats two nulls as equal and compares set values, so null to
                // null, or 3 to 3, makes no change.
                if (Equals(_timeZoneId, value)) return;
                SetProperty(ref _timeZoneId, value);
            }
        }

        public double? Latitude
        {
            get => _latitude;
            set
            {
                // A nullable double compared through Equals: an unchanged coordinate, or null
                // replaced by null, is ignored.
                if (Equals(_latitude, value)) return;
                SetProperty(ref _latitude, value);
            }
        }

        public double? Longitude
        {
            get => _longitude;
            set
            {
                if (Equals(_longitude, value)) return;
                SetProperty(ref _longitude, value);
            }
        }

        /// <summary>
        /// "Primary" for the owner of the site, "Secondary" for a user it is shared with.
        /// </summary>
        public string RoleName
        {
            get => _roleName;
            set
            {
                // When the role changes, both the e-mail visibility and the owner label are
                // re-raised, because each is computed from RoleName.
                if (string.Equals(_roleName, value, StringComparison.Ordinal)) return;
                SetProperty(ref _roleName, value);
                OnPropertyChanged(nameof(IsPrimaryEmailDisplayed));
                OnPropertyChanged(nameof(OwnedByLabel));
            }
        }

        public int NumberOfZones
        {
            get => _numberOfZones;
            set
            {
                // A plain count; it is not recomputed from any zone list here.
                if (_numberOfZones == value) return;
                SetProperty(ref _numberOfZones, value);
            }
        }

        public string PrimaryUserEmail
        {
            get => _primaryUserEmail;
            set
            {
                // Only OwnedByLabel depends on the e-mail, so only that property is re-raised.
                if (string.Equals(_primaryUserEmail, value, StringComparison.Ordinal)) return;
                SetProperty(ref _primaryUserEmail, value);
                OnPropertyChanged(nameof(OwnedByLabel));
            }
        }

        /// <summary>
        /// A ConnectionState value.
        /// </summary>
        public int ConnectionState
        {
            get => _connectionState;
            set
            {
                // Compared as a raw int, so any integer is stored, whether or not it matches a
                // ConnectionState member.
                if (_connectionState == value) return;
                SetProperty(ref _connectionState, value);
            }
        }
        /// <summary>
        /// The owner's e-mail is shown only on sites shared with the user.
        /// </summary>
        public bool IsPrimaryEmailDisplayed => RoleName != "Primary";

        /// <summary>
        /// Built from the localised prefix and the e-mail, or empty for "Primary". A null RoleName
        /// also counts as shared, so the label appears then, with an empty address if
        /// PrimaryUserEmail is null too.
        /// </summary>
        public string OwnedByLabel => IsPrimaryEmailDisplayed ? $"{LanguageResources.OwnedBy} {PrimaryUserEmail}" : string.Empty;
    }
}
