// Stand-in for Prism.Forms' PrismApplicationBase and IPlatformInitializer: the Xamarin.Forms
// Application that, inside its constructor, makes the container, lets the platform and the app
// register their types, makes the app's navigation service and calls OnInitialized; and that passes
// OnSleep/OnResume on to the page in front and its view model.
using Prism.AppModel;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }

    public abstract class PrismApplicationBase : Application
    {
        protected PrismApplicationBase(IPlatformInitializer initializer = null)
        {
            var container = CreateContainerExtension();
            Container = container;
            container.RegisterInstance(typeof(IContainerProvider), container);
            container.Register(typeof(INavigationService), typeof(PageNavigationService));
            initializer?.RegisterTypes(container);
            RegisterTypes(container);
            NavigationService = container.Resolve<INavigationService>();
            OnInitialized();
        }

        public IContainerProvider Container { get; }

        protected INavigationService NavigationService { get; set; }

        protected abstract IContainerExtension CreateContainerExtension();

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();

        protected override void OnSleep() => OnLifecycle(x => x.OnSleep());

        protected override void OnResume() => OnLifecycle(x => x.OnResume());

        private static void OnLifecycle(System.Action<IApplicationLifecycleAware> action)
        {
            var page = PageNavigationService.VisiblePage();
            PageUtilities.InvokeViewAndViewModelAction(page, action);
            if (page is TabbedPage tabs && tabs.CurrentPage != null) PageUtilities.InvokeViewAndViewModelAction(tabs.CurrentPage, action);
        }
    }
}
