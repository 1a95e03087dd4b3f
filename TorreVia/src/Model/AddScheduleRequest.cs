using System;
using System.ComponentModel.DataAnnotations;
using MobileControls.Common.Validation;

namespace TorreVia.Model
{
    /// <summary>
    /// A new schedule for the site SiteId, optionally copied from the schedule CopyScheduleFromId
    /// (Guid.Empty for none). RetryCount counts the failed attempts to create it.
    /// </summary>
    public class AddScheduleRequest : ValidatableBase
    {
        public Guid SiteId { get; set; }

        [Required]
        public string ScheduleName { get; set; }

        [Required]
        public string ScheduleDescription { get; set; }

        public Guid CopyScheduleFromId { get; set; }
        public string CopyScheduleFromName { get; set; }
        public int RetryCount { get; set; }
    }
}
