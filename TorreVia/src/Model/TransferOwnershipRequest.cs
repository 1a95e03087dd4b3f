using System;

namespace TorreVia.Model
{
    /// <summary>
    /// As defined in API-V2-Appendix.md
    /// </summary>
    public class TransferOwnershipRequest
    {
        /// <summary>
        /// Asks to pass ownership of the site to the user ToUserId.
        /// </summary>
        public Guid SiteId { get; set; }
        public Guid ToUserId { get; set; }
    }
}
