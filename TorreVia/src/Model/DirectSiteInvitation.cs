/*
 * Holds an invitation's target site and the invitee's e-mail address; the address is validated
 * before sending.
 */
using System;
using System.ComponentModel.DataAnnotations;
using MobileControls.Common.Validation;

namespace TorreVia.Model
{
    /// <summary>
    /// An invitation of the user with EmailAddress to the site SiteId.
    /// </summary>
    public class DirectSiteInvitation : ValidatableBase
    {
        private Guid _siteId;
        private string _emailAddress;

        public Guid SiteId
        {
            get => _siteId;
            set
            {
                if (_siteId == value) return;
                SetProperty(ref _siteId, value);
            }
        }

        [Required]
        [RegularExpression(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", ErrorMessage = "This is not a valid e-mail address.")]
        public string EmailAddress
        {
            get => _emailAddress;
            set
            {
                if (string.Equals(_emailAddress, value, StringComparison.Ordinal)) return;
                SetProperty(ref _emailAddress, value);
            }
        }
    }
}
