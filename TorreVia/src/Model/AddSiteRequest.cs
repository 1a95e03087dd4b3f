/*
 * Pairs the details of a site to add with a retry count.
 */
namespace TorreVia.Model
{
    public class AddSiteRequest
    {
        public AddEditDirectSite SiteDetails { get; set; }
        public int RetryCount { get; set; }
    }
}
