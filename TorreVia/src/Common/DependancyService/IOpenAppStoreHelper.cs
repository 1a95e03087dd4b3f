/*
 * Platform call that launches the app store asynchronously and returns a bool.
 */
using System.Threading.Tasks;

namespace TorreVia.Common.DependancyService
{
	public interface IOpenAppStoreHelper
	{
		Task<bool> Launch();
	}
}
