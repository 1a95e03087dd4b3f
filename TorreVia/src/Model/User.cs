/*
 * Holds a user profile for binding and validation. Some fields call OnPropertyChanged directly,
 * while others go through SetProperty after an ordinal equality check. Two values are derived, and
 * their sources raise extra notifications for them: FullName from the first and last names, and
 * UserRole from the group's type name, which falls back to Consumer. FirstName, LastName and
 * Country carry Required for the validation base class.
 */
using System;
using System.ComponentModel.DataAnnotations;
using MobileControls.Common.Validation;
using Microsoft.AppCenter.Analytics;

namespace TorreVia.Model
{
    public class User : ValidatableBase
    {

        #region Private Members

        /// <summary>
        /// The names and the voice PIN start as empty strings, while Country and the other
        /// reference fields start as null.
        /// </summary>
        private string _firstName = string.Empty;
        private string _lastName = string.Empty;
        private bool _agreedToMarketing;
        private bool _agreedToLogging;
        private string _country;
        private string _voicePin = string.Empty;
        private bool _termsAccepted;
        private string phoneNumber;
        private string id;
        private string emailAddress;
        private int? isActive;
        private UserGroup group;
        private bool noDbRecord;

        #endregion

        public string PhoneNumber
        {
            get => phoneNumber;
            set
            {
                // The ordinal comparison is case-sensitive, so changing only the letter case still
                // counts as a change.
                if (string.Equals(phoneNumber, value, StringComparison.Ordinal)) return;
                phoneNumber = value;
                OnPropertyChanged(nameof (PhoneNumber));
            }
        }

        public string Id
        {
            get => id;
            set
            {
                if (string.Equals(id, value, StringComparison.Ordinal)) return;
                id = value;
                OnPropertyChanged(nameof (Id));
            }
        }

        [Required]
        public string FirstName
        {
            get { return _firstName; }
            set
            {
                if (string.Equals(_firstName, value, StringComparison.Ordinal)) return;
                // After SetProperty stores the name, FullName is raised by hand because it is
                // computed and has no notification of its own.
                SetProperty(ref _firstName, value);
                OnPropertyChanged(nameof(FullName));
            }
        }

        [Required]
        public string LastName
        {
            get { return _lastName; }
            set
            {
                if (string.Equals(_lastName, value, StringComparison.Ordinal)) return;
                SetProperty(ref _lastName, value);
                OnPropertyChanged(nameof(FullName));
            }
        }

        public string EmailAddress
        {
            get => emailAddress;
            set
            {
                if (string.Equals(emailAddress, value, StringComparison.Ordinal)) return;
                emailAddress = value;
                OnPropertyChanged(nameof (EmailAddress));
            }
        }

        public int? IsActive
        {
            get => isActive;
            set
            {
                // Nullable.Equals treats two nulls as equal and treats null against a number as
                // different.
                if (Nullable.Equals(isActive, value)) return;
                isActive = value;
                OnPropertyChanged(nameof (IsActive));
            }
        }

        public UserGroup Group
        {
            get => group;
            set
            {
                if (Equals(group, value)) return;
                group = value;
                // UserRole is derived from the group, so it is raised alongside Group to let
                // bindings pick up the new role.
                OnPropertyChanged(nameof (UserRole));
                OnPropertyChanged(nameof (Group));
            }
        }

        public bool TermsAccepted
        {
            get { return _termsAccepted; }
            set
            {
                if (_termsAccepted == value) return;
                SetProperty(ref _termsAccepted, value);
            }
        }

        /// <summary>
        /// Any link in the chain may be null; if the group, its type or the type's name is missing,
        /// the role is Consumer.
        /// </summary>
        public string UserRole => group?.GroupType?.Name ?? "Consumer";

        /// <summary>
        /// Built on every read, so first name A and last name B give "A B", and two empty names
        /// give a single space.
        /// </summary>
        public string FullName => $"{FirstName} {LastName}";

        [Required]
        public string Country
        {
            get { return _country; }
            set
            {
                if (string.Equals(_country, value, StringComparison.Ordinal)) return;
                SetProperty(ref _country, value);
            }
        }

        public bool AgreedToMarketing
        {
            get { return _agreedToMarketing; }
            set
            {
                if (_agreedToMarketing == value) return;
                SetProperty(ref _agreedToMarketing, value);
            }
        }

        public bool AgreedToLogging
        {
            get { return _agreedToLogging; }
            set
            {
                if (_agreedToLogging == value) return;
                SetProperty(ref _agreedToLogging, value);
            }
        }

        public bool NoDbRecord
        {
            get => noDbRecord;
            set
            {
                if (noDbRecord == value) return;
                noDbRecord = value;
                OnPropertyChanged(nameof (NoDbRecord));
            }
        }

        public string VoicePin
        {
            get { return _voicePin; }
            set
            {
                if (string.Equals(_voicePin, value, StringComparison.Ordinal)) return;
                SetProperty(ref _voicePin, value);
            }
        }
    }
}
