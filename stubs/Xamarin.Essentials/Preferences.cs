// Stand-in for Xamarin.Essentials' Preferences (written from TorreVia's calls): the app's default
// preferences, kept as one JSON file, preferences.json, in the app's data folder (FileSystem.cs), so they
// last across starts as on a phone.
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object gate = new object();
        static JObject values;
        static string file;

        public static string Get(string key, string defaultValue) => Read(key, defaultValue);
        public static bool Get(string key, bool defaultValue) => Read(key, defaultValue);
        public static int Get(string key, int defaultValue) => Read(key, defaultValue);

        public static void Set(string key, string value) => Write(key, value == null ? null : new JValue(value));
        public static void Set(string key, bool value) => Write(key, new JValue(value));
        public static void Set(string key, int value) => Write(key, new JValue(value));

        static T Read<T>(string key, T defaultValue)
        {
            lock (gate)
            {
                var token = Load()[key];
                if (token == null) return defaultValue;
                try
                {
                    return token.ToObject<T>();
                }
                catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is ArgumentException || ex is JsonException)
                {
                    return defaultValue;
                }
            }
        }

        // As on the phone, setting null removes the key.
        static void Write(string key, JToken value)
        {
            lock (gate)
            {
                if (value == null) Load().Remove(key);
                else Load()[key] = value;
                File.WriteAllText(file, values.ToString());
            }
        }

        static JObject Load()
        {
            if (values != null) return values;
            file = Path.Combine(FileSystem.AppDataDirectory, "preferences.json");
            values = File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
            return values;
        }
    }
}
