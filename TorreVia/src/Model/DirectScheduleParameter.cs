/*
 * Plain holder pairing a schedule id with a site id, with no change notification.
 */
using System;

namespace TorreVia.Model
{
    public class DirectScheduleParameter
    {
        public DirectScheduleParameter()
        {
        }

        public Guid DirectScheduleId { get; set; }

        public Guid SiteId { get; set; }
    }
}
