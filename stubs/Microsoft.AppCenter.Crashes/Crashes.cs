// Stand-in for Microsoft.AppCenter.Crashes (plain): keeps the enabled flag and the last errors tracked
// while enabled; nothing is sent anywhere and nothing throws.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        static readonly Queue<Exception> errors = new Queue<Exception>();
        static bool enabled = true;

        public static Task SetEnabledAsync(bool enabled)
        {
            Crashes.enabled = enabled;
            return Task.CompletedTask;
        }

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            if (!enabled) return;
            lock (errors)
            {
                errors.Enqueue(exception);
                if (errors.Count > 100) errors.Dequeue();
            }
        }
    }
}
