/*
 * Exposes feature toggle groups, an optional forced refresh, a status lookup for one named
 * feature, and an update from a supplied set of groups.
 */
using TorreVia.Common.Constants;
using TorreVia.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TorreVia.Interfaces
{
    public interface IFeatureTogglesService
    {
        Task<List<FeatureToggleGroup>> GetAsync(bool refresh = false);
        Task RefreshAsync();
        Task<EToggleStatus> GetStatusAsync(string feature);
        Task UpdateWithToggles(IEnumerable<FeatureToggleGroup> toggles);
    }
}
