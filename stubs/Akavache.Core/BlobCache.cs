// Stand-in for Akavache's BlobCache, IBlobCache and Registrations (written from TorreVia's calls).
// LocalMachine and UserAccount keep each key as a file in their own folder under the phone's data
// folder (environment variable TORREVIA_DATA_DIR, default <temp>/TorreVia); InMemory lives as long
// as the process. An entry holds its creation time, an optional expiry and the value's JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;

namespace Akavache
{
    public interface IBlobCache
    {
        IObservable<Unit> Invalidate(string key);

        IObservable<Unit> InvalidateAll();

        IObservable<Unit> Flush();
    }

    public static class BlobCache
    {
        static readonly object gate = new object();
        static IBlobCache localMachine, userAccount, inMemory;

        /// <summary>Names the folder the persistent caches live in (set by Registrations.Start).</summary>
        public static string ApplicationName { get; set; }

        /// <summary>When set, every DateTime read back from a cache gets this kind.</summary>
        public static DateTimeKind? ForcedDateTimeKind { get; set; }

        public static IBlobCache LocalMachine => Get(ref localMachine, "LocalMachine");

        public static IBlobCache UserAccount => Get(ref userAccount, "UserAccount");

        public static IBlobCache InMemory => Get(ref inMemory, null);

        public static void EnsureInitialized()
        {
            _ = LocalMachine;
            _ = UserAccount;
            _ = InMemory;
        }

        static IBlobCache Get(ref IBlobCache cache, string folderName)
        {
            lock (gate)
            {
                if (cache == null)
                {
                    string folder = null;
                    if (folderName != null)
                    {
                        var dataDir = Environment.GetEnvironmentVariable("TORREVIA_DATA_DIR");
                        if (string.IsNullOrEmpty(dataDir)) dataDir = Path.Combine(Path.GetTempPath(), "TorreVia");
                        folder = Path.Combine(dataDir, ApplicationName ?? "Akavache", folderName);
                    }
                    cache = new JsonBlobCache(folder);
                }
                return cache;
            }
        }
    }

    public static class Registrations
    {
        public static void Start(string applicationName) => BlobCache.ApplicationName = applicationName;
    }

    /// <summary>
    /// The store behind every cache: key → "meta line \n value JSON", in files (folder set) or in memory.
    /// Each operation is done at once; its result is replayed to whoever subscribes.
    /// </summary>
    internal sealed class JsonBlobCache : IBlobCache
    {
        readonly string folder;
        readonly Dictionary<string, string> memory = new Dictionary<string, string>();

        public JsonBlobCache(string folder)
        {
            this.folder = folder;
            if (folder != null) Directory.CreateDirectory(folder);
        }

        sealed class Meta
        {
            public DateTimeOffset CreatedAt { get; set; }
            public DateTimeOffset? ExpiresAt { get; set; }
        }

        string PathOf(string key) => Path.Combine(folder, Uri.EscapeDataString(key) + ".json");

        public void Insert(string key, string json, DateTimeOffset? expiresAt)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            var meta = Newtonsoft.Json.JsonConvert.SerializeObject(new Meta { CreatedAt = DateTimeOffset.Now, ExpiresAt = expiresAt });
            var text = meta + "\n" + json;
            lock (memory)
            {
                if (folder == null) memory[key] = text;
                else File.WriteAllText(PathOf(key), text);
            }
        }

        /// <summary>The value's JSON and creation time; KeyNotFoundException when missing or expired.</summary>
        public string Get(string key, out DateTimeOffset createdAt)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            string text = null;
            lock (memory)
            {
                if (folder == null) memory.TryGetValue(key, out text);
                else if (File.Exists(PathOf(key))) text = File.ReadAllText(PathOf(key));
            }
            if (text != null)
            {
                var cut = text.IndexOf('\n');
                var meta = Newtonsoft.Json.JsonConvert.DeserializeObject<Meta>(text.Substring(0, cut));
                if (meta.ExpiresAt == null || meta.ExpiresAt > DateTimeOffset.Now)
                {
                    createdAt = meta.CreatedAt;
                    return text.Substring(cut + 1);
                }
                Remove(key);
            }
            throw new KeyNotFoundException($"The given key '{key}' was not present in the cache.");
        }

        public void Remove(string key)
        {
            lock (memory)
            {
                if (folder == null) memory.Remove(key);
                else File.Delete(PathOf(key));
            }
        }

        public IObservable<Unit> Invalidate(string key) => Run(() => Remove(key));

        public IObservable<Unit> InvalidateAll() => Run(() =>
        {
            lock (memory)
            {
                memory.Clear();
                if (folder != null)
                    foreach (var file in Directory.GetFiles(folder, "*.json")) File.Delete(file);
            }
        });

        // Every write goes to its file at once, so there is nothing left to flush.
        public IObservable<Unit> Flush() => Observable.Return(Unit.Default);

        internal static IObservable<Unit> Run(Action action)
        {
            try
            {
                action();
                return Observable.Return(Unit.Default);
            }
            catch (Exception ex)
            {
                return Observable.Throw<Unit>(ex);
            }
        }
    }
}
