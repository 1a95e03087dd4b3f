using System.Collections.Generic;
using TorreVia.Common.Constants;

namespace TorreVia.Model
{
    /// <summary>
    /// A named group of feature toggles, as the server sends them, for example the group "Voice"
    /// with the toggle "ShowGoogleActions".
    /// </summary>
    public class FeatureToggleGroup
    {
        public string Name { get; set; }
        public List<FeatureToggle> FeatureToggles { get; set; }
    }

    public class FeatureToggle
    {
        public string Name { get; set; }
        public EToggleStatus Status { get; set; }
    }
}
