// Stand-in for the maker's MobileControls library, written from TorreVia's calls: the device's
// location switch (the platform part implements it).
namespace MobileControls.Common.DependancyService
{
    public interface ILocationService
    {
        /// <summary>Whether location is switched on for the whole device.</summary>
        bool IsGlobalLocationServiceEnabled();

        /// <summary>Takes the user to where location can be switched on.</summary>
        void EnableLocationService();
    }
}
