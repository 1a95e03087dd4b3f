// Stand-in for Microsoft.AppCenter's AppCenter (plain): Start records the secret and the services; nothing
// is sent anywhere.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        static readonly List<Type> started = new List<Type>();

        public static void Start(string appSecret, params Type[] services)
        {
            lock (started)
                if (services != null) started.AddRange(services);
        }
    }
}
