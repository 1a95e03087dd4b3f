/*
 * Platform status bar control: light or dark theme, and show or hide.
 */
namespace TorreVia.Common.DependancyService
{
    public interface IStatusBarStyleManager
    {
        void SetLightTheme();
        void SetDarkTheme();
        void ShowStatusBar();
        void HideStatusBar();
    }
}
