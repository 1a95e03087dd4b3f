/*
 * Holds a site's id and name with an error flag that starts false.
 */
using System;

namespace TorreVia.Model
{
    public class VoiceTestResultGroup
    {
        public Guid SiteId { get; set; }
        public string SiteName { get; set; }
        public bool IsError { get; set; } = false;
    }
}
