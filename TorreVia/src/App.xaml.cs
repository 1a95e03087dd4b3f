/*
 * Runs the app's Prism and Xamarin.Forms lifecycle. RegisterTypes loads the embedded JSON
 * configuration and registers services and pages. OnInitialized then sets up the UI library, App
 * Center and the Akavache caches and shows a loading page. OnStart and OnResume use the cached
 * user and the server's minimum version to pick the update, login or main page, then start
 * background checks. Those checks refresh notification counts, feature toggles, the app-user
 * record and account status. Push registration is driven by MessagingCenter messages, and
 * SignOutUser tears the session down stage by stage. The IsLoggedIn, CurrentUserId and
 * OpenNotificationPage fields carry state between these paths.
 */
using Acr.UserDialogs;
using Akavache;
using TorreVia.BLE;
using TorreVia.Common;
using TorreVia.Common.Constants;
using TorreVia.Common.DependancyService;
using TorreVia.Common.Utils;
using TorreVia.Configuration;
using TorreVia.Interfaces;
using TorreVia.Model;
using TorreVia.Resx;
using TorreVia.Services;
using TorreVia.ViewModels;
using TorreVia.Views;
using FFImageLoading;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using MobileControls;
using MobileControls.Common.DependancyService;
using MobileControls.Common.Utils;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Prism;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Plugin.Popups;
using Prism.Unity;
using Rg.Plugins.Popup.Services;
using Syncfusion.Licensing;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Reactive.Linq;
using System.Threading.Tasks;
using TimeZoneConverter;
using Xamarin.CommunityToolkit.Core;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Collections.Generic;

namespace TorreVia
{
    public partial class App : PrismApplication
    {
        public object ParentActivityOrWindow = null;
        /// <summary>
        /// Holds a Windows time-zone id, which both conversion methods map to an IANA id through
        /// TZConvert.WindowsToIana before the lookup. Any id that cannot be mapped or found makes
        /// those methods take their fallback path.
        /// </summary>
        public string TimeZoneForSelectedSite = String.Empty;
        /// <summary>
        /// Set from the cached user in OnStart. GetLastActiveSite returns null while it is empty,
        /// and it forms part of the per-user keys LastSiteOpened{id} and ShowWelcome{id}.
        /// </summary>
        public string CurrentUserId = String.Empty;
        /// <summary>
        /// When true, the next start, resume or open-notification message routes to the
        /// SettingsPage tab. GoBackToRootOrOverview also adds loadNotifications to the navigation
        /// parameters while it is set. Each of those paths resets it to false once handled.
        /// </summary>
        public bool OpenNotificationPage = false;
        /// <summary>
        /// Recomputed from Authentication on every OnStart and OnResume, so it follows the cached
        /// user's country each time the app comes to the foreground.
        /// </summary>
        public bool SocialLoginOnly = false;
        public bool AccountIsSocialLogin = false;
        public string UserCountry = String.Empty;

        public bool IsMobileUser = false;
        /// <summary>
        /// Set true in OnStart only when the cached user has an Id, and set false in SignOutUser.
        /// CheckUserStatus and the background checks in OnResume run only while it is true.
        /// </summary>
        public bool IsLoggedIn = false;

        //The following field helps us keep track of whether signout is currently underway 
        bool _signingOut = false;

        /// <summary>
        /// These services are resolved lazily from the container the first time a method needs one.
        /// That is why each caller tests the field for null before using it.
        /// </summary>
        IApiService _apiService;
        IAuthenticationService _authenticationService;
        IFeatureTogglesService _featureTogglesService;
        /// <summary>
        /// Normally filled by LoadConfiguration during RegisterTypes. OnInitialized resolves it
        /// from the container only if that step left it null.
        /// </summary>
        IConfiguration _configuration;

        /// <summary>
        /// These flags make subscribing and unsubscribing idempotent. Without them, repeated
        /// OnStart and OnResume calls would add a second MessagingCenter callback for the same
        /// subscriber, and each message would be handled twice.
        /// </summary>
        bool _subscribedToMessages = false;
        bool _subscribedToNotificationRegistrationMessages = false;

        /// <summary>
        /// Passes a null initializer, so no platform-specific registrations are added to the
        /// container.
        /// </summary>
        public App() : this(null) { }

        public App(IPlatformInitializer initializer) : base(initializer) { }

        /// <summary>
        /// Takes a given DateTime in Utc, then returns that DateTime in the site time zone, returns given date if any error
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public DateTime GetDateTimeForSiteTimeZone(DateTime dateTime)
        {
            try
            {
                // For example, "GMT Standard Time" maps to "Europe/London", so 12:00 UTC in July
                // becomes 13:00. The input comes back unchanged on any failure, including an input
                // whose Kind is Local, which ConvertTimeFromUtc rejects. A Kind of Unspecified,
                // such as values read from Akavache with ForcedDateTimeKind set, is treated as
                // UTC.
                var timeZone = TimeZoneInfo.FindSystemTimeZoneById(TZConvert.WindowsToIana(TimeZoneForSelectedSite));
                var siteDateTime = TimeZoneInfo.ConvertTimeFromUtc(dateTime, timeZone);
                return siteDateTime;
            }
            catch { return dateTime; }
        }

        /// <summary>
        /// Takes a given date time in the site's time zone and converts it to DateTime in UTC time zone, returns given date if any error
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public DateTime GetUtcDateTimeForSiteTimeZone(DateTime dateTime)
        {
            try
            {
                var timeZone = TimeZoneInfo.FindSystemTimeZoneById(TZConvert.WindowsToIana(TimeZoneForSelectedSite));
                // The result is rebuilt from its Ticks with Kind set to Utc, so callers always get
                // a UTC-kind value. For example, 13:00 in Europe/London in July gives 12:00 UTC.
                // On failure the fallback converts using the device's local zone instead of the
                // site's zone.
                var utcTime = new DateTime(TimeZoneInfo.ConvertTimeToUtc(dateTime, timeZone).Ticks, DateTimeKind.Utc);
                return utcTime;
            }
            catch { return dateTime.ToUniversalTime(); }
        }

