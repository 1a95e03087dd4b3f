// Stand-in for Akavache's object extensions (JsonSerializationMixin, RelativeTimeMixin), written from
// TorreVia's calls: objects are stored as a JSON copy (Newtonsoft.Json) under a string key, whatever
// their type; a missing or expired key gives an observable that fails with KeyNotFoundException.
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Akavache
{
    public static class JsonSerializationMixin
    {
        public static IObservable<Unit> InsertObject<T>(this IBlobCache blobCache, string key, T value, DateTimeOffset? absoluteExpiration = null)
        {
            return JsonBlobCache.Run(() => Store(blobCache).Insert(key, JsonConvert.SerializeObject(value), absoluteExpiration));
        }

        public static IObservable<T> GetObject<T>(this IBlobCache blobCache, string key)
        {
            try
            {
                return Observable.Return(Read<T>(blobCache, key, out _));
            }
            catch (Exception ex)
            {
                return Observable.Throw<T>(ex);
            }
        }

        public static IObservable<Unit> InvalidateObject<T>(this IBlobCache blobCache, string key) => blobCache.Invalidate(key);

        /// <summary>
        /// Gives the cached value if there is one; then, when there is none or fetchPredicate (given
        /// the entry's creation time) says so, awaits fetchFunc, stores its result and gives it too.
        /// </summary>
        public static IObservable<T> GetAndFetchLatest<T>(this IBlobCache blobCache, string key, Func<Task<T>> fetchFunc, Func<DateTimeOffset, bool> fetchPredicate = null)
        {
            return Observable.Create<T>(async observer =>
            {
                var fetch = true;
                try
                {
                    var cached = Read<T>(blobCache, key, out var createdAt);
                    observer.OnNext(cached);
                    fetch = fetchPredicate == null || fetchPredicate(createdAt);
                }
                catch (System.Collections.Generic.KeyNotFoundException)
                {
                }

                if (fetch)
                {
                    var latest = await fetchFunc();
                    Store(blobCache).Insert(key, JsonConvert.SerializeObject(latest), null);
                    observer.OnNext(latest);
                }
                observer.OnCompleted();
            });
        }

        internal static T Read<T>(IBlobCache blobCache, string key, out DateTimeOffset createdAt)
        {
            var json = Store(blobCache).Get(key, out createdAt);
            var settings = new JsonSerializerSettings();
            switch (BlobCache.ForcedDateTimeKind)
            {
                case DateTimeKind.Utc: settings.DateTimeZoneHandling = DateTimeZoneHandling.Utc; break;
                case DateTimeKind.Local: settings.DateTimeZoneHandling = DateTimeZoneHandling.Local; break;
                case DateTimeKind.Unspecified: settings.DateTimeZoneHandling = DateTimeZoneHandling.Unspecified; break;
            }
            return JsonConvert.DeserializeObject<T>(json, settings);
        }

        internal static JsonBlobCache Store(IBlobCache blobCache) =>
            blobCache as JsonBlobCache ?? throw new ArgumentException("Not a cache of BlobCache.", nameof(blobCache));
    }

    public static class RelativeTimeMixin
    {
        public static IObservable<Unit> InsertObject<T>(this IBlobCache blobCache, string key, T value, TimeSpan expiration)
        {
            return blobCache.InsertObject(key, value, DateTimeOffset.Now + expiration);
        }
    }
}
