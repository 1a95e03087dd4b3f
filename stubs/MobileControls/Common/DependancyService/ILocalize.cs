// Stand-in for the maker's MobileControls library, written from TorreVia's calls: the locale
// service (TorreVia's Android project implements it).
using System.Globalization;

namespace MobileControls.Common.DependancyService
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
        void SetLocale(CultureInfo ci);
        string GetCountry();
    }
}
