/*
 * Registers an Android status bar style manager whose four methods do nothing, so status bar theme
 * and visibility calls from shared code have no effect on this platform.
 */
using TorreVia.Common.DependancyService;

[assembly: Xamarin.Forms.Dependency(typeof(TorreVia.Droid.DependancyObjects.StatusBarStyleManager))]
namespace TorreVia.Droid.DependancyObjects
{
    public class StatusBarStyleManager : IStatusBarStyleManager
    {
        #region Methods

        public void SetDarkTheme()
        {
        }

        public void SetLightTheme()
        {
        }

        #endregion

        public void HideStatusBar()
        {
        }

        public void ShowStatusBar()
        {
        }
    }
}
