// Stand-in for Prism.Plugin.Popups: Prism navigation that shows a target PopupPage through Rg's
// PopupNavigation and closes it on GoBackAsync (the page beneath gets OnNavigatedTo with the
// parameters). A popup closed by Rg itself (background tap, back button) gets the same lifecycle
// calls, with empty parameters. ClearPopupStackAsync goes back from every open popup.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Services;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Prism.Plugin.Popups
{
    public static class PopupRegistrationExtensions
    {
        public static IContainerRegistry RegisterPopupNavigationService(this IContainerRegistry containerRegistry)
        {
            PopupPageNavigationService.FollowPopupStack();
            // Only INavigationService is registered here; the plugin also puts
            // PopupNavigation.Instance in the container as IPopupNavigation.
            return containerRegistry.Register(typeof(INavigationService), typeof(PopupPageNavigationService));
        }
    }

    public class PopupPageNavigationService : PageNavigationService
    {
        private static readonly HashSet<PopupPage> ClosingByNavigation = new HashSet<PopupPage>();
        private static bool _following;

        public PopupPageNavigationService(IContainerProvider container) : base(container)
        {
        }

        internal static void FollowPopupStack()
        {
            if (_following) return;
            _following = true;
            PopupNavigation.Instance.Popped += OnPopped;
        }

        private static void OnPopped(object sender, PopupNavigationEventArgs e)
        {
            lock (ClosingByNavigation)
                if (ClosingByNavigation.Remove(e.Page)) return;
            var parameters = new NavigationParameters();
            PageUtilities.OnNavigatedFrom(e.Page, parameters);
            PageUtilities.OnNavigatedTo(TopPage(), parameters);
            PageUtilities.Destroy(e.Page);
        }

        private static Page TopPage() => PopupNavigation.Instance.PopupStack.LastOrDefault() ?? VisiblePage();

        protected override Page VisibleTarget() => TopPage();

        protected override Task DoPush(Page from, Page page, bool? useModalNavigation, bool animated)
        {
            if (page is PopupPage popup) return PopupNavigation.Instance.PushAsync(popup, animated);
            return base.DoPush(from is PopupPage ? VisiblePage() : from, page, useModalNavigation, animated);
        }

        protected override async Task<Page> DoPop(Page page, bool animated)
        {
            if (!(page is PopupPage popup) || !PopupNavigation.Instance.PopupStack.Contains(popup)) return await base.DoPop(page, animated);
            lock (ClosingByNavigation) ClosingByNavigation.Add(popup);
            await PopupNavigation.Instance.RemovePageAsync(popup, animated);
            return popup;
        }

        internal Task<INavigationResult> ClearPopupStackAsync(INavigationParameters parameters, bool animated) =>
            Run(async () =>
            {
                while (PopupNavigation.Instance.PopupStack.LastOrDefault() is PopupPage popup)
                    await GoBackFrom(popup, parameters ?? new NavigationParameters(), animated);
            });
    }
}

namespace Prism.Navigation
{
    public static class PopupExtensions
    {
        public static Task<INavigationResult> ClearPopupStackAsync(this INavigationService navigationService, INavigationParameters parameters = null, bool animated = true) =>
            navigationService is Prism.Plugin.Popups.PopupPageNavigationService popups
                ? popups.ClearPopupStackAsync(parameters, animated)
                : Task.FromResult<INavigationResult>(new NavigationResult { Exception = new System.InvalidOperationException("RegisterPopupNavigationService was not called.") });
    }
}
