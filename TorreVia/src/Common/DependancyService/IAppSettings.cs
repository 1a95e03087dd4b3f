/*
 * Platform contract with one call, which opens the app's settings.
 */
namespace TorreVia.Common.DependancyService
{
	public interface IAppSettings
	{
		void OpenAppSettings();
	}
}
