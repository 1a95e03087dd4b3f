// Stand-in for Prism.Forms' page lifecycle calls: each Prism interface is called on the page and on
// its view model (BindingContext); a TabbedPage passes navigation on to its selected tab,
// Initialize to every tab, and Destroy to every tab or every page of a NavigationPage.
using System;
using System.Linq;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Services
{
    public static class PageUtilities
    {
        public static void InvokeViewAndViewModelAction<T>(object view, Action<T> action) where T : class
        {
            if (view is T v) action(v);
            if (view is BindableObject b && b.BindingContext is T vm && !ReferenceEquals(vm, view)) action(vm);
        }

        public static void Initialize(Page page, INavigationParameters parameters)
        {
            InvokeViewAndViewModelAction<IInitialize>(page, x => x.Initialize(parameters));
            if (page is TabbedPage tabs)
                foreach (var child in tabs.Children)
                    InvokeViewAndViewModelAction<IInitialize>(child, x => x.Initialize(parameters));
        }

        public static void OnNavigatedFrom(Page page, INavigationParameters parameters)
        {
            if (page == null) return;
            InvokeViewAndViewModelAction<INavigationAware>(page, x => x.OnNavigatedFrom(parameters));
            if (page is TabbedPage tabs) OnNavigatedFrom(tabs.CurrentPage, parameters);
        }

        public static void OnNavigatedTo(Page page, INavigationParameters parameters)
        {
            if (page == null) return;
            InvokeViewAndViewModelAction<INavigationAware>(page, x => x.OnNavigatedTo(parameters));
            if (page is TabbedPage tabs) OnNavigatedTo(tabs.CurrentPage, parameters);
        }

        public static void Destroy(Page page)
        {
            if (page == null) return;
            if (page is NavigationPage nav)
                foreach (var child in nav.Navigation.NavigationStack.Reverse()) Destroy(child);
            if (page is TabbedPage tabs)
                foreach (var child in tabs.Children) Destroy(child);
            InvokeViewAndViewModelAction<IDestructible>(page, x => x.Destroy());
        }
    }
}
