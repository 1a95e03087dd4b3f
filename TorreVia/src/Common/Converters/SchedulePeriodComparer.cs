/*
 * Treats two schedule periods as the same when start time, mode and day of week all match. The
 * hash combines those same three fields, so it agrees with Equals.
 */
using System.Collections.Generic;
using TorreVia.Model;

namespace TorreVia.Common.Utils
{
    public class SchedulePeriodComparer : IEqualityComparer<DirectSchedulePeriod>
    {
        public bool Equals(DirectSchedulePeriod x, DirectSchedulePeriod y)
        {
            // Even two nulls compare as unequal here.
            if (x == null || y == null)
                return false;

            var isSame = (x.StartTime == y.StartTime && x.Mode == y.Mode && x.DayOfWeek == y.DayOfWeek);
            return isSame;
        }

        public int GetHashCode(DirectSchedulePeriod obj)
        {
            if (obj == null)
                return int.MinValue;
            int hash = 19;
            hash += obj.StartTime.GetHashCode();
            hash += obj.Mode.GetHashCode();
            hash += obj.DayOfWeek.GetHashCode();
            return hash;
        }
    }
}
