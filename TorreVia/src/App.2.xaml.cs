/*
 * Bootstraps the Prism application. The constructor registers the Syncfusion license, loads XAML
 * and picks the API environment. OnInitialized then registers resources, copies localized strings
 * into AppStrings and shows LoadingPage as a modal. It requests a registry access token and, if
 * that succeeds, runs the version check before navigating to MainPage. RegisterTypes, which Prism
 * calls before OnInitialized, maps pages for navigation and binds the generic storage and data
 * store interfaces.
 */
using TorreVia.DataStore;
using TorreVia.Domain.ApiRequestDto;
using TorreVia.Domain.Resources;
using TorreVia.Service;
using TorreVia.Service.AppConstants;
using TorreVia.Views;
using Prism;
using Prism.Ioc;
using Syncfusion.Licensing;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia
{
    public partial class App
    {
        public App()
        {
            // Syncfusion needs its license registered before any of its controls are created, so
            // this comes before InitializeComponent.
            SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");
            InitializeComponent();

            if (Device.RuntimePlatform == Device.UWP || Device.RuntimePlatform == Device.macOS)
            {
                // Both branches assign Sandbox, so every platform currently runs against the same
                // environment.
                AppConfiguration.Instance.Environment = Domain.Enum.EnvironmentType.Sandbox;
            }
            else
                AppConfiguration.Instance.Environment = Domain.Enum.EnvironmentType.Sandbox;
        }

        protected override async void OnInitialized()
        {
            RegistryService.Instance.RegisterResources();
            // Runs before any page is pushed, so views created afterwards can read the mapped
            // strings.
            AssignLanguageMap();
            // The modal covers the existing MainPage while the network calls run. LoadingPage
            // swallows the back button, so the user cannot dismiss it.
            await Current.MainPage.Navigation.PushModalAsync(new LoadingPage());
            // Continues only when the token request returns a response. Otherwise the version
            // check and navigation are skipped and only the modal is removed.
            if (await GetRegistryAccessToken())
            {
                if (await VersionRequestHandler.Handle())
                {
                    await NavigationService.NavigateToAsync("app:///MainPage");
                }
            }

            // The modal is popped on every path that reaches here while it is still on the modal
            // stack; navigating to MainPage replaces the page that held it.
            if (Current.MainPage.Navigation.ModalStack.Count > 0)
                await Current.MainPage.Navigation.PopModalAsync();
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<NavigationPage>();
            containerRegistry.RegisterForNavigation<CarouselView>();
            containerRegistry.RegisterForNavigation<AppWizard_Page1View>();
            containerRegistry.RegisterForNavigation<AppWizard_Page2View>();
            containerRegistry.RegisterForNavigation<LoadingPage>();
            containerRegistry.RegisterForNavigation<ProcessDetailView>();
            containerRegistry.RegisterForNavigation<SearchResultView>();
            containerRegistry.RegisterForNavigation<HomeView>();
            containerRegistry.RegisterForNavigation<AvailablePackagesView>();
            containerRegistry.RegisterForNavigation<PackageDetailView>();
            containerRegistry.RegisterForNavigation<MainPage>();
            containerRegistry.RegisterForNavigation<NavigationPage>();
            containerRegistry.RegisterForNavigation<StatisticsView>();
            containerRegistry.RegisterForNavigation<AccountView>();
            containerRegistry.RegisterForNavigation<AccountMobileView>();
            containerRegistry.RegisterForNavigation<AccountTabletView>();
            containerRegistry.RegisterForNavigation<HelpView>();
            containerRegistry.RegisterForNavigation<StatisticsEntryView>();
            containerRegistry.RegisterForNavigation<TemperatureView>();
            containerRegistry.RegisterForNavigation<TimePopupView>();

            containerRegistry.RegisterForNavigation<SearchAndFilterPopup, SearchAndFilterPopupViewModel>();
            #region Process
            // Open generic registrations: each resolve of a closed IStorage<T> or
            // IStorageEntity<T> creates a new instance for that T.
            containerRegistry.Register(typeof(Domain.Interfaces.IStorage<>), typeof(Storage.Storage<>));
            containerRegistry.Register(typeof(Domain.Interfaces.IStorageEntity<>), typeof(Storage.StorageEntity<>));
            // Singleton open generics give one shared DataStore<T> per distinct T. For example,
            // IDataStore<A> and IDataStore<B> resolve to two separate long-lived instances.
            containerRegistry.RegisterSingleton(typeof(IDataStore<>), typeof(DataStore<>));
            containerRegistry.RegisterSingleton(typeof(IDataEntityStore<>), typeof(DataEntityStore<>));
            #endregion
        }

        private async System.Threading.Tasks.Task<bool> GetRegistryAccessToken()
        {
            // Success means any non-null result from PostAsync. The content of the response is not
            // inspected here.
            return await Services.ApiServices.PostAsync(ApiConstants.ME_URL, new RegistryAccessTokenDto { deviceName = "TorreVia App TEST" }, false) != null;
        }

        private void AssignLanguageMap()
        {
            // Values are copied once at startup, so AppStrings holds the texts of the culture
            // active at that moment until this runs again.
            AppStrings.Instance.app = Resource.app;
            AppStrings.Instance.blood = Resource.blood;
            AppStrings.Instance.breathing = Resource.breathing;
            AppStrings.Instance.date = Resource.date;
            AppStrings.Instance.dateRange = Resource.dateRange;
            AppStrings.Instance.heartbeat = Resource.heartbeat;
            AppStrings.Instance.network = Resource.network;
            AppStrings.Instance.ods = Resource.ods;
            AppStrings.Instance.removedAt = Resource.removedAt;
            AppStrings.Instance.temperature = Resource.temperature;
            AppStrings.Instance.importedAt = Resource.importedAt;
            AppStrings.Instance.medications = Resource.medications;
            AppStrings.Instance.Operation = Resource.Operation;
            AppStrings.Instance.operations = Resource.operations;
            AppStrings.Instance.patients = Resource.patients;
            AppStrings.Instance.sequence = Resource.sequence;
            AppStrings.Instance.settings = Resource.settings;
            AppStrings.Instance.statistics = Resource.statistics;
            AppStrings.Instance.timestamp = Resource.timestamp;
            AppStrings.Instance.units = Resource.units;
            AppStrings.Instance.values = Resource.values;
            AppStrings.Instance.withoutOds = Resource.withoutOds;
            AppStrings.Instance.worktime = Resource.worktime;
            AppStrings.Instance.disclaimerTitle = Resource.disclaimerTitle;
            AppStrings.Instance.disclaimer = Resource.disclaimer;
            AppStrings.Instance.noColon = Resource.noColon;
        }
    }
}
