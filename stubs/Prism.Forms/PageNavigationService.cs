// Stand-in for Prism.Forms' PageNavigationService: navigation by Prism URI on Xamarin.Forms pages,
// pages made by the container, view models wired to them, and Prism's lifecycle calls
// (Initialize before a page shows, OnNavigatedFrom/OnNavigatedTo after, Destroy when it is removed).
// Failures come back in the INavigationResult; nothing is thrown to the caller.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Ioc;
using Prism.Services;
using Xamarin.Forms;

namespace Prism.Navigation
{
    /// <summary>
    /// Unlike Prism's service, no IConfirmNavigation or IConfirmNavigationAsync check runs before a
    /// page is left, so a view model cannot cancel a navigation here.
    /// </summary>
    public class PageNavigationService : INavigationService
    {
        protected readonly IContainerProvider Container;

        public PageNavigationService(IContainerProvider container)
        {
            Container = container;
        }

        /// <summary>The page this service navigates from; null for the application's own service.</summary>
        public Page Page { get; set; }

        /// <summary>
        /// Prism records the navigation mode in the parameters it passes on; this stub adds
        /// nothing, so they hold only the caller's values and those from the URI.
        /// </summary>
        public Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true) =>
            Run(() => NavigateInternal(name, parameters ?? new NavigationParameters(), useModalNavigation, animated));

        public Task<INavigationResult> GoBackAsync(INavigationParameters parameters = null) =>
            Run(() => GoBackFrom(Page ?? VisibleTarget(), parameters ?? new NavigationParameters(), true));

        public Task<INavigationResult> GoBackToRootAsync(INavigationParameters parameters = null) =>
            Run(async () =>
            {
                parameters = parameters ?? new NavigationParameters();
                var nav = NavigationPageOf(Page ?? VisibleTarget()) ?? throw new InvalidOperationException("GoBackToRootAsync needs a NavigationPage.");
                var removed = nav.Navigation.NavigationStack.Skip(1).Reverse().ToList();
                await nav.PopToRootAsync(true);
                foreach (var page in removed)
                {
                    PageUtilities.OnNavigatedFrom(page, parameters);
                    PageUtilities.Destroy(page);
                }
                PageUtilities.OnNavigatedTo(nav.RootPage, parameters);
            });

        protected static async Task<INavigationResult> Run(Func<Task> navigation)
        {
            try
            {
                await navigation();
                return new NavigationResult { Success = true };
            }
            catch (Exception ex)
            {
                return new NavigationResult { Success = false, Exception = ex };
            }
        }

