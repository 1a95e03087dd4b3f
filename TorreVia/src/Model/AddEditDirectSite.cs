/*
 * Holds a site's editable fields; time zone and coordinates are nullable, so each may stay unset.
 */
using System;

using MobileControls.Common.Validation;

using Newtonsoft.Json;

namespace TorreVia.Model
{
    public class AddEditDirectSite : ValidatableBase
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    public int? TimeZoneId { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
    }
}
