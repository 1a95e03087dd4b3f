/*
 * Identifies one zone by its site's id and its own id.
 */
using System;

namespace TorreVia.Model
{
    public class DirectZoneParameter
    {
        public Guid SiteId { get; set; }
        public Guid ZoneId { get; set; }
    }
}
