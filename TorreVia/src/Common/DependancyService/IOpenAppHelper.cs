/*
 * Platform launch for the chosen account type, Alexa or Google, with an asynchronous bool result.
 */
using System.Threading.Tasks;
using TorreVia.Common.Constants;

namespace TorreVia.Common.DependancyService
{
	public interface IOpenAppHelper
	{
		Task<bool> Launch(ELinkAccountType alexaOrGoogle);
	}
}