        /// <summary>
        /// Subscribe to messages sent via Message Center
        /// </summary>
        public void SubscribeToMessageCenterMessages()
        {
            try
            {
                if (!_subscribedToMessages)
                {
                    // The sender is ignored and the message only triggers routing to
                    // notifications. Both message keys must match the strings used by the senders
                    // exactly, including the "NotificationRecieved" spelling.
                    MessagingCenter.Subscribe<OpenNotificationMessage>(this, "OpenNotificationMessage", (sender) => OpenAtNotifications());
                    MessagingCenter.Subscribe<NotificationReceivedMessage>(this, "NotificationRecieved", NotificationReceived);

                    // The flag is set only after both subscriptions succeed. If either call
                    // throws, the next call retries both.
                    _subscribedToMessages = true;
                }

            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        public void SubscribeToNotificationRegistration()
        {
            try
            {
                if (!_subscribedToNotificationRegistrationMessages)
                {
                    // The string payload is the platform push handle, and each one received is
                    // forwarded to server registration. SignOutUser unregisters first, so
                    // registering a handle that arrives during sign-out would put the device back
                    // on the server.
                    MessagingCenter.Subscribe<PushNotificationRegistrationMessage, string>(this, "PNSHandelRecieved", async (sender, args) =>
                    {
                        if (!_signingOut) //Do not register for notifications if we are logging out
                        {
                            await RegisterTokenWithAzurePushNotificationServices(args);
                        }
                    });
                    _subscribedToNotificationRegistrationMessages = true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// SignOutUser tears down in a fixed order. Push unregistration comes first because it
        /// reads the cached user and the stored registration id, and both are cleared later. Each
        /// later stage has its own try block, so one failing stage does not stop the rest.
        /// _signingOut blocks new push registrations for the whole run.
        /// </summary>
        public async Task SignOutUser()
        {
            //Return to log in screen
            _signingOut = true;
            await UnregisterWithAzurePushNotificationServices();
            try
            {
                await ClearModalStack();
                // The popup stack is cleared only when it has entries.
                if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Any())
                {
                    await NavigationService.ClearPopupStackAsync(animated: true);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            try
            {
                // Drops the remembered BLE device and wipes the persisted Application.Properties
                // dictionary, then saves that empty dictionary to storage.
                BleCache.TargetBLEDevice = null;
                Current.Properties.Clear();
                await Current.SavePropertiesAsync();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            try
            {
                if (_authenticationService == null)
                {
                    _authenticationService = Container.Resolve<IAuthenticationService>();
                }
                // Any failure in the authentication sign-out is ignored so that cache clearing and
                // navigation still run.
                await _authenticationService.SignOutAsync();
            }
            catch { }
            try
            {
                // The whole LocalMachine cache is invalidated, including the "Sites" list.
                // UserAccount loses only its "CurrentUser" entry, so per-user keys such as
                // LastSiteOpened{id} survive for the next sign-in.
                await BlobCache.LocalMachine.InvalidateAll();
                await BlobCache.UserAccount.Invalidate("CurrentUser");
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            try
            {
                // The leading slash makes this an absolute Prism URI, which replaces the whole
                // navigation stack with LoginSignup. If it throws, the unsubscribe, IsLoggedIn and
                // badge steps below it in the same block do not run.
                await NavigationService.NavigateAsync("/NavigationPage/LoginSignup");
                UnsubscribeFromMessageCenterMessages();
                IsLoggedIn = false;
                // A count of zero is written to Preferences, broadcast to listeners and set on the
                // platform badge.
                UpdateUnreadNotificationBadges(0);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            // Cleared at the end so that push handles received after sign-out, for example at the
            // next login, get registered again.
            _signingOut = false;
        }

        //These messagess come from individual vm's
        private void OpenAtNotifications()
        {
            // The work runs on the main thread because it reads and changes the navigation stack,
            // and the MessagingCenter callback that calls this method can arrive on any thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    bool notificationPageShowing = false;
                    var stack = Xamarin.Forms.Application.Current?.MainPage?.Navigation?.NavigationStack;
                    if (stack.Count > 0)
                    {
                        // Compares the type of the top page only. If NotificationsPage is already
                        // on top, no navigation happens and only the flag is reset.
                        notificationPageShowing = stack[stack.Count - 1].GetType() == typeof(NotificationsPage);
                    }
                    if (!notificationPageShowing)
                    {
                        // OpenNotificationPage is still true during this call, so
                        // GoBackToRootOrOverview adds loadNotifications. The flag is cleared only
                        // after the call returns.
                        await GoBackToRootOrOverview(UserDialogs.Instance, tab: "SettingsPage");
                    }
                    OpenNotificationPage = false;
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }

            });
        }

        /// <summary>
        /// Builds navigation parameters holding the chosen or last active site, then resets the
        /// stack to MainPage with the requested tab, which defaults to SitesPageNew. If that
        /// throws, it rebuilds the parameters and tries the absolute navigation once more without
        /// the delay, popup clearing or modal clearing.
        /// </summary>
        public async Task GoBackToRootOrOverview(IUserDialogs dialogs, Guid siteIdToSelect = default, bool showApplianceList = false, bool showLoading = true, string tab = "SitesPageNew")
        {
            try
            {
                NavigationParameters navigationParameters = null;
                // For example, a siteIdToSelect that is not in the cached "Sites" list leaves
                // navigationParameters null. MainPage then gets no selectedSite, and the
                // null-conditional Add below cannot attach loadNotifications either.
                if (siteIdToSelect != Guid.Empty)
                {
                    // The Catch turns a missing key or a read error into an empty list, so the
                    // lookup simply finds nothing instead of throwing.
                    var sites = await Akavache.BlobCache.LocalMachine.GetObject<List<DirectSite>>("Sites").Catch(Observable.Return(new List<DirectSite>()));
                    if (sites != null)
                    {
                        var site = sites.FirstOrDefault(x => x.Id == siteIdToSelect);
                        if (site != null && site.Id != Guid.Empty)
                        {
                            navigationParameters = new NavigationParameters();
                            navigationParameters.Add("selectedSite", site);
                        }
                    }
                }
                else
                {
                    var navParam = new NavigationParameters();

                    // With no site requested, the last active site is used. It can be null, and it
                    // is still added under "selectedSite".
                    var lastSite = await GetLastActiveSite();
                    navParam.Add("selectedSite", lastSite);

                    navigationParameters = navParam;
                }
                // Opened from a notification: the main page goes on to the notifications page.
                if (OpenNotificationPage) navigationParameters?.Add("loadNotifications", true);

                //There is a problem with navigating to main page if a popup gets closed while an animated page transition had started - This does not happen if we don' check if any navigation is happening
                if (Xamarin.Forms.Application.Current?.MainPage?.Navigation?.NavigationStack?.Count > 0)
                {
                    // This point is reached only when the main page already has pages; with a
                    // missing or empty stack the method returns without navigating. The loading
                    // dialog is disposed in the finally block, so it closes even when navigation
                    // throws. Passing showLoading false asks UserDialogs not to show it.
                    var loading = dialogs.Loading(LanguageResources.Loading, null, null, showLoading);
                    try
                    {
                        await Task.Delay(250); //Wait a short while for animations to finish - overcomes a bug in core UI navigation and allows pop back to main to work better

                        if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Any())
                        {
                            await NavigationService.ClearPopupStackAsync();
                        }

                        // Popups are cleared first, then modals, and only then is the absolute
                        // navigation issued, so nothing stays layered above the new MainPage.
                        await ClearModalStack();
                        // For example, tab "SettingsPage" produces
                        // "/NavigationPage/MainPage?selectedTab=SettingsPage", and the MainPage
                        // view model receives the parameters built above.
                        await NavigationService.NavigateAsync($"/NavigationPage/MainPage?selectedTab={tab}", navigationParameters);
                    }
                    finally
                    {
                        loading?.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                //Sometimes it is not possible to pop back the stack properly if the user selects a site while a popup is being displayed, so just reload the main page
                try
                {
                    // The retry rebuilds the site parameters the same way, but it never adds
                    // loadNotifications.
                    NavigationParameters navigationParameters = null;
                    if (siteIdToSelect != Guid.Empty)
                    {
                        var sites = await Akavache.BlobCache.LocalMachine.GetObject<List<DirectSite>>("Sites").Catch(Observable.Return(new List<DirectSite>()));
                        if (sites != null)
                        {
                            var site = sites.FirstOrDefault(x => x.Id == siteIdToSelect);
                            if (site != null && site.Id != Guid.Empty)
                            {
                                navigationParameters = new NavigationParameters();
                                navigationParameters.Add("selectedSite", site);
                            }
                        }
                    }
                    else
                    {
                        var navParam = new NavigationParameters();

                        var lastSite = await GetLastActiveSite();
                        navParam.Add("selectedSite", lastSite);

                        navigationParameters = navParam;
                    }

                    await NavigationService.NavigateAsync($"/NavigationPage/MainPage?selectedTab={tab}", navigationParameters);
                }
                catch (Exception ex2)
                {
                    Logger.LogException(ex2);
                }

            }
        }

        /// <summary>
        /// Looks up the site id stored under LastSiteOpened{CurrentUserId} in the UserAccount cache
        /// and finds it in the LocalMachine "Sites" list. If that id is missing or no longer
        /// listed, it falls back to the first site. For example, with three cached sites and a
        /// stored id matching none of them, it returns sites[0]. It returns null with no user id,
        /// no sites, or any error.
        /// </summary>
        public async Task<DirectSite> GetLastActiveSite()
        {
            DirectSite siteToReturn = null;
            try
            {
                if (!string.IsNullOrEmpty(CurrentUserId))
                {

                    var lastSiteOpened = Guid.Empty;

                    lastSiteOpened = await BlobCache.UserAccount.GetObject<Guid>($"LastSiteOpened{CurrentUserId}").Catch(Observable.Return(Guid.Empty));

                    var sites = await BlobCache.LocalMachine.GetObject<List<DirectSite>>("Sites").Catch(Observable.Return(new List<DirectSite>()));
                    if (lastSiteOpened != Guid.Empty && sites.Any())
                    {
                        siteToReturn = sites.FirstOrDefault(x => x.Id == lastSiteOpened);
                    }

                    //Ok if we have got to here, we do not have a valid guid, or the site is no longer in the user's sites
                    //So we just pick the first site
                    if (siteToReturn == null && sites.Any())
                    {
                        siteToReturn = sites.First();
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with the method name and BaseViewModel's type name as
                // its source.
                Logger.LogException(ex, nameof(GetLastActiveSite), typeof(BaseViewModel).ToString());
            }
            return siteToReturn;
        }

        /// <summary>
        /// Pops modal pages without animation. The loop bound is re-read on every pass while the
        /// modal count shrinks. With three modals the bound goes 5, 4, 3 and then 2, so three pops
        /// run and the loop stops at i = 3. Any exception from a pop ends the loop and is
        /// swallowed.
        /// </summary>
        private static async Task ClearModalStack()
        {
            try
            {
                var navigation = Application.Current?.MainPage?.Navigation;
                if (navigation != null)
                {
                    for (int i = 0; i < navigation.ModalStack.Count + 2; i++)
                    {
                        await Application.Current?.MainPage?.Navigation?.PopModalAsync(false);
                    }
                }
            }
            catch (IndexOutOfRangeException) { }
            catch (ArgumentOutOfRangeException) { }
            catch { }
        }

        private void NotificationReceived(object sender)
        {
            try
            {
                // Adds one to the locally stored count without asking the server; for example, a
                // stored 4 becomes 5, and an unset value counts as 0. A later
                // CheckForNotificiations run overwrites this with the server's figure.
                UpdateUnreadNotificationBadges(Xamarin.Essentials.Preferences.Get("UnreadNotifications", 0) + 1);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Returns at once. The async lambda passed to StartNew is not awaited, so the count is
        /// fetched on a worker thread, and all errors are handled inside the lambda. Network,
        /// access, token and cancellation exceptions are dropped without logging.
        /// </summary>
        public void CheckForNotificiations()
        {
            //checks if the user has unread notifications and changes the badge in the app accordingly
            try
            {
                if (_apiService == null)
                {
                    _apiService = (Container as IContainerProvider).Resolve<IApiService>();
                }

                Task.Factory.StartNew(async () =>
                {
                    try
                    {
                        var currentUser = await Authentication.GetUserFromCache();
                        if (!string.IsNullOrEmpty(currentUser.Id))
                        {
                            var unreadCount = await _apiService.GetUnreadNotificationCount();
                            // The server count replaces whatever was stored locally. This call
                            // runs on the worker thread, so MessagingCenter subscribers receive
                            // the count message on that thread.
                            UpdateUnreadNotificationBadges(unreadCount);
                        }
                    }
                    catch (Exception ex) when (ex is NoInternetException || ex is NoAccessException || ex is TokenFetchException || ex is TaskCanceledException)
                    {
                        //Do nothing - no need to log network or token error
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex);
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Sends the count to three places: the "UnreadNotifications" preference, which
        /// NotificationReceived increments, a MessagingCenter message for views, and the platform
        /// badge. The preference is written first, so it keeps the value even if the send or the
        /// badge update throws.
        /// </summary>
        public void UpdateUnreadNotificationBadges(int unreadCount)
        {
            try
            {
                Xamarin.Essentials.Preferences.Set("UnreadNotifications", unreadCount);
                MessagingCenter.Send(new UnreadNotificationCountMessage() { UnreadNotifications = unreadCount }, "UnreadNotificationCountMessage");
                DependencyService.Get<INotificationHelper>().UpdateNotificationCount(unreadCount);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Fire-and-forget in the same way as CheckForNotificiations. Its exception filter does not
        /// include NoAccessException, so that exception is logged here.
        /// </summary>
        public void UpdateAppUser()
        {
            //asynchronous function to update current app user record in case user has changed phones
            try
            {
                if (_apiService == null)
                {
                    _apiService = (Container as IContainerProvider).Resolve<IApiService>();
                }

                Task.Factory.StartNew(async () =>
                {
                    try
                    {
                        var currentUser = await Authentication.GetUserFromCache();
                        if (!string.IsNullOrEmpty(currentUser.Id))
                        {
                            await _apiService.AddOrUpdateMobileAppUserRecord();
                        }
                    }
                    catch (Exception ex) when (ex is NoInternetException || ex is TokenFetchException || ex is TaskCanceledException)
                    {
                        //Do nothing - no need to log network or token error
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex);
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Returns null on any failure; only network, token and cancellation errors go unlogged.
        /// Callers treat null or empty as no minimum, so the update check passes when the server
        /// cannot be reached.
        /// </summary>
        public async Task<string> GetMinimumMobileAppVersion()
        {
            try
            {
                if (_apiService == null)
                {
                    _apiService = (Container as IContainerProvider).Resolve<IApiService>();
                }
                return await _apiService.GetMinimumAppVersionByMobileAppName();
            }
            catch (Exception ex)
            {
                if (!(ex is NoInternetException || ex is TokenFetchException || ex is TaskCanceledException))
                {
                    Logger.LogException(ex);
                }
            }
            return null;
        }

        /// <summary>
        /// Runs only while IsLoggedIn is true. It fetches fresh user details on a worker thread and
        /// writes them to the cache. It signs the user out when IsActive is 0 or 2 or NoDbRecord is
        /// set; any other IsActive value keeps the session.
        /// </summary>
        public void CheckUserStatus()
        {
            try
            {
                if (IsLoggedIn)
                {
                    if (_apiService == null)
                    {
                        _apiService = (Container as IContainerProvider).Resolve<IApiService>();
                    }

                    Task.Factory.StartNew(async () =>
                    {
                        try
                        {
                            var user = await _apiService.GetUserDetails();
                            if (user != null)
                            {
                                // The cache is refreshed before the status test. When sign-out
                                // follows, it invalidates the "CurrentUser" entry again.
                                await Authentication.UpdateUserInCache(user);

                                if (user.IsActive == 0 || user.IsActive == 2 || user.NoDbRecord)
                                {
                                    Logger.LogEvent("User is Blocked or Deleted - signing out");
                                    // Sign-out navigates, so it is marshalled to the main thread
                                    // from this worker task.
                                    Device.BeginInvokeOnMainThread(async () => await SignOutUser());
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            if (!(ex is NoInternetException || ex is TokenFetchException || ex is TaskCanceledException))
                            {
                                Logger.LogException(ex);
                            }
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// The order matters. InitializeComponent loads the App.xaml resources that the style
        /// lookups below read by key, and a missing key throws into the outer catch and skips
        /// everything after it, Akavache setup included. The method is async void, so the try block
        /// is the only place its failures are handled.
        /// </summary>
        protected override async void OnInitialized()
        {
            try
            {
                SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
                InitializeComponent();

                MobileControls.MobileControls.Init(this, NavigationService);
                MobileControls.MobileControls.SetCommonDialogTitleStyle((Style)Current.Resources["genericTitleH2BoldBlack"]);
                MobileControls.MobileControls.SetCommonDialogContentStyle((Style)Current.Resources["genericBodySmallBlack"]);
                MobileControls.MobileControls.SetCommonDialogButtonsStyle((Style)Current.Resources["popupButtonLabelNoPadding"]);
                MobileControls.MobileControls.SetCommonDialogButtonsAlignment(LayoutOptions.EndAndExpand);
                MobileControls.MobileControls.DisableDialogLines();

                if (_configuration == null)
                {
                    // Resolved from the container only when LoadConfiguration did not already set
                    // the field.
                    _configuration = (Container as IContainerProvider).Resolve<IConfiguration>();
                }

                AppCenter.Start(_configuration.AppCenterConfig, typeof(Analytics), typeof(Crashes));

                Logger.LogEvent("App initalizing");
                InitalizeApp();

                // The Akavache application name is set before EnsureInitialized so the persistent
                // caches are created under that name.
                Akavache.Registrations.Start("TorreVia");
                BlobCache.EnsureInitialized();

                // Cached DateTimes come back with Kind Unspecified. GetDateTimeForSiteTimeZone
                // then treats such values as UTC.
                BlobCache.ForcedDateTimeKind = DateTimeKind.Unspecified;


                Logger.LogEvent("App initalization finished");

                try
                {
                    //Transition to loading page
                    await NavigationService.NavigateAsync("/NavigationPage/LoadingPage");
                }
                catch (Exception ex)
                {
                    // A failure here is recorded only as an event, and initialization is still
                    // considered finished.
                    Logger.LogEvent($"Could not load loading page: {ex.Message}");
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

        }

        /// <summary>
        /// Registers for push handles first, then refreshes the login mode, language and App Center
        /// consent. Next it checks the minimum version and routes to the update, login or main
        /// page. For a logged-in user it subscribes to notification messages and starts the
        /// background checks. Any exception sends the user to login.
        /// </summary>
        protected override async void OnStart()
        {
            base.OnStart();
            
            try
            {
                SubscribeToNotificationRegistration();
                
                SocialLoginOnly = await Authentication.IsUserCountrySocialOnlyLogin();
                
                SetLanguage();
                
                var currentUser = await Authentication.GetUserFromCache();

                // Analytics and crash reporting follow the cached user's AgreedToLogging flag on
                // every start, and again on every resume.
                await Microsoft.AppCenter.Analytics.Analytics.SetEnabledAsync(currentUser.AgreedToLogging);
                await Microsoft.AppCenter.Crashes.Crashes.SetEnabledAsync(currentUser.AgreedToLogging);

                string minVersion = await GetMinimumMobileAppVersion();

                // System.Version compares component by component as numbers. For example, app
                // version 1.4.2 is below a minimum of 1.10.0, which a plain string comparison
                // would get wrong. A version string it cannot parse throws into the catch below,
                // which routes to login.
                if (!string.IsNullOrEmpty(minVersion) && new System.Version(Xamarin.Essentials.AppInfo.VersionString) < new System.Version(minVersion))
                {
                    // Returning here skips login routing, message subscription, the background
                    // checks and the device check.
                    await NavigationService.NavigateAsync("/NavigationPage/UpdateAppPage");
                    return;
                }
                else
                {
                    if (string.IsNullOrEmpty(currentUser.Id))
                    {
                        IsLoggedIn = false;
                        CurrentUserId = String.Empty;

                        await NavigationService.NavigateAsync("/NavigationPage/LoginSignup");
                    }
                    else
                    {
                        IsLoggedIn = true;
                        CurrentUserId = currentUser.Id;

                        var param = new NavigationParameters();

                        var lastSite = await GetLastActiveSite();
                        param.Add("selectedSite", lastSite);

                        // The notification route builds its own parameters containing only
                        // loadNotifications, without selectedSite, and opens the SettingsPage tab.
                        if (OpenNotificationPage)
                        {
                            var navParam = new NavigationParameters();
                            navParam.Add("loadNotifications", true);

                            await NavigationService.NavigateAsync("/NavigationPage/MainPage?selectedTab=SettingsPage", navParam);

                            OpenNotificationPage = false;
                        }
                        else if (Xamarin.Essentials.Preferences.Get($"ShowWelcome{CurrentUserId}", true))
                        {
                            // The welcome page is pushed on top of MainPage the first time for
                            // each user id, since the preference defaults to true. The flag is
                            // written false only after navigation succeeds, so a failed navigation
                            // shows the page again on the next start.
                            await NavigationService.NavigateAsync("/NavigationPage/MainPage/WelcomePage?selectedTab=SitesPageNew", param);
                            Xamarin.Essentials.Preferences.Set($"ShowWelcome{CurrentUserId}", false);
                        }
                        else
                        {
                            await NavigationService.NavigateAsync("/NavigationPage/MainPage?selectedTab=SitesPageNew", param);
                        }

                        if (IsLoggedIn)
                        {
                            // Each of these calls except the subscription starts work that is not
                            // awaited, so OnStart continues while the requests run.
                            SubscribeToMessageCenterMessages();
                            CheckForNotificiations();
                            RefreshFeatureToggles();
                            UpdateAppUser();
                            CheckUserStatus();
                        }
                    }
                }
                // Runs after routing on every path that reaches this point, which excludes the
                // early return for the update page.
                DependencyService.Get<IDeviceSecurity>().HasDeviceBeenCompromised();
            }
            catch (Exception ex)
            {
                // Also reached when the version string fails to parse or any step above throws,
                // not only when the cached user is invalid.
                Logger.LogException(ex);

                //If we get to here the user must not have a valid user cached, so send them to log in
                await NavigationService.NavigateAsync("/NavigationPage/LoginSignup");
            }
        }

        /// <summary>
        /// Wait() blocks until each Akavache flush completes, so pending writes are persisted
        /// before the app is suspended. Any failure is ignored.
        /// </summary>
        protected override void OnSleep()
        {
            base.OnSleep();
            try
            {
                //If the app goes to background or sleep, flush the cache to persist
                BlobCache.LocalMachine.Flush().Wait();
                BlobCache.InMemory.Flush().Wait();
                BlobCache.UserAccount.Flush().Wait();

            }
            catch
            {
                // ignored
            }

        }

        /// <summary>
        /// Repeats OnStart's consent, login-mode, language and version checks, but keeps the
        /// current navigation unless an update is required or a notification page was requested. It
        /// then re-subscribes to messages and restarts the background checks for a logged-in user.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();

            try
            {
                //Check that account has not been deleted or disabled
                var currentUser = await Authentication.GetUserFromCache();

                await Microsoft.AppCenter.Analytics.Analytics.SetEnabledAsync(currentUser.AgreedToLogging);
                await Microsoft.AppCenter.Crashes.Crashes.SetEnabledAsync(currentUser.AgreedToLogging);

                SocialLoginOnly = await Authentication.IsUserCountrySocialOnlyLogin();

                SetLanguage();

                string minVersion = await GetMinimumMobileAppVersion();
                if (!string.IsNullOrEmpty(minVersion) && new System.Version(Xamarin.Essentials.AppInfo.VersionString) < new System.Version(minVersion))
                {
                    // The top page is checked so that a second UpdateAppPage is not stacked on
                    // each resume. The relative URI, with no leading slash, pushes onto the
                    // current stack instead of resetting it.
                    System.Collections.Generic.IReadOnlyList<Xamarin.Forms.Page> stack = Xamarin.Forms.Application.Current?.MainPage?.Navigation?.NavigationStack;
                    bool isShowing = false;
                    if (stack.Count > 0)
                    {
                        isShowing = stack[stack.Count - 1].GetType() == typeof(UpdateAppPage);
                    }
                    if (!isShowing)
                    {
                        await NavigationService.NavigateAsync("NavigationPage/UpdateAppPage");
                        // The return happens only when navigating. If the update page is already
                        // on top, execution continues into the logged-in checks below.
                        return;
                    }
                }

                if (IsLoggedIn)
                {
                    if (OpenNotificationPage)
                    {
                        try
                        {
                            bool notificationPageShowing = false;
                            System.Collections.Generic.IReadOnlyList<Xamarin.Forms.Page> stack = Xamarin.Forms.Application.Current?.MainPage?.Navigation?.NavigationStack;
                            if (stack.Count > 0)
                            {
                                notificationPageShowing = stack[stack.Count - 1].GetType() == typeof(NotificationsPage);
                            }
                            if (!notificationPageShowing)
                            {
                                // The finally block clears OpenNotificationPage whether the check
                                // and navigation succeed or throw.
                                await GoBackToRootOrOverview(UserDialogs.Instance, tab: "SettingsPage");
                            }
                        }
                        catch
                        {
                            //Traps an index out of range error - sometimes stack has no items
                        }
                        finally
                        {
                            OpenNotificationPage = false;
                        }
                    }

                    SubscribeToMessageCenterMessages();
                    CheckForNotificiations();
                    RefreshFeatureToggles();
                    UpdateAppUser();
                    CheckUserStatus();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

        }

        /// <summary>
        /// Preloads the app's image resources in the background
        /// </summary>
        private static void InitalizeApp()
        {
            // Preloads the listed compiled image resources into FFImageLoading on a worker thread
            // without awaiting it. An exception stops the remaining names and is logged.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    string[] imageResources =
                    {
                        "logo_40px", "property_list_24px", "add_24px", "settings_24px", "settings_w_24px",
                        "mode_normal_24px", "mode_eco_24px", "mode_comfort_24px", "mode_away_24px",
                        "zones_bath_24px", "zones_bed_24px", "zones_kitchen_24px", "zones_living_room_24px", "zones_room_24px",
                        "room_24px", "account_24px", "account_active_24px", "add_temp_24px", "add_w_24px",
                        "arrow_down_24px", "arrow_drop_down_24px", "arrow_left_24px", "arrow_right_24px", "arrow_back_24px",
                        "back_w_24px", "bin_24px", "check_24px", "clear_24px", "clear_w_24px", "contact_support_24px",
                        "delete_24px", "delete_time_24px", "delete_w_24px", "done_24px", "done_w_24px", "exit_24px",
                        "facebook_24px", "filter_24px", "flag_black_24px", "google_24px", "google_assistant_24px",
                        "gr_away", "gr_holiday", "gr_Qrcodebar", "gr_shape", "help_24px", "ic_tooltip", "identity_24px",
                        "info_add_device", "info_add_zone", "info_BT", "info_loading", "info_location", "info_manual",
                        "info_manual_muller", "info_nohub", "info_notification", "info_schedule", "info_transfer", "info_users",
                        "link_24px", "link_account_24px", "lock_24px", "microsoft_24px", "minus_temp_24px",
                        "mode_away_18px", "mode_comfort_18px", "mode_eco_18px", "mode_off_24px", "more_vert_24px",
                        "override_24px", "override_18px", "people_24px", "person_add_24px", "person_add_w_24px",
                        "policy_24px", "product_24px", "QR_24px", "refresh_24px", "ready_24px",
                        "schedule_18px", "schedule_24px", "schedule_w_24px", "schedule_active_24px",
                        "site_24px", "site_24px_1", "site_active_24px", "site_alert_24px", "site_critical_24px", "site_w_24px",
                        "toggle_off_24px", "toggle_on_24px", "viww_week_24px", "visibility_24px", "visibility_off_24px",
                        "reset_password_24px", "voice__24px", "voice__w_24px",
                        "wifi_1_bar_lock_24px", "wifi_2_bar_lock_24px", "wifi_3_bar_lock_24px", "wifi_4_bar_lock_24px",
                        "zone_18px", "zone_alert_18px", "zone_alert_24px", "zone_critical_18px", "zone_critical_24px"
                    };

                    foreach (var imageResource in imageResources)
                    {
                        // The null-conditional calls skip a name quietly when the image service or
                        // the resource loader returns null.
                        ImageService.Instance?.LoadCompiledResource(imageResource)?.Preload();
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "Error preloading images");
                }
            });
        }

        ///
        /// Registers the app for receiving Push Notifications,
        /// and once a PPNS Handle is obtined, registers that with Azure Also.
        /// 
        private async Task RegisterTokenWithAzurePushNotificationServices(string ppnsHandel)
        {
            // Acts only when a user is cached. It compares the incoming handle with the stored
            // "pnsHandle" and calls the server only when they differ. The previously saved
            // registration id, empty the first time, is sent along with the handle. For example,
            // on a first run the handle "abc" differs from empty, so it registers and stores both
            // values; receiving "abc" again skips the call.
            try
            {
                //Step 2
                //Get a registration Id for this device using the PPNS handle - send the handle and an (empty) registration id
                // to Azure App Service mobile backend and get a Registration ID back
                var currentUser = await Authentication.GetUserFromCache();

                if (!string.IsNullOrWhiteSpace(currentUser.Id))
                {
                    if (_apiService == null)
                    {
                        _apiService = (Container as IContainerProvider).Resolve<IApiService>();
                    }
                    var registrationId = Xamarin.Essentials.Preferences.Get("AzureNotificationToken", string.Empty);

                    var pnsHandle = Xamarin.Essentials.Preferences.Get("pnsHandle", string.Empty);
                    if (pnsHandle != ppnsHandel)
                    {

                        registrationId = await _apiService.RegisterForNotificationsAndGetRegistrationId(registrationId, ppnsHandel);
                        //Save the Azure registration ID locally
                        Xamarin.Essentials.Preferences.Set("AzureNotificationToken", registrationId);

                        // The handle is stored only after the registration id. If the server call
                        // throws, neither value is saved, and the next handle retries the
                        // registration.
                        Xamarin.Essentials.Preferences.Set("pnsHandle", ppnsHandel);
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

        }

        private async Task UnregisterWithAzurePushNotificationServices()
        {
            try
            {
                // Implemented in platform-specific
                DependencyService.Get<INotificationHelper>().UnregisterForPushNotifications();

                var currentUser = await Authentication.GetUserFromCache();

                if (!string.IsNullOrWhiteSpace(currentUser.Id))
                {
                    if (_apiService == null)
                    {
                        _apiService = (Container as IContainerProvider).Resolve<IApiService>();
                    }
                    string registrationId = Xamarin.Essentials.Preferences.Get("AzureNotificationToken", string.Empty);
                    if (!string.IsNullOrEmpty(registrationId))
                    {
                        // Both preferences are cleared only after the server call succeeds.
                        // Clearing "pnsHandle" means the next login registers again even if the
                        // platform hands back the same handle.
                        await _apiService.UnregisterFromNotificationsByRegistrationId(registrationId);
                        Xamarin.Essentials.Preferences.Set("AzureNotificationToken", string.Empty);
                        Xamarin.Essentials.Preferences.Set("pnsHandle", string.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

        }

        /// <summary>
        /// Sets the app language to the device culture
        /// </summary>
        private void SetLanguage()
        {
            try
            {
                // The device culture is applied both to the resx resources and to the platform
                // locale through ILocalize.
                var deviceLang = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
                LanguageResources.Culture = deviceLang;
                DependencyService.Get<ILocalize>().SetLocale(deviceLang);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Refreshes toggles on a worker thread without awaiting. An Unknown status keeps the
        /// previously stored ShowGoogleActions value; Active stores true and any other status
        /// stores false. NoInternetException is not in this filter, so it is logged here.
        /// </summary>
        private void RefreshFeatureToggles()
        {
            //refreshes application toggles (show google actions)
            try
            {
                if (_featureTogglesService == null)
                {
                    _featureTogglesService = (Container as IContainerProvider).Resolve<IFeatureTogglesService>();
                }

                Task.Factory.StartNew(async () =>
                {
                    try
                    {
                        await _featureTogglesService.RefreshAsync();

                        var googleActionsStatus = await _featureTogglesService.GetStatusAsync("ShowGoogleActions");
                        if (googleActionsStatus != EToggleStatus.Unknown)
                        {
                            Xamarin.Essentials.Preferences.Set("ShowGoogleActions", googleActionsStatus == EToggleStatus.Active);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (!(ex is NoAccessException) && !(ex is TokenFetchException) && !(ex is TaskCanceledException))
                        {
                            Logger.LogException(ex);
                        }

                    }
                });
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Loads the configuration file for the app
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // The configuration instance is registered before the services that follow, so they
            // can resolve IConfiguration. Most services are singletons, but IAppPermissions gets a
            // new instance on each resolve.
            LoadConfiguration(containerRegistry);

            containerRegistry.RegisterPopupNavigationService();

            containerRegistry.RegisterSingleton<IAuthenticationService, AuthenticationService>();
            containerRegistry.RegisterSingleton<IClient, Client>();
            containerRegistry.RegisterSingleton<IGuestClient, GuestClient>();
            containerRegistry.RegisterSingleton<IApiService, ApiService>();
            containerRegistry.RegisterSingleton<IFeatureTogglesService, FeatureTogglesService>();
            containerRegistry.Register<IAppPermissions, AppPermissions>();
            containerRegistry.RegisterSingleton<BleService>();

            // Each page is registered under its class name, which is the segment used in URIs such
            // as "/NavigationPage/MainPage". Where a second type is given, that view model is
            // bound explicitly; otherwise Prism's naming convention picks the view model.
            // ScanQRCodePage and AddApplianceManuallyPage share the AddApplianceVerifyViewModel
            // type.
            containerRegistry.RegisterForNavigation<NavigationPage, NavigationPageViewModel>();
            containerRegistry.RegisterForNavigation<MainPage>();
            containerRegistry.RegisterForNavigation<SitesPageNew>();
            containerRegistry.RegisterForNavigation<SchedulesList>();
            containerRegistry.RegisterForNavigation<SettingsPage>();
            containerRegistry.RegisterForNavigation<LoadingPage>();
            containerRegistry.RegisterForNavigation<LoginSignup>();
            containerRegistry.RegisterForNavigation<UpdateAppPage>();
            containerRegistry.RegisterForNavigation<WelcomePage>();
            containerRegistry.RegisterForNavigation<ScanQRCodePage, AddApplianceVerifyViewModel>();
            containerRegistry.RegisterForNavigation<AddApplianceManuallyPage, AddApplianceVerifyViewModel>();
            containerRegistry.RegisterForNavigation<AddApplianceName>();
            containerRegistry.RegisterForNavigation<AddApplianceSuccess>();
            containerRegistry.RegisterForNavigation<AddApplianceTakeOwnership>();
            containerRegistry.RegisterForNavigation<AddEditApplianceBle>();
            containerRegistry.RegisterForNavigation<AddEditSite>();
            containerRegistry.RegisterForNavigation<AddSchedule>();
            containerRegistry.RegisterForNavigation<AddSiteSuccess>();
            containerRegistry.RegisterForNavigation<AddZone>();
            containerRegistry.RegisterForNavigation<ApplianceSettingsPage>();
            containerRegistry.RegisterForNavigation<ConnectingToAppliancePage, ConnectingToApplianceViewModel>();
            containerRegistry.RegisterForNavigation<ConnectingToWiFiPage>();
            containerRegistry.RegisterForNavigation<ContextDialog>();
            containerRegistry.RegisterForNavigation<CountryPicker>();
            containerRegistry.RegisterForNavigation<DialogApplianceBleConnectionError>();
            containerRegistry.RegisterForNavigation<DialogDeleteAccount>();
            containerRegistry.RegisterForNavigation<DialogEmailAddressInput>();
            containerRegistry.RegisterForNavigation<DialogMessageBottom, DialogMessageViewModel>();
            containerRegistry.RegisterForNavigation<DialogMessageResetDaySchedule>();
            containerRegistry.RegisterForNavigation<DialogMessageTerms>();
            containerRegistry.RegisterForNavigation<DialogNotificationOptions>();
            containerRegistry.RegisterForNavigation<DialogOverride>();
            containerRegistry.RegisterForNavigation<DialogSFPicker>();
            containerRegistry.RegisterForNavigation<DialogScheduleFaq>();
            containerRegistry.RegisterForNavigation<DialogScheduleOptions>();
            containerRegistry.RegisterForNavigation<DialogSchedulePeriodModeAndTime>();
            containerRegistry.RegisterForNavigation<DialogSchedulePeriodTime>();
            containerRegistry.RegisterForNavigation<DialogScheduleWeeklyView, DialogScheduleWeeklyViewViewModel>();
            containerRegistry.RegisterForNavigation<DialogSorting>();
            containerRegistry.RegisterForNavigation<DialogUser>();
            containerRegistry.RegisterForNavigation<DialogUserOptions>();
            containerRegistry.RegisterForNavigation<DialogWiFiNetworkSettings>();
            containerRegistry.RegisterForNavigation<EditProfilePage>();
            containerRegistry.RegisterForNavigation<ImportAppliancesPage, ImportAppliancesViewModel>();
            containerRegistry.RegisterForNavigation<InfoCardPage>();
            containerRegistry.RegisterForNavigation<InfoPage>();
            containerRegistry.RegisterForNavigation<InfoPopup>();
            containerRegistry.RegisterForNavigation<LoggingPreferencesPage, LoggingPreferencePageViewModel>();
            containerRegistry.RegisterForNavigation<MarketingPreferencesPage, MarketingPreferencePageViewModel>();
            containerRegistry.RegisterForNavigation<MoveAppliancesPage>();
            containerRegistry.RegisterForNavigation<NotificationsPage>();
            containerRegistry.RegisterForNavigation<NotificationDetails>();
            containerRegistry.RegisterForNavigation<PrivacyAndTermsPage>();
            containerRegistry.RegisterForNavigation<RenameAppliance>();
            containerRegistry.RegisterForNavigation<ScheduleDetailsPage>();
            containerRegistry.RegisterForNavigation<SelectDayPage>();
            containerRegistry.RegisterForNavigation<SelectSchedule>();
            containerRegistry.RegisterForNavigation<SelectScheduleMulti, SelectScheduleViewModel>();
            containerRegistry.RegisterForNavigation<SelectSite>();
            containerRegistry.RegisterForNavigation<SelectZone>();
            containerRegistry.RegisterForNavigation<SelectZoneMulti, SelectZoneViewModel>();
            containerRegistry.RegisterForNavigation<SetScheduleSuccess>();
            containerRegistry.RegisterForNavigation<SetZoneTemperaturePage>();
            containerRegistry.RegisterForNavigation<SiteDetailsPage>();
            containerRegistry.RegisterForNavigation<SiteSettingsPage>();
            containerRegistry.RegisterForNavigation<TestVoiceReadiness>();
            containerRegistry.RegisterForNavigation<TimeZonePicker>();
            containerRegistry.RegisterForNavigation<TransferOwnershipPage>();
            containerRegistry.RegisterForNavigation<UsersPage>();
            containerRegistry.RegisterForNavigation<VoiceConfirmationPin>();
            containerRegistry.RegisterForNavigation<VoiceLinkAccount>();
            containerRegistry.RegisterForNavigation<VoiceSetupLanding>();
            containerRegistry.RegisterForNavigation<WifiList>();
            containerRegistry.RegisterForNavigation<ZoneListPage>();
            containerRegistry.RegisterForNavigation<ZoneOverviewPage>();
            containerRegistry.RegisterForNavigation<ZoneSettingsPage>();
        }

        private void LoadConfiguration(IContainerRegistry containerRegistry)
        {


            // The embedded resource is read from the assembly that defines IConfiguration. When it
            // is missing, the method returns without registering anything and _configuration stays
            // null.
            Stream stream = (Assembly.GetAssembly(typeof(IConfiguration))).GetManifestResourceStream("TorreVia.Configuration.config.json");

            if (stream == null)
            {
                return;
            }
            using (StreamReader sr = new StreamReader(stream))
            {
                string configText = sr.ReadToEnd();
                // A JSON body that deserializes to null skips both the registration and the field
                // assignment.
                Configuration.Configuration config = JsonConvert.DeserializeObject<TorreVia.Configuration.Configuration>(configText);
                if (config != null)
                {
                    containerRegistry.RegisterInstance<IConfiguration>(config);
                    _configuration = config;
                }
            }

        }

        /// <summary>
        /// Runs on the garbage collector's finalizer thread. Both unsubscribe calls sit in a try
        /// block whose catch discards any exception.
        /// </summary>
        ~App()
        {
            try
            {
                UnsubscribeFromNoificationRegistrationMessageCenterMessages();
                UnsubscribeFromMessageCenterMessages();
            }
            catch { return; }
        }

        /// <summary>
        /// Resets the flag so that a later SubscribeToMessageCenterMessages call subscribes again,
        /// as OnStart and OnResume do.
        /// </summary>
        private void UnsubscribeFromMessageCenterMessages()
        {
            try
            {
                if (_subscribedToMessages)
                {
                    MessagingCenter.Unsubscribe<OpenNotificationMessage>(this, "OpenNotificationMessage");
                    MessagingCenter.Unsubscribe<NotificationReceivedMessage>(this, "NotificationRecieved");
                    _subscribedToMessages = false;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Removes the push-handle subscription and resets its flag, so
        /// SubscribeToNotificationRegistration can subscribe again afterwards.
        /// </summary>
        private void UnsubscribeFromNoificationRegistrationMessageCenterMessages()
        {
            try
            {
                if (_subscribedToNotificationRegistrationMessages)
                {
                    MessagingCenter.Unsubscribe<PushNotificationRegistrationMessage, string>(this, "PNSHandelRecieved");

                    _subscribedToNotificationRegistrationMessages = false;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }
    }
}
