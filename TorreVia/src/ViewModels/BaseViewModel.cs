/*
 * Serves as the shared base for the app's Prism view models. It keeps bindable page state, logs
 * page creation and navigation, and sends exceptions to one of three paths: sign-out, return to
 * the sites list, or a dialog. It also disconnects BLE devices and writes appliance connection
 * states into the Akavache zone cache. The constructor subscribes the instance to the
 * MessagingCenter environment-overlay message, and only Destroy removes that subscription.
 * OnNavigatedFrom and OnNavigatedTo work as a pair: the first may mark the page inactive and raise
 * HideMainPageEvent, and the second marks it active again and raises the event with HideMainPage
 * false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Akavache;
using TorreVia.BLE;
using TorreVia.Common;
using TorreVia.Common.Constants;
using TorreVia.Common.DependancyService;
using TorreVia.Common.Utils;
using TorreVia.Model;
using TorreVia.Resx;
using MobileControls.Common;
using MobileControls.Common.DependancyService;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using Prism.AppModel;
using Prism.Common;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using IDevice = Plugin.BLE.Abstractions.Contracts.IDevice;
using NavigationMode = Prism.Navigation.NavigationMode;

namespace TorreVia.ViewModels
{
    public class BaseViewModel : BindableBase, INavigationAware, IDestructible, IInitialize, IApplicationLifecycleAware
    {
        /// <summary>
        /// Taken from the static UserDialogs instance rather than injected, and passed on to
        /// App.GoBackToRootOrOverview when leaving to the sites list.
        /// </summary>
        protected readonly IUserDialogs _dialogs;
        private INavigationService _navigationService;
        private bool _canNavigate = true;
        private string _environment = string.Empty;
        private bool _environmentVisible = false;
        private bool _isBusy;
        private bool _pageIsActive = true;
        /// <summary>
        /// Guards against registering twice with MessagingCenter and against unsubscribing when no
        /// subscription exists.
        /// </summary>
        private bool _subscribedToMessages = false;
        private bool _isRefreshing;

        [SuppressMessage("ReSharper", "ConvertToAutoProperty")]
        public BaseViewModel(INavigationService navigationService)
        {
            NavigationService = navigationService;
            _dialogs = Acr.UserDialogs.UserDialogs.Instance;
            // Because the subscription starts here, every constructed instance stays registered
            // with MessagingCenter until Destroy runs.
            SubscribeToMessageCenterMessages();
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value) return;
                SetProperty(ref _isBusy, value);
            }
        }

        public bool CanNavigate
        {
            get => _canNavigate;
            set
            {
                if (_canNavigate == value) return;
                SetProperty(ref _canNavigate, value);
            }
        }

        public string Environment
        {
            get => _environment;
            set
            {
                // Ordinal comparison, so a change that differs only in letter case still counts as
                // a new value and raises PropertyChanged.
                if (string.Equals(_environment, value, StringComparison.Ordinal)) return;
                SetProperty(ref _environment, value);
            }
        }

        public bool EnvironmentVisible
        {
            get => _environmentVisible;
            set
            {
                if (_environmentVisible == value) return;
                SetProperty(ref _environmentVisible, value);
            }
        }

        public bool PageIsActive
        {
            get => _pageIsActive;
            set
            {
                if (_pageIsActive == value) return;
                SetProperty(ref _pageIsActive, value);
            }
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                if (_isRefreshing == value) return;
                SetProperty(ref _isRefreshing, value);
            }
        }

        /// <summary>
        /// Queries the accessibility dependency service on every read; the value is not cached, so
        /// bindings see the current system state only when they re-read it.
        /// </summary>
        public bool IsAccessbilityEnabled => DependencyService.Get<IAccessibilityExtensions>().IsAccessibilityEnabled();

        /// <summary>
        /// Always the inverse of IsAccessbilityEnabled, so visual effects switch off whenever
        /// accessibility is on.
        /// </summary>
        public bool ShowEffectsEnabled => !DependencyService.Get<IAccessibilityExtensions>().IsAccessibilityEnabled();

        protected INavigationService NavigationService
        {
            get => _navigationService;
            set
            {
                // The parameterless OnPropertyChanged call takes the caller member name, so
                // bindings are notified for NavigationService.
                if (Equals(_navigationService, value)) return;
                _navigationService = value;
                OnPropertyChanged();
            }
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnSleep()
        {
        }

        public virtual void Destroy()
        {
            UnsubscribeFromMessageCenterMessages();
        }

        public virtual void Initialize(INavigationParameters parameters)
        {
            var pages = NavigationService.GetNavigationUriPath().Split('/');
            // Logs the last path segment up to its last "?" plus the full path up to that "?". For
            // "NavigationPage/SitesPage?id=1", the segment becomes "SitesPage " and the path
            // becomes "NavigationPage/SitesPage". Without any "?", LastIndexOf gives -1, so both
            // substrings are empty.
            Logger.LogEvent($"Page created: {pages[pages.Length - 1].Substring(0, pages[pages.Length - 1].LastIndexOf("?", StringComparison.Ordinal) + 1).Replace("?", " ")} Path: {NavigationService.GetNavigationUriPath().Substring(0, NavigationService.GetNavigationUriPath().LastIndexOf("?", StringComparison.Ordinal) + 1).Replace("?", string.Empty)}",
                $"{nameof(Initialize)}", $"{nameof(BaseViewModel)}");
        }

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {
            try
            {
                // Acts when the navigationMode key is missing or holds any mode other than New,
                // for example Back. Moving forward to a newly created page therefore leaves this
                // page's state unchanged.
                if (!parameters.ContainsKey("navigationMode") ||
                    parameters.GetValue<NavigationMode>("navigationMode") !=
                    NavigationMode.New)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            var hideMainPage = IsAccessbilityEnabled;
                            // PageIsActive becomes false only when accessibility is on and the
                            // platform is Android; on every other platform it stays true.
                            PageIsActive = !hideMainPage ||
                                           Device.RuntimePlatform != Device.Android;
                            // Listeners receive the accessibility state as the hide flag, so they
                            // hide the main page only while accessibility is enabled.
                            HideMainPageEvent?.Invoke(this,
                                new HideMainPageEventArgs {HideMainPage = hideMainPage});
                        }
                        catch
                        {
                            // Any failure here leaves the page marked active.
                            PageIsActive = true;
                        }
                    });
                }
            }
            catch (Exception e)
            {
                Logger.LogEvent($"Could not check if we need to hide main page. {e.Message}", $"{nameof(OnNavigatedFrom)}",
                    $"{nameof(BaseViewModel)}");
            }
        }

        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {
            // Resets the state set by OnNavigatedFrom; the flag change is queued on the main
            // thread, while the event below is raised straight away on the calling thread.
            Device.BeginInvokeOnMainThread(() => PageIsActive = true);

            HideMainPageEvent?.Invoke(this, new HideMainPageEventArgs {HideMainPage = false});
            var pages = NavigationService.GetNavigationUriPath().Split('/');
            // Unlike Initialize, this logs the last segment with its query string included.
            Logger.LogEvent($"Navigated to {pages[pages.Length - 1]}.", $"{nameof(OnNavigatedTo)}", $"{nameof(BaseViewModel)}");
            
            // An "infoCardLink" parameter causes a follow-on navigation to the given URI, queued
            // on the main thread after this page has arrived.
            if (parameters.ContainsKey("infoCardLink"))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var pageToGoTo = parameters.GetValue<string>("infoCardLink");
                    await NavigationService.NavigateAsync(pageToGoTo);
                });

            }
        }

        public event EventHandler HideMainPageEvent;

        /// <summary>
        ///     Used in multiple ViewModels, will close the connection on any existing devices
        /// </summary>
        public async Task CloseActiveBleConnectionsIfAny(bool clearAdapter = false)
        {
            try
            {
                var adapter = CrossBluetoothLE.Current.Adapter;
                // A snapshot list is taken so the loop walks a fixed set of devices while
                // disconnects are in progress; a null adapter yields null and skips the loop.
                var connectedDevices = adapter?.ConnectedDevices.Select(x => x).ToList();
                if (connectedDevices != null)
                {
                    foreach (var device in connectedDevices)
                    {
                        try
                        {
                            // Only devices with a non-empty name are disconnected; unnamed devices
                            // are left connected.
                            if (!string.IsNullOrEmpty(device.Name))
                            {
                                await adapter.DisconnectDeviceAsync(device);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A per-device catch lets the loop continue to the remaining devices
                            // after one disconnect fails.
                            Logger.LogException(ex, "CloseActiveBleConnectionsIfAny", typeof(BaseViewModel).ToString());
                        }
                    }
                }

                // The cached target device is cleared even when there was no adapter or no
                // connected device.
                BleCache.TargetBLEDevice = null;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "CloseActiveBleConnectionsIfAny", typeof(BaseViewModel).ToString());
            }
        }

        /// <summary>
        ///     Handles exceptions in catch statements, checks to see if user access has been expired (appropriate exceptions
        ///     were returned from the API), logs out if that's the case
        /// </summary>
        /// <param name="message">Optional display message</param>
        public void HandleError(Exception ex, [System.Runtime.CompilerServices.CallerMemberName] string method = null, string page = null, DialogMessage message = null, Guid siteIdToReturnTo = default)
        {
            try
            {
                if (ex != null)
                {
                    // The three exception types are checked in order and each leads to its own
                    // navigation; any other type falls through to the optional dialog and the log.
                    if (ex is TokenFetchException)
                    {
                        Logger.LogEvent($"User session has expired - returning to login page", $"{nameof(HandleError)}. - {method}.", page);
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            try
                            {
                                // If any link in the chain is null, the comparison evaluates to
                                // false, so the sign-out and its toast are skipped when there is
                                // no navigation stack.
                                if (Application.Current?.MainPage?.Navigation?.NavigationStack?.Count > 0)
                                {
                                    await ((App) Application.Current).SignOutUser();
                                    ShowToastMessage(LanguageResources.SessionExpiredDetail);
                                }
                            }
                            catch (Exception exception)
                            {
                                Logger.LogException(exception, $"{nameof(HandleError)}. - {method}.", page);
                            }
                        });
                    }
                    else if (ex is NoAccessException)
                    {
                        Logger.LogEvent($"User access to site removed - returning to sites list", $"{nameof(HandleError)}. - {method}.", page);
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            try
                            {
                                // Returns to the sites list with no site selected and shows the
                                // access-removed toast.
                                await GoBackToRootOrOverview(showLoading:true, toastText: LanguageResources.SiteAccessRemoved);
                            }
                            catch (Exception exception)
                            {
                                Logger.LogException(exception, $"{nameof(HandleError)}. - {method}.", page);
                            }
                        });
                    }
                    else if (ex is ItemNoLongerExistsException)
                    {
                        Logger.LogEvent($"Item no longer exists - returning to sites list", $"{nameof(HandleError)}. - {method}.", page);
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            try
                            {
                                // Passes siteIdToReturnTo so that site can be selected on return;
                                // no toast is shown here.
                                await GoBackToRootOrOverview(siteIdToReturnTo);
                            }
                            catch (Exception exception)
                            {
                                Logger.LogException(exception, $"{nameof(HandleError)}. - {method}.", page);
                            }
                        });
                    }
                    else
                    {
                        // A dialog appears only when the caller supplies a message; the exception
                        // is logged either way.
                        if (message != null)
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                try
                                {
                                    await ShowSimpleDialogMessage(message);
                                }
                                catch (Exception exception)
                                {
                                    Logger.LogException(exception, $"{nameof(HandleError)}. - {method}.", page);
                                }
                            });
                        }

                        // Runs synchronously, so the log entry is written before the queued dialog
                        // is shown.
                        Logger.LogException(ex, $"{nameof(HandleError)}. - {method}.", page);
                    }
                }
                else
                {
                    // A null exception is recorded as an event instead of being logged as an
                    // exception.
                    Logger.LogEvent($"Exception was thrown but value was NULL", $"{nameof(HandleError)}. - {method}.", page);
                }
            }
            catch
            {
                //no -op
            }
        }

        /// <summary>
        ///     To make loading data for the UI neat, we store a cached version, this pushes the new and current appliance
        ///     connection states into the cache
        /// </summary>
        // ReSharper disable once MethodTooLong
        protected static async Task<List<DirectZone>> UpdateConnectionStateOfAppliancesInCacheFromCommandResponse(DirectApplianceCommandResponse commandResponse, bool filterByZoneId = false, Guid zoneId = new Guid())
        {
            // The cache key is "Zones" followed by the site id. Catch replaces a missing key or a
            // failed read with an empty list, so the method then writes that empty list back and
            // returns it.
            var zones = await BlobCache.LocalMachine
                .GetObject<List<DirectZone>>($"Zones{commandResponse.SiteId}").Catch(
                    Observable.Return<List<DirectZone>>(new List<DirectZone>()));
            if (zones != null)
            {
                //If filtering by zone only update the appliances in zones on show page, no need to update the rest, and actually we shouldn't as the commands will be fore these only
                List<DirectAppliance> appliances;
                // When filtering, only the matching zone's appliances are updated. If no zone has
                // that id, nothing is changed, but the cache is still rewritten.
                if (filterByZoneId)
                {
                    var specificZone = zones.FirstOrDefault(x => x.Id == zoneId);
                    appliances = specificZone?.DirectAppliances ?? new List<DirectAppliance>();
                }
                else
                {
                    appliances = zones.SelectMany(x => x.DirectAppliances).ToList();
                }
                foreach (var appliance in appliances)
                {
                    try
                    {
                        // An appliance counts as connected only if a result carries its id and
                        // IsException is false. For example, with results A ok and B exception,
                        // appliances A, B and C become true, false and false.
                        var result = commandResponse.DirectApplianceCommandResults.FirstOrDefault(x =>
                            x.ApplianceId == appliance.Id);
                        if (result != null && result.IsException == false)
                        {
                            appliance.IsConnected = true;
                        }
                        else
                        {
                            appliance.IsConnected = false;
                        }
                    }
                    catch
                    {
                        // Any exception while matching marks the appliance disconnected instead of
                        // stopping the loop.
                        appliance.IsConnected = false;
                    }
                }
                // The whole zones list is written back, including zones that were skipped by the
                // filter.
                await BlobCache.LocalMachine.InsertObject($"Zones{commandResponse.SiteId}", zones);
            }

            // Returns every cached zone for the site, not only the filtered one.
            return zones;
        }

        protected static void ShowToastMessage(string message)
        {
            // Every toast uses the same short duration, bottom position and fixed colour.
            DependencyService.Get<IToast>().ShowToast(message, ToastDuration.Short, "#D7324F", ToastLocation.Bottom);
        }

        protected async Task GoBackToRootOrOverview(Guid siteIdToSelect = new Guid(), bool showApplianceList = false, bool showLoading = true, string toastText = "")
        {
            try
            {
                // The sites page name is always "SitesPageNew", whatever the caller is.
                await ((App)Application.Current).GoBackToRootOrOverview(_dialogs, siteIdToSelect,
                    showApplianceList, showLoading, "SitesPageNew");
                // The default empty text suppresses the toast.
                if (toastText != string.Empty)
                {
                    ShowToastMessage(toastText);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, and the toast is skipped because it comes
                // after the call that failed.
                Logger.LogException(ex, nameof(GoBackToRootOrOverview), typeof(BaseViewModel).ToString());
            }
        }

        protected async Task ShowBottomDialogMessage(DialogMessage message)
        {
            // The whole DialogMessage is handed to the destination page under the
            // "messageToDisplay" key.
            var param = new NavigationParameters {{"messageToDisplay", message}};
            Logger.LogEvent($"Navigating to: DialogMessageNoImage, Dialog message type: {message?.Id}.", nameof(ShowBottomDialogMessage), nameof(BaseViewModel));
            await NavigationService.NavigateAsync("DialogMessageBottom", param);
        }

        protected async Task ShowSimpleDialogMessage(DialogMessage message)
        {
            // Builds a one-button config from the message, so the message must not be null because
            // its properties are read here.
            var commonDialogConfig = new CommonDialogConfig(message.Title, message.Detail, string.Empty, nameof(ShowSimpleDialogMessage))
            {
                Buttons = new List<DialogButton>
                {
                    new DialogButton
                    {
                        ButtonText = message.Button1Text
                    }
                },
                CloseWhenBackgroundIsClicked = message.CloseWhenBackgroundIsClicked
            };
            var param = new NavigationParameters {{"commonDialogConfig", commonDialogConfig}};
            await NavigationService.NavigateAsync("CommonDialog", param);
        }

        private void SubscribeToMessageCenterMessages()
        {
            try
            {
                if (!_subscribedToMessages)
                {
                    // The handler ignores the message content and re-reads the stored preference
                    // each time a message arrives.
                    MessagingCenter.Subscribe<ShowHideEnvironmentMessage>(this,
                        "ShowHideEnvironmentMessage", ShowHideEnvironmentOverlay);
                    _subscribedToMessages = true;
                }
            }
            catch
            {
                //no -op
            }
        }

        private void UnsubscribeFromMessageCenterMessages()
        {
            try
            {
                if (_subscribedToMessages)
                {
                    MessagingCenter.Unsubscribe<ShowHideEnvironmentMessage>(this,
                        "ShowHideEnvironmentMessage");
                    _subscribedToMessages = false;
                }
            }
            catch
            {
                //no -op
            }
        }

        private void ShowHideEnvironmentOverlay(ShowHideEnvironmentMessage sender)
        {
            try
            {
                // Defaults to showing the overlay when the preference has never been stored.
                EnvironmentVisible =
                    Preferences.Get("ShowEnvironmentOverlay", true);
            }
            catch (Exception exception)
            {
                Logger.LogException(exception, nameof(ShowHideEnvironmentOverlay), typeof(BaseViewModel).ToString());
            }
        }
    }
}
