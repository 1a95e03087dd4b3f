// Stand-in for the maker's MobileControls library, written from TorreVia's calls: a platform
// locale such as "de-DE" or "de_DE" and its language code.
using System;

namespace MobileControls.Common.Utils
{
    public class PlatformCulture
    {
        public string LanguageCode { get; }

        public PlatformCulture(string platformCultureString)
        {
            if (string.IsNullOrEmpty(platformCultureString))
                throw new ArgumentException("Expected a culture identifier", nameof(platformCultureString));

            string culture = platformCultureString.Replace("_", "-");
            int dash = culture.IndexOf("-", StringComparison.Ordinal);
            LanguageCode = dash > 0 ? culture.Substring(0, dash) : culture;
        }
    }
}
