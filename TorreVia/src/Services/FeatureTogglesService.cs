/*
 * Keeps the server's feature-toggle groups in the Akavache LocalMachine cache and answers status
 * lookups from it. GetAsync serves the cached list and goes to the server through RefreshAsync
 * only when asked or when the cache has nothing. Every refresh replaces the whole cached list
 * through UpdateWithToggles.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using TorreVia.Common.Constants;
using TorreVia.Interfaces;
using TorreVia.Model;

namespace TorreVia.Services
{
    /// <summary>
    /// Feature toggles kept in the LocalMachine cache (wiped with the other per-user data on sign-out)
    /// and refreshed from the server.
    /// </summary>
    public class FeatureTogglesService : IFeatureTogglesService
    {
        private readonly IApiService _apiService;

        public FeatureTogglesService(IApiService apiService)
        {
            _apiService = apiService;
        }

        public async Task<List<FeatureToggleGroup>> GetAsync(bool refresh = false)
        {
            if (!refresh)
            {
                // A missing key or unreadable entry makes GetObject fail; Catch turns that into
                // null, so it counts as a cache miss.
                var cached = await BlobCache.LocalMachine.GetObject<List<FeatureToggleGroup>>(CacheKeys.FeatureToggles)
                    .Catch(Observable.Return<List<FeatureToggleGroup>>(null));
                if (cached != null)
                    return cached;
            }
            await RefreshAsync();
            return await BlobCache.LocalMachine.GetObject<List<FeatureToggleGroup>>(CacheKeys.FeatureToggles);
        }

        public async Task RefreshAsync()
        {
            // A null answer from the API is stored as an empty list, so the cache entry is always
            // overwritten and the read that follows finds it.
            await UpdateWithToggles(await _apiService.GetFeatureToggles() ?? new List<FeatureToggleGroup>());
        }

        /// <summary>
        /// Unknown when no group holds the feature.
        /// </summary>
        public async Task<EToggleStatus> GetStatusAsync(string feature)
        {
            // Groups with a null toggle list count as empty. If several groups hold the same name,
            // the first in list order wins.
            var toggle = (await GetAsync())
                .SelectMany(group => group.FeatureToggles ?? new List<FeatureToggle>())
                .FirstOrDefault(t => t.Name == feature);
            return toggle?.Status ?? EToggleStatus.Unknown;
        }

        public async Task UpdateWithToggles(IEnumerable<FeatureToggleGroup> toggles)
        {
            // ToList stores a materialised list, so a lazy sequence is evaluated once, here.
            await BlobCache.LocalMachine.InsertObject(CacheKeys.FeatureToggles, toggles.ToList());
        }
    }
}
