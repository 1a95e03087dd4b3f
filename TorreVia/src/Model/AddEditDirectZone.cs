/*
 * Holds a zone's editable fields: its own Id, the SiteId it belongs to, name, icon and icon color,
 * plus an optional nullable predefined zone id.
 */
using System;

using System.ComponentModel.DataAnnotations;

using MobileControls.Common.Validation;

using Newtonsoft.Json;

namespace TorreVia.Model
{
    public class AddEditDirectZone : ValidatableBase
    {
        public Guid Id { get; set; }

        [Required]
        public Guid SiteId { get; set; }
        public string ZoneName { get; set; }
        public string Icon { get; set; }
        public string IconColor { get; set; }
    public int? PredefinedZoneId { get; set; }
    }
}
