/*
 * Keeps values in Xamarin.Essentials Preferences as JSON strings under a string key. It reads them
 * back by deserializing into the requested type, so any JSON-serializable object can be stored.
 */
using System;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace TorreVia.Domain.Helpers
{
    #region PREFERENCES HELPER
    public static class PreferencesHelper
    {
        public static T GetPreference<T>(string key)
        {
            var preference = Preferences.Get(key, null);
            return (T)JsonConvert.DeserializeObject(preference, typeof(T));
        }

        public static void SetPreference(string key, Object value)
        {
            Preferences.Set(key, JsonConvert.SerializeObject(value));
        }

    }
    #endregion
}
