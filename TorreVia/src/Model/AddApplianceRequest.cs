/*
 * Carries the data for adding an appliance: device identifiers, target site and zone Guids, names,
 * an ownership flag and a retry count. Only the friendly name and the ownership flag go through
 * the inherited SetProperty into private backing fields. Every other member is a plain
 * auto-property.
 */
using System;

using System.ComponentModel.DataAnnotations;

using MobileControls.Common.Validation;

using Newtonsoft.Json;

namespace TorreVia.Model
{
    public class AddApplianceRequest : ValidatableBase
    {
        public string Id { get; set; }
        public string SecurityCode { get; set; }
        public string BLEIdentifier { get; set; }
        public Guid SiteId { get; set; }
        public Guid ZoneId { get; set; }

        /// <summary>
        /// By default Required rejects a null, empty or whitespace-only name.
        /// </summary>
        [Required]
        public string ApplianceFriendlyName
        {
            get => _applianceFriendlyName;

            set => SetProperty(ref _applianceFriendlyName, value);
        }

        public string ProductModelName { get; set; }
    public bool TakeOwnershipFromCurrentPrimaryUser { 
            get => _takeOwnershipFromCurrentPrimaryUser;
            set => SetProperty(ref _takeOwnershipFromCurrentPrimaryUser, value);
        }

        public int RetryCount { get; set; }

        private string _applianceFriendlyName;
        private bool _takeOwnershipFromCurrentPrimaryUser;
    }
}
