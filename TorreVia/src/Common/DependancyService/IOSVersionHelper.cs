/*
 * Platform contract with one boolean version check against Android 6.
 */
namespace TorreVia.Common.DependancyService
{
	public interface IOSVersionHelper
	{
		bool IsGreaterThanAndroid6();
	}

}