        private async Task NavigateInternal(string uri, INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            var segments = (uri ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (uri != null && uri.StartsWith("/", StringComparison.Ordinal))
            {
                await NavigateAbsolute(segments, parameters);
                return;
            }
            var remove = segments.TakeWhile(s => s == "..").Count();
            segments.RemoveRange(0, remove);
            if (remove == 0)
            {
                await PushSegments(Page ?? VisibleTarget(), segments, parameters, useModalNavigation, animated);
                return;
            }

            // "../X": push X, then remove the current page and one more below it per extra "../";
            // "../../" alone: remove the pages below the current one, then go back from it.
            var nav = NavigationPageOf(Page ?? VisibleTarget()) ?? throw new InvalidOperationException("Removing pages needs a NavigationPage.");
            var stack = nav.Navigation.NavigationStack.ToList();
            var top = stack.Last();
            var toRemove = stack.Skip(stack.Count - remove).ToList();
            if (segments.Count == 0)
            {
                if (remove >= stack.Count) throw new InvalidOperationException("Cannot go back past the first page.");
                foreach (var page in toRemove.Where(p => p != top)) RemovePage(nav, page);
                await GoBackFrom(top, parameters, animated);
                return;
            }
            await PushSegments(top, segments, parameters, useModalNavigation, animated);
            foreach (var page in toRemove) RemovePage(nav, page);
        }

        private static void RemovePage(NavigationPage nav, Page page)
        {
            nav.Navigation.RemovePage(page);
            PageUtilities.Destroy(page);
        }

        private async Task NavigateAbsolute(List<string> segments, INavigationParameters parameters)
        {
            if (segments.Count == 0) throw new ArgumentException("No page to navigate to.");
            var created = new List<(Page Page, INavigationParameters Parameters)>();
            foreach (var segment in segments)
            {
                var p = SegmentParameters(segment, parameters);
                var page = CreatePage(segment, p);
                PageUtilities.Initialize(page, p);
                if (created.Count > 0)
                {
                    var nav = NavigationPageOf(created.Last().Page) ?? throw new InvalidOperationException($"'{segment}' needs a NavigationPage before it.");
                    await nav.PushAsync(page, false);
                }
                created.Add((page, p));
            }

            var app = Application.Current;
            var oldRoot = app.MainPage;
            var oldTop = oldRoot == null ? null : VisibleTarget();
            var oldModals = new List<Page>();
            while (oldRoot != null && oldRoot.Navigation.ModalStack.Count > 0)
                oldModals.Add(await oldRoot.Navigation.PopModalAsync(false));
            app.MainPage = created[0].Page;

            PageUtilities.OnNavigatedFrom(oldTop, created[0].Parameters);
            foreach (var (page, p) in created) PageUtilities.OnNavigatedTo(page, p);
            foreach (var page in oldModals) PageUtilities.Destroy(page);
            PageUtilities.Destroy(oldRoot);
        }

        private async Task PushSegments(Page from, List<string> segments, INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            if (segments.Count == 0) throw new ArgumentException("No page to navigate to.");
            var created = new List<(Page Page, INavigationParameters Parameters)>();
            var previous = from;
            foreach (var segment in segments)
            {
                var p = SegmentParameters(segment, parameters);
                var page = CreatePage(segment, p);
                PageUtilities.Initialize(page, p);
                await DoPush(previous, page, useModalNavigation, animated);
                created.Add((page, p));
                previous = page;
            }
            PageUtilities.OnNavigatedFrom(from, created[0].Parameters);
            foreach (var (page, p) in created) PageUtilities.OnNavigatedTo(page, p);
        }

        /// <summary>Shows <paramref name="page"/> over <paramref name="from"/>: inside from's NavigationPage, else modally.</summary>
        protected virtual Task DoPush(Page from, Page page, bool? useModalNavigation, bool animated)
        {
            var nav = NavigationPageOf(from);
            if (useModalNavigation ?? (page is NavigationPage || nav == null))
                return ModalNavigation().PushModalAsync(page, animated);
            return nav.PushAsync(page, animated);
        }

        /// <summary>Removes the page that <paramref name="page"/> goes back from; returns it, or null when there is none.</summary>
        protected virtual async Task<Page> DoPop(Page page, bool animated)
        {
            var nav = NavigationPageOf(page);
            if (nav != null && nav.Navigation.NavigationStack.Count > 1) return await nav.PopAsync(animated);
            var modal = ModalNavigation();
            if (modal.ModalStack.Count > 0 && modal.ModalStack.Contains(RootOf(page))) return await modal.PopModalAsync(animated);
            return null;
        }

        protected async Task GoBackFrom(Page page, INavigationParameters parameters, bool animated)
        {
            var popped = await DoPop(page, animated) ?? throw new InvalidOperationException("There is no page to go back to.");
            PageUtilities.OnNavigatedFrom(page, parameters);
            PageUtilities.OnNavigatedTo(VisibleTarget(), parameters);
            PageUtilities.Destroy(popped);
        }

        /// <summary>The page now in front, the one that gets OnNavigatedTo after going back.</summary>
        protected virtual Page VisibleTarget() => VisiblePage();

        private Page CreatePage(string segment, INavigationParameters parameters)
        {
            var name = segment.Split('?')[0];
            // Prism resolves the page from the container by its registered name; here the name
            // table gives the type and the container resolves that type.
            var type = PageNavigationRegistry.GetPageType(name) ?? throw new KeyNotFoundException($"No page is registered for navigation as '{name}'.");
            // Xamarin.Forms' NavigationPage is made empty (the container would pick its NavigationPage(Page) constructor).
            var page = type == typeof(NavigationPage) ? new NavigationPage() : (Page)Container.Resolve(type);
            Autowire(page);
            if (page is TabbedPage tabs)
            {
                foreach (var child in tabs.Children) Autowire(child);
                var tab = parameters.GetValue<string>("selectedTab");
                if (tab != null)
                {
                    var tabType = PageNavigationRegistry.GetPageType(tab);
                    var selected = tabs.Children.FirstOrDefault(c => c.GetType() == tabType || c.GetType().Name == tab);
                    if (selected != null) tabs.CurrentPage = selected;
                }
            }
            return page;
        }

        private void Autowire(Page page)
        {
            var viewModelType = PageNavigationRegistry.GetViewModelType(page.GetType());
            if (viewModelType == null) return;
            var service = (PageNavigationService)Container.Resolve(typeof(INavigationService));
            service.Page = page;
            page.SetValue(Xaml.Navigation.NavigationServiceProperty, service);
            page.BindingContext = Container.Resolve(viewModelType, (typeof(INavigationService), service));
        }

        private static INavigationParameters SegmentParameters(string segment, INavigationParameters parameters)
        {
            var i = segment.IndexOf('?');
            var result = new NavigationParameters(i < 0 ? null : segment.Substring(i + 1));
            foreach (var pair in parameters) result.Add(pair.Key, pair.Value);
            return result;
        }

        private static INavigation ModalNavigation() =>
            Application.Current.MainPage?.Navigation ?? throw new InvalidOperationException("The application has no MainPage.");

        /// <summary>The NavigationPage that <paramref name="page"/> is (or sits) in, or null.</summary>
        public static NavigationPage NavigationPageOf(Page page)
        {
            for (Element e = page; e is Page; e = e.Parent)
                if (e is NavigationPage nav) return nav;
            return null;
        }

        private static Page RootOf(Page page)
        {
            while (page?.Parent is Page parent) page = parent;
            return page;
        }

        /// <summary>The page in front (top modal, else MainPage), through NavigationPages; a TabbedPage is returned as itself.</summary>
        public static Page VisiblePage()
        {
            var main = Application.Current?.MainPage;
            var page = main?.Navigation.ModalStack.LastOrDefault() ?? main;
            while (page is NavigationPage nav && nav.CurrentPage != null) page = nav.CurrentPage;
            return page;
        }

        /// <summary>The Prism path to <paramref name="page"/>, e.g. "/NavigationPage/MainPage?selectedTab=SitesPageNew/ZoneOverviewPage".</summary>
        public static string PathTo(Page page)
        {
            if (page == null) return string.Empty;
            var name = PageNavigationRegistry.GetPageName(page.GetType());
            if (page is TabbedPage tabs && tabs.CurrentPage != null)
                name += "?selectedTab=" + PageNavigationRegistry.GetPageName(tabs.CurrentPage.GetType());
            var main = Application.Current?.MainPage;
            string before;
            if (page == main)
                before = string.Empty;
            else if (page.Parent is TabbedPage parentTabs)
                return PathTo(parentTabs);
            else if (page.Parent is NavigationPage nav)
            {
                var stack = nav.Navigation.NavigationStack.ToList();
                var index = stack.IndexOf(page);
                before = PathTo(index > 0 ? stack[index - 1] : nav);
            }
            else
            {
                var modals = main?.Navigation.ModalStack.ToList() ?? new List<Page>();
                var index = modals.IndexOf(page);
                if (index >= 0) name += "?useModalNavigation=true";
                var below = index > 0 ? modals[index - 1] : index == 0 ? main : VisiblePage();
                while (below is NavigationPage belowNav && belowNav.CurrentPage != null) below = belowNav.CurrentPage;
                before = below == page ? string.Empty : PathTo(below);
            }
            return before + "/" + name;
        }
    }

    public static class INavigationServiceExtensions
    {
        public static string GetNavigationUriPath(this INavigationService navigationService) =>
            PageNavigationService.PathTo((navigationService as PageNavigationService)?.Page ?? PageNavigationService.VisiblePage());
    }
}
