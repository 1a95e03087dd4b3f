/*
 * Pairs the details of a zone to add with a retry count.
 */
namespace TorreVia.Model
{
    public class AddZoneRequest
    {
        public AddEditDirectZone ZoneDetails { get; set; }
        public int RetryCount { get; set; }
    }
}
