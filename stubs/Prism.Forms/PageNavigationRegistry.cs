// Stand-in for Prism.Forms' page registrations: navigation name -> page type, page type -> view
// model (explicit pairs first, then Prism's naming rule), and RegisterForNavigation.
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Navigation
{
    public static class PageNavigationRegistry
    {
        private static readonly Dictionary<string, Type> Pages = new Dictionary<string, Type>();
        private static readonly Dictionary<Type, Type> ViewModels = new Dictionary<Type, Type>();

        public static void Register(string name, Type pageType, Type viewModelType)
        {
            lock (Pages)
            {
                Pages[name] = pageType;
                if (viewModelType != null) ViewModels[pageType] = viewModelType;
            }
        }

        public static Type GetPageType(string name)
        {
            lock (Pages) return Pages.TryGetValue(name, out var type) ? type : null;
        }

        public static string GetPageName(Type pageType)
        {
            lock (Pages) return Pages.FirstOrDefault(p => p.Value == pageType).Key ?? pageType.Name;
        }

        /// <summary>The registered view model, else X.Views.Y -> X.ViewModels.Y + "ViewModel" ("Model" when Y ends in "View").</summary>
        public static Type GetViewModelType(Type pageType)
        {
            lock (Pages)
                if (ViewModels.TryGetValue(pageType, out var type)) return type;
            var name = pageType.FullName.Replace(".Views.", ".ViewModels.");
            var suffix = name.EndsWith("View", StringComparison.Ordinal) ? "Model" : "ViewModel";
            return pageType.Assembly.GetType(name + suffix);
        }
    }
}

namespace Prism.Ioc
{
    public static class NavigationRegistrationExtensions
    {
        public static IContainerRegistry RegisterForNavigation<TView>(this IContainerRegistry containerRegistry, string name = null) where TView : Page
        {
            // Prism also registers the page type in the container under the navigation name; here
            // only the name table is filled, and the page is later resolved by its type.
            PageNavigationRegistry.Register(name ?? typeof(TView).Name, typeof(TView), null);
            return containerRegistry;
        }

        public static IContainerRegistry RegisterForNavigation<TView, TViewModel>(this IContainerRegistry containerRegistry, string name = null)
            where TView : Page where TViewModel : class
        {
            PageNavigationRegistry.Register(name ?? typeof(TView).Name, typeof(TView), typeof(TViewModel));
            return containerRegistry;
        }
    }
}
