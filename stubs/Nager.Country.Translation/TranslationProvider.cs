// Stand-in for Nager.Country.Translation's TranslationProvider (written from TorreVia's call): the name of
// a country in a culture's language, worked out from .NET's own culture data (ICU). The region is found
// by its three-letter ISO code; the name is the region part of the native name of the culture
// "<language>-<region>", e.g. fr + DEU → "français (Allemagne)" → "Allemagne".
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Nager.Country.Translation
{
    public class TranslationProvider
    {
        static Dictionary<string, string> twoLetterCodes;

        public string GetCountryTranslatedName(string threeLetterRegionCode, CultureInfo culture)
        {
            if (culture == null) throw new ArgumentNullException(nameof(culture));
            if (!TwoLetterCodes().TryGetValue(threeLetterRegionCode ?? "", out var region))
                throw new ArgumentException($"Unknown country code '{threeLetterRegionCode}'.", nameof(threeLetterRegionCode));

            var language = culture.IsNeutralCulture ? culture.Name : culture.Parent.Name;
            if (language.Length == 0) throw new ArgumentException("The invariant culture has no language.", nameof(culture));

            var languageName = new CultureInfo(language).NativeName;            // "français", "中文（简体）"
            var fullName = new CultureInfo(language + "-" + region).NativeName;   // "français (Allemagne)", "中文（简体，英国）"
            var baseName = languageName.Split('(', '（')[0].TrimEnd();             // "français", "中文"
            var inner = fullName.StartsWith(baseName, StringComparison.Ordinal) ? fullName.Substring(baseName.Length).Trim() : "";
            if (inner.Length < 2 || "(（".IndexOf(inner[0]) < 0 || ")）".IndexOf(inner[inner.Length - 1]) < 0)
                throw new CultureNotFoundException($"No name of {region} in {language}.");
            inner = inner.Substring(1, inner.Length - 2).Trim();
            // A language written in a named script lists the script first: "latinica, Karipska Holandija".
            if (baseName.Length < languageName.Length)
            {
                var cut = inner.IndexOfAny(new[] { ',', '，', '、' });
                inner = cut < 0 ? "" : inner.Substring(cut + 1).Trim();
            }
            if (inner.Length == 0) throw new CultureNotFoundException($"No name of {region} in {language}.");
            return inner;
        }

        static Dictionary<string, string> TwoLetterCodes()
        {
            if (twoLetterCodes != null) return twoLetterCodes;
            var codes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var c in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                try
                {
                    var region = new RegionInfo(c.Name);
                    codes[region.ThreeLetterISORegionName] = region.TwoLetterISORegionName;
                }
                catch (ArgumentException)
                {
                }
            }
            return twoLetterCodes = codes;
        }
    }
}
