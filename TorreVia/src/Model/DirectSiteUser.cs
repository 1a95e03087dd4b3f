/*
 * Holds one site member or pending invitation for display, with list-position and selection flags
 * alongside the server fields. Every setter skips unchanged values. The e-mail and name setters
 * also re-raise FullName and Initials, the two computed display strings. Both of those fall back
 * to the e-mail address when the first and last names are blank together.
 */
using System;
using System.Linq;
using MobileControls.Common.Validation;

namespace TorreVia.Model
{
    /// <summary>
    /// A user of a site (or an invitation to it), as the server sends it.
    /// </summary>
    public class DirectSiteUser : ValidatableBase
    {
        /// <summary>
        /// Backing fields; IsSelected, IsFirst, IsLast, Subtitle and SubtitleColour carry display
        /// state, not server data.
        /// </summary>
        private bool _isSelected;
        private Guid _siteId;
        private string _siteName;
        private string _userId;
        private string _email;
        private string _firstName;
        private string _lastName;
        private string _roleName;
        private bool _isPendingInvitation;
        private bool _canDelete;
        private bool _isFirst;
        private bool _isLast;
        private string _subtitle;
        private string _subtitleColour;

        /// <summary>
        /// Guid compared by value, like the other id setters here.
        /// </summary>
        public Guid SiteId
        {
            get => _siteId;
            set
            {
                if (_siteId == value) return;
                SetProperty(ref _siteId, value);
            }
        }

        public string SiteName
        {
            get => _siteName;
            set
            {
                if (string.Equals(_siteName, value, StringComparison.Ordinal)) return;
                SetProperty(ref _siteName, value);
            }
        }

        /// <summary>
        /// The user's id as a lowercase Guid string; empty for a pending invitation.
        /// </summary>
        public string UserId
        {
            get => _userId;
            set
            {
                if (string.Equals(_userId, value, StringComparison.Ordinal)) return;
                SetProperty(ref _userId, value);
            }
        }

        /// <summary>
        /// The e-mail is re-raised into FullName and Initials because both fall back to it when no
        /// name is set.
        /// </summary>
        public string Email
        {
            get => _email;
            set
            {
                if (string.Equals(_email, value, StringComparison.Ordinal)) return;
                SetProperty(ref _email, value);
                OnPropertyChanged(nameof(FullName));
                OnPropertyChanged(nameof(Initials));
            }
        }

        /// <summary>
        /// Re-raising on each name part keeps FullName and Initials current whichever part changes
        /// first.
        /// </summary>
        public string FirstName
        {
            get => _firstName;
            set
            {
                if (string.Equals(_firstName, value, StringComparison.Ordinal)) return;
                SetProperty(ref _firstName, value);
                OnPropertyChanged(nameof(FullName));
                OnPropertyChanged(nameof(Initials));
            }
        }

        /// <summary>
        /// Same notifications as FirstName, for the same reason.
        /// </summary>
        public string LastName
        {
            get => _lastName;
            set
            {
                if (string.Equals(_lastName, value, StringComparison.Ordinal)) return;
                SetProperty(ref _lastName, value);
                OnPropertyChanged(nameof(FullName));
                OnPropertyChanged(nameof(Initials));
            }
        }

        /// <summary>
        /// "Primary" for the owner of the site, "Secondary" for the others.
        /// </summary>
        public string RoleName
        {
            get => _roleName;
            set
            {
                // Compared ordinally, so a role whose text differs only in case still counts as a
                // change.
                if (string.Equals(_roleName, value, StringComparison.Ordinal)) return;
                SetProperty(ref _roleName, value);
            }
        }

        public bool IsPendingInvitation
        {
            get => _isPendingInvitation;
            set
            {
                if (_isPendingInvitation == value) return;
                SetProperty(ref _isPendingInvitation, value);
            }
        }

        /// <summary>
        /// Stored as given; nothing in this type derives it from the role or the invitation state.
        /// </summary>
        public bool CanDelete
        {
            get => _canDelete;
            set
            {
                if (_canDelete == value) return;
                SetProperty(ref _canDelete, value);
            }
        }

        /// <summary>
        /// These two flags are set from outside, and nothing here keeps them consistent with each
        /// other.
        /// </summary>
        public bool IsFirst
        {
            get => _isFirst;
            set
            {
                if (_isFirst == value) return;
                SetProperty(ref _isFirst, value);
            }
        }

        public bool IsLast
        {
            get => _isLast;
            set
            {
                if (_isLast == value) return;
                SetProperty(ref _isLast, value);
            }
        }

        /// <summary>
        /// Free text beside the user's name; its colour is held separately in SubtitleColour.
        /// </summary>
        public string Subtitle
        {
            get => _subtitle;
            set
            {
                if (string.Equals(_subtitle, value, StringComparison.Ordinal)) return;
                SetProperty(ref _subtitle, value);
            }
        }

        /// <summary>
        /// A hex colour, for example "#4A5AED".
        /// </summary>
        public string SubtitleColour
        {
            get => _subtitleColour;
            set
            {
                if (string.Equals(_subtitleColour, value, StringComparison.Ordinal)) return;
                SetProperty(ref _subtitleColour, value);
            }
        }
        /// <summary>
        /// Declared last but backed by the first field; it has no dependent properties.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value) return;
                SetProperty(ref _isSelected, value);
            }
        }

        /// <summary>
        /// A pending invitation has no name yet, so its e-mail address stands in for it.
        /// </summary>
        public string FullName => string.IsNullOrWhiteSpace(FirstName + LastName) ? Email : $"{FirstName} {LastName}".Trim();

        /// <summary>
        /// When the names concatenate to blank, this is the first letter of Email uppercased: empty
        /// for an empty address, null for a null one. Otherwise it takes the first character of
        /// each trimmed name part, so "jo" and "lee" give "JL". A null part contributes nothing.
        /// </summary>
        public string Initials => string.IsNullOrWhiteSpace(FirstName + LastName)
            ? Email?.Substring(0, Math.Min(1, Email.Length)).ToUpper()
            : $"{FirstName?.Trim().FirstOrDefault()}{LastName?.Trim().FirstOrDefault()}".ToUpper();

        /// <summary>
        /// The user's role as the transfer-ownership list reads it.
        /// </summary>
        public string RoleType => RoleName;
    }
}
