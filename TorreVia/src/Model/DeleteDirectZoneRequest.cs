/*
 * Names a zone to delete by its own id and its site's id.
 */
using System;

namespace TorreVia.Model
{
    public class DeleteDirectZoneRequest
    {
        public Guid Id { get; set; }
        public Guid SiteId { get; set; }
    }
}
