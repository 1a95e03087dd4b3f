// Stand-in for Prism.Forms' Prism.Navigation.Xaml namespace (TorreVia names it in a using only):
// the attached value that records the navigation service a page's view model was given.
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Navigation.Xaml
{
    public static class Navigation
    {
        public static readonly BindableProperty NavigationServiceProperty =
            BindableProperty.CreateAttached("NavigationService", typeof(INavigationService), typeof(Navigation), null);

        public static INavigationService GetNavigationService(Page page) => (INavigationService)page.GetValue(NavigationServiceProperty);
    }
}
