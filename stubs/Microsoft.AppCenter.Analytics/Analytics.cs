// Stand-in for Microsoft.AppCenter.Analytics (plain): keeps the enabled flag and the last events tracked
// while enabled; nothing is sent anywhere and nothing throws.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        static readonly Queue<string> events = new Queue<string>();
        static bool enabled = true;

        public static Task SetEnabledAsync(bool enabled)
        {
            Analytics.enabled = enabled;
            return Task.CompletedTask;
        }

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            if (!enabled) return;
            lock (events)
            {
                events.Enqueue(name);
                if (events.Count > 100) events.Dequeue();
            }
        }
    }
}
