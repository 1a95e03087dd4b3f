/*
 * Platform call that hides the on-screen keyboard.
 */
namespace TorreVia.Common.DependancyService
{
	public interface IKeyboardHelper
	{
		void HideKeyboard();
	}
}
