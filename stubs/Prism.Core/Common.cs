// Stand-in for Prism.Core's Prism.Common.ParametersBase: the key/value list behind navigation
// parameters (ordinal keys, a repeated key is kept and the first match wins, values converted on read).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Prism.Common
{
    /// <summary>
    /// Prism's ParametersBase also has Count, Keys, an indexer, TryGetValue and GetValues; this
    /// stub offers only Add, ContainsKey, GetValue and enumeration.
    /// </summary>
    public abstract class ParametersBase : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        protected ParametersBase()
        {
        }

        /// <summary>Reads a query string such as "a=1&amp;b=x" (a leading '?' is allowed).</summary>
        protected ParametersBase(string query)
        {
            foreach (var pair in (query ?? string.Empty).TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var i = pair.IndexOf('=');
                var key = Uri.UnescapeDataString(i < 0 ? pair : pair.Substring(0, i));
                Add(key, i < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(i + 1)));
            }
        }

        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

        public bool ContainsKey(string key) => _entries.Any(e => e.Key == key);

        public T GetValue<T>(string key)
        {
            foreach (var e in _entries)
                if (e.Key == key) return Convert<T>(e.Value);
            return default;
        }

        private static T Convert<T>(object value)
        {
            if (value == null) return default;
            if (value is T t) return t;
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsEnum)
                return (T)(value is string s ? Enum.Parse(type, s) : Enum.ToObject(type, value));
            if (type == typeof(Guid)) return (T)(object)Guid.Parse(value.ToString());
            if (type == typeof(TimeSpan)) return (T)(object)TimeSpan.Parse(value.ToString(), CultureInfo.InvariantCulture);
            return (T)System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
