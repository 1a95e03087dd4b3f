/*
 * Drives the sign-in screen. The sign-in command checks that a country is cached, clears the
 * previous session and runs the interactive sign-in. It then syncs the user with the API and
 * routes by the user's active status and terms acceptance. DoNavigation caches the user and sites,
 * compares the app version with the minimum fetched in UpdateUserInfo, and either forces the
 * update page or registers for notifications, starts background prefetches and opens the main or
 * welcome page. OnNavigatedTo resumes the flow when the country picker or terms step returns, and
 * _logonResult and _minAppVersion carry sign-in state into DoNavigation.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Logger = MobileControls.Common.Utils.Logger;
using TorreVia.Common.Constants;
using TorreVia.Common.Utils;
using TorreVia.Configuration;
using TorreVia.Interfaces;
using TorreVia.Model;
using TorreVia.Resx;
using Microsoft.Identity.Client;
using MobileControls.Common.Utils;
using Prism.Commands;
using Prism.Navigation;
using Akavache;
using Xamarin.Essentials;
using Xamarin.Forms;

using Prism;
using TorreVia.Common.DependancyService;


namespace TorreVia.ViewModels
{
    public class LoginSignupViewModel : BaseViewModel
    {
        public Action LoginComplete;
        private readonly IApiService _apiService;
        private readonly IAuthenticationService _authenticationService;
        private readonly IFeatureTogglesService _featureTogglesService;
        private readonly DialogMessages _dialogMessages;
        /// <summary>
        /// Set by the sign-in command from UpdateUserInfo and read by DoNavigation, also when the
        /// terms step returns later through OnNavigatedTo. SignOut sets it back to null, so
        /// DoNavigation needs a completed sign-in on this same instance first.
        /// </summary>
        private LogonResult _logonResult;
        /// <summary>
        /// Starts null and is set only when the minimum-version call succeeds and parses. A failed
        /// lookup leaves the previous value in place, and a null value skips the update check in
        /// DoNavigation.
        /// </summary>
        private Version _minAppVersion;
        private ICommand _userSignInSignUpCommand;
        private ICommand _needHelpCommand;

        /// <summary>
        /// Wires both commands to their handlers and takes the environment overlay text from
        /// configuration. Overlay visibility comes from a stored preference that defaults to true
        /// when it was never set.
        /// </summary>
        public LoginSignupViewModel(INavigationService navigationService, IApiService apiService, DialogMessages dialogMessages, IConfiguration configuration, IAuthenticationService authenticationService, IFeatureTogglesService featureTogglesService) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;
            _authenticationService = authenticationService;
            _featureTogglesService = featureTogglesService;

            UserSignInSignUpCommand =  new Command(ExecuteUserSignInSignUpCommand);
            NeedHelpCommand =  new Command(ExecuteNeedHelpCommand);

            Environment = configuration.EnvironmentOverlay;
            EnvironmentVisible = Xamarin.Essentials.Preferences.Get("ShowEnvironmentOverlay", true);
        }


        /// <summary>
        /// The setter raises PropertyChanged only when a different instance is assigned, so
        /// reassigning the same command does not notify the view.
        /// </summary>
        public ICommand UserSignInSignUpCommand
        {
            get => _userSignInSignUpCommand;
            set
            {
                if (Equals(_userSignInSignUpCommand, value)) return;
                _userSignInSignUpCommand = value;
                OnPropertyChanged();
            }
        }


        public ICommand NeedHelpCommand
        {
            get => _needHelpCommand;
            set
            {
                if (Equals(_needHelpCommand, value)) return;
                _needHelpCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Handles returns to this page. A non-null selected country is written to the cache, and
        /// sign-in restarts on its own only in AutoPopup mode, which is the mode the sign-in
        /// command uses when no country is cached. A termsResult parameter decides the terms step:
        /// true continues to DoNavigation with the stored _logonResult, false signs the user out.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                if (parameters.ContainsKey("selectedUserCountry") && parameters.GetValue<CountryListItem>("selectedUserCountry") != null)
                {
                    await Authentication.UpdateUserCountryInCache(parameters.GetValue<CountryListItem>("selectedUserCountry"));
                    if (parameters.ContainsKey("mode") && parameters.GetValue<ESelectCountryMode>("mode") == ESelectCountryMode.AutoPopup)
                    {
                        // Passing null is fine because the handler ignores its argument, and it
                        // applies its own CanNavigate guard.
                        ExecuteUserSignInSignUpCommand(null);
                    }

                }

                if (parameters.ContainsKey("termsResult"))
                {
                    if (parameters.GetValue<bool>("termsResult"))
                    {
                        // DoNavigation also sets IsBusy. The catch below clears it if any step
                        // throws.
                        IsBusy = true;
                        PrefetchFeatureToggleData();
                        await DoNavigation();
                    }
                    else
                    {
                        await SignOut();
                    }
                }
            }
            catch (Exception exception)
            {
                // Any failure, including a null _logonResult reaching DoNavigation, is logged and
                // only clears the busy state, so the user stays on this page.
                Logger.LogException(exception, nameof(OnNavigatedTo), nameof(LoginSignupViewModel));
                IsBusy = false;
            }
        }


        /// <summary>
        /// Sends the authentication result to the API to sync the user and get the logon result. It
        /// stores any returned feature toggles through the toggle service, then fetches the minimum
        /// app version. Failures of the sync or the toggle update reach the caller, while the
        /// version lookup is best effort.
        /// </summary>
        public async Task<LogonResult> UpdateUserInfo(AuthenticationResult ar)
        {
            Logger.LogEvent("Executing UpdateUserInfo.", nameof(UpdateUserInfo), nameof(LoginSignupViewModel));

            Logger.LogEvent("Calling Api to login user.", nameof(UpdateUserInfo), nameof(LoginSignupViewModel));
            var logonResult = await _apiService.SyncUserDetails(ar);

            Logger.LogEvent("Login result returned.", nameof(UpdateUserInfo), nameof(LoginSignupViewModel));

            if (logonResult.FeatureToggles != null)
            {
                Logger.LogEvent("Adding feature toggles", nameof(UpdateUserInfo), nameof(LoginSignupViewModel));
                await _featureTogglesService.UpdateWithToggles(logonResult.FeatureToggles);
                Logger.LogEvent("Feature toggles added to local storage successfully.", nameof(UpdateUserInfo), nameof(LoginSignupViewModel));
            }

            try
            {
                // Version needs at least major.minor, for example "2.5" or "2.5.1". A bare "2" or
                // an unparsable string throws, is logged below and leaves _minAppVersion as it
                // was.
                _minAppVersion = new Version(await _apiService.GetMinimumAppVersionByMobileAppName());
            }
            catch (Exception ex)
            {
                Logger.LogEvent("Could not load min app version: " + ex.Message + ".", nameof(UpdateUserInfo), nameof(LoginSignupViewModel));
            }

            return logonResult;
        }

        /// <summary>
        /// Registers only when the cached user has a non-blank Id: it subscribes the App to message
        /// center messages, then asks the platform notification helper to register. Errors are
        /// logged and not rethrown, so the navigation that calls it carries on even if registration
        /// fails.
        /// </summary>
        public async Task RegisterForNotifications()
        {
            Logger.LogEvent("Executing RegisterForNotifications.", nameof(RegisterForNotifications), nameof(LoginSignupViewModel));

            try
            {
                var currentUser = await Authentication.GetUserFromCache();
                if (!string.IsNullOrWhiteSpace(currentUser.Id))
                {
                    (Application.Current as App).SubscribeToMessageCenterMessages();
                    Logger.LogEvent("Calling dependancy service to register for notifications", nameof(RegisterForNotifications), nameof(LoginSignupViewModel));
                    DependencyService.Get<INotificationHelper>().RegisterForPushNotifications();
                }
            }
            catch (Exception exception)
            {
                Logger.LogException(exception, nameof(RegisterForNotifications), nameof(LoginSignupViewModel));
            }
        }

        /// <summary>
        /// Completes sign-in from _logonResult. It caches the user, sets the app's current user id,
        /// caches the sites under the "Sites" key when present, then checks the app version.
        /// Example: an installed 1.4.0 against a minimum of 1.5 compares minor 4 &lt; 5 and opens
        /// the update page, skipping notifications and prefetch. An installed 1.5.0 is not lower,
        /// because "1.5" has no build part, so the user proceeds.
        /// </summary>
        private async Task DoNavigation()
        {
            Logger.LogEvent("Executing DoNavigation.", nameof(DoNavigation), nameof(LoginSignupViewModel));

            IsBusy = true;
            

            await Authentication.UpdateUserInCache(_logonResult.User);

            ((App)Application.Current).CurrentUserId = _logonResult.User?.Id;

            if (_logonResult.Sites != null) await BlobCache.LocalMachine.InsertObject("Sites", _logonResult.Sites);

            if (_minAppVersion != null &&
                new Version(AppInfo.VersionString) < _minAppVersion)
            {
                // The leading slash makes this an absolute navigation that resets the navigation
                // stack, so the login page is not left behind the update page.
                await NavigationService.NavigateAsync("/UpdateAppPage");
            }
            else
            {
                // Signed in, as OnStart marks a cached user: resume runs its checks from now on.
                ((App)Application.Current).IsLoggedIn = true;
                await RegisterForNotifications();
                // Both prefetches start background work and return at once. Their results reach
                // the cache later, and failures there are only logged.
                PrefetchData();
                PrefetchFeatureToggleData();

                var p = new NavigationParameters();
                // The last active site is handed to the main page as the selectedSite parameter.
                p.Add("selectedSite", await (PrismApplicationBase.Current as App).GetLastActiveSite());
                NavigationParameters param = p;

                 // The welcome flag is stored per user id and defaults to true, so each user sees
                 // the welcome page once on this device. It is set to false only after the
                 // navigation to the welcome page has returned.
                 if (Xamarin.Essentials.Preferences.Get($"ShowWelcome{((App) Application.Current).CurrentUserId}", true))
                {
                    Logger.LogEvent("First time user has logged in - show welcome", nameof(DoNavigation), typeof(LoginSignupViewModel).ToString(), "");
                    
                    // The ../ prefix removes this login page before pushing MainPage with
                    // WelcomePage on top, and the sites tab is preselected.
                    await NavigationService.NavigateAsync("../MainPage/WelcomePage?selectedTab=SitesPageNew", param);
                    Xamarin.Essentials.Preferences.Set($"ShowWelcome{((App) Application.Current).CurrentUserId}", false);
                }
                else
                {
                    Logger.LogEvent("Navigating to home page", nameof(DoNavigation), typeof(LoginSignupViewModel).ToString(), "");

                    await NavigationService.NavigateAsync("../MainPage?selectedTab=SitesPageNew", param);
                }
            }
        }

        /// <summary>
        /// Entry point for the sign-in button and for the automatic retry after the country picker.
        /// With no cached country name it opens the picker in AutoPopup mode instead of signing in.
        /// Otherwise it clears the previous session, signs in, syncs through UpdateUserInfo and
        /// rejects the Service role. It then branches on IsActive: 1 goes on to DoNavigation or the
        /// terms dialog, 0 shows the blocked message and signs out, and any other value throws.
        /// </summary>
        private async void ExecuteUserSignInSignUpCommand(object obj)
        {
            Logger.LogEvent("User has pressed the sign in sign up button", nameof(ExecuteUserSignInSignUpCommand), nameof(LoginSignupViewModel));

            // CanNavigate blocks a second tap while sign-in is running. The finally block always
            // releases it and clears IsBusy.
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    //Basic user validation
                    var userContext = await Authentication.GetUserCountryFromCache();
                    
                    if (string.IsNullOrEmpty(userContext?.Name))
                    {
                        userContext = null;
                        var navParams = new NavigationParameters();
                        navParams.Add("mode", ESelectCountryMode.AutoPopup);
                        await NavigationService.NavigateAsync("CountryPicker", navParams);
                    }
                    else
                    {

                        //Logging user in
                        IsBusy = true;

                        await _authenticationService.SignOutAsync(); //Sign out user before they sign in again - causes issues form account switching
                        await BlobCache.LocalMachine.InvalidateAll(); //Clean out local data (also protects against cross accounts)
                        await BlobCache.UserAccount.Invalidate("CurrentUser"); //Invalidate existing users (allows users to switch instances)

                        // The status bar is hidden while the sign-in UI is shown. The finally
                        // block shows it again, so it also comes back when SignInAsync throws.
                        DependencyService.Get<IStatusBarStyleManager>().HideStatusBar();
                        var userContextOutput = await _authenticationService.SignInAsync();
                        DependencyService.Get<IStatusBarStyleManager>().ShowStatusBar();

                        _logonResult = await UpdateUserInfo(userContextOutput.AuthenticationResult);

                        // Service-role accounts are refused by throwing. The
                        // UnauthorizedAccessException handler below turns this into the error
                        // dialog and a sign-out.
                        if (_logonResult.User.UserRole == "Service") throw new UnauthorizedAccessException();

                        switch (_logonResult.User.IsActive)
                        {
                            case 1: // Valid
                                {
                                    Logger.LogEvent($"User status: {nameof(UserStatus.Active)}.", nameof(ExecuteUserSignInSignUpCommand), nameof(LoginSignupViewModel));

                                    if (_logonResult.User.TermsAccepted)
                                    {
                                        await DoNavigation();
                                    }
                                    else
                                    {
                                        // No navigation to the main page happens here. The
                                        // termsResult handling in OnNavigatedTo continues from the
                                        // _logonResult stored above.
                                        await NavigationService.NavigateAsync("DialogMessageTerms");
                                    }
                                    break;
                                }
                            case 0: // Blocked
                                {
                                    Logger.LogEvent($"User status: {nameof(UserStatus.Blocked)}.", nameof(ExecuteUserSignInSignUpCommand), nameof(LoginSignupViewModel));
                                    await ShowSimpleDialogMessage(_dialogMessages.AccountBlocked);
                                    await SignOut();
                                    break;
                                }
                            default:
                                {
                                    Logger.LogEvent("User status: Invalid", nameof(ExecuteUserSignInSignUpCommand), nameof(LoginSignupViewModel));
                                    // Any other value, for example 2, is caught by the general
                                    // Exception handler below, which logs it, shows the login
                                    // error and signs out.
                                    throw new ResultOutOfRangeException($"User status not valid: {_logonResult.User.IsActive}.");
                                }
                        }
                    }

                }
                catch (SystemBrowserNotAvailableException)
                {
                    Logger.LogEvent("User does not have browser with custom tabs - so popup", nameof(ExecuteUserSignInSignUpCommand), nameof(LoginSignupViewModel));

                    await ShowSimpleDialogMessage(_dialogMessages.ErrorLoggingInNoSystemBrowser);
                    await SignOut();
                }
                catch (UnauthorizedAccessException)
                {
                    Logger.LogEvent("SERVICE ENGINEER TRIED TO LOGIN", nameof(ExecuteUserSignInSignUpCommand), nameof(LoginSignupViewModel));
                    await ShowSimpleDialogMessage(_dialogMessages.ErrorLoggingIn);
                    await SignOut();
                }
                catch (Exception ex)
                {
                    // A message containing this error code sends the user into the password reset
                    // flow after a 500 ms pause, with no error dialog and no sign-out.
                    if (ex.Message.Contains("AADB2C90118"))
                    {
                        await Task.Delay(500);
                        await OnPasswordReset();
                    }
                    else if ((ex as MsalException)?.ErrorCode != "authentication_canceled" && (ex as MsalException)?.ErrorCode != "access_denied")
                    {
                        Logger.LogException(ex, nameof(ExecuteUserSignInSignUpCommand), nameof(LoginSignupViewModel));
                        await ShowSimpleDialogMessage(_dialogMessages.ErrorLoggingIn);
                        await SignOut();
                    }
                }
                finally
                {
                    DependencyService.Get<IStatusBarStyleManager>().ShowStatusBar();
                    CanNavigate = true;
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Opens the ContextDialog page with four cancellable options, passing the config object as
        /// the "config" navigation parameter. CanNavigate is released in finally once NavigateAsync
        /// returns. ChangePhoneNumber and ContactUs check the flag again when their items run,
        /// while the country and password items do not.
        /// </summary>
        private async void ExecuteNeedHelpCommand(object obj)
        {
            if (CanNavigate) {
                CanNavigate = false;

                try {
                    ContextDialogConfig dialogConfig = new ContextDialogConfig {
                        Title = LanguageResources.NeedHelp,
                        CanCancel = true,
                        DialogItems = new ObservableCollection<ContextDialogItem> {
                            new ContextDialogItem() {
                                Text = LanguageResources.ChangeCountry,
                                ItemAction = async () => {
                                    // Opened without a mode, so on return OnNavigatedTo only
                                    // updates the cached country and does not restart sign-in.
                                    await NavigationService.NavigateAsync("CountryPicker");
                                }
                            },
                            new ContextDialogItem() {
                                Text = LanguageResources.ChangePhoneNumber,
                                ItemAction = async () => {
                                    await ChangePhoneNumber();
                                }
                            },
                            new ContextDialogItem() {
                                Text = LanguageResources.ForgotPassword,
                                ItemAction = async () => {
                                    await OnPasswordReset();
                                }
                            },

                            new ContextDialogItem() {
                                Text = LanguageResources.ContactSupportContext,
                                IsActionButton = true,
                                ItemAction = async () => {
                                    await ContactUs();
                                }
                            }
                        }
                    };

                    NavigationParameters param = new NavigationParameters {
                        { "config", dialogConfig }
                    };


                    await NavigationService.NavigateAsync("ContextDialog", param);
                }
                catch (Exception ex) {
                    Logger.LogException(ex, nameof(ExecuteNeedHelpCommand), nameof(LoginSignupViewModel));
                }
                finally {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Loads schedules, notifications, site users and predefined zones on a background task and
        /// writes each to the LocalMachine cache under its own key. The steps run in order inside
        /// one try, so a failure skips the remaining ones. It is logged and never reaches the
        /// caller.
        /// </summary>
        private void PrefetchData()
        {
            Logger.LogEvent("Executing PrefetchData.", nameof(PrefetchData), nameof(LoginSignupViewModel));

            Task.Factory.StartNew(async () =>
            {
                try
                {
                    //prefetch site schedules
                    var schedulesForAllSites = await _apiService.GetAllSchedulesForSites();
                    await BlobCache.LocalMachine.InsertObject("Schedules", schedulesForAllSites);

                    //Notifications
                    var notifications = await _apiService.GetNotifications();
                    ((App)Application.Current).UpdateUnreadNotificationBadges(notifications.Count(x => x.IsRead == false));
                    // Unread items, for example 3 of 10 with IsRead false, have already gone to
                    // the badge update. The list is cached newest first by CreatedOn.
                    await BlobCache.LocalMachine.InsertObject("Notifications", notifications.OrderByDescending(item => item.CreatedOn).ToList());

                    //prefetch site users
                    var usersForAllSites = await _apiService.GetAllUsersForSites();
                    await BlobCache.LocalMachine.InsertObject("SiteUsers", usersForAllSites);
                    await BlobCache.LocalMachine.InsertObject("PredefinedZones", await _apiService.GetPredefinedZones());
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(PrefetchData), "LoginSignup");
                }
            });
        }


        /// <summary>
        /// Refreshes feature toggles in the background, then copies the ShowGoogleActions status
        /// into preferences. Active stores true, NotActive leaves any stored value unchanged, and
        /// any other status stores false.
        /// </summary>
        private void PrefetchFeatureToggleData()
        {
            Logger.LogEvent("Executing PrefetchFeatureToggleData", nameof(PrefetchFeatureToggleData), nameof(LoginSignupViewModel));

            Task.Factory.StartNew(async () =>
            {
                try {
                    await _featureTogglesService.RefreshAsync();
                    var toggle = await _featureTogglesService.GetStatusAsync("ShowGoogleActions");

                    if (toggle != EToggleStatus.NotActive) {
                        Xamarin.Essentials.Preferences.Set("ShowGoogleActions", toggle == EToggleStatus.Active);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "PrefetchFeatureToggleData", "LoginSignup");
                }
            });
        }

        /// <summary>
        /// Clears the stored logon result, the busy state and the app's persisted properties. It
        /// then signs out of the authentication service and invalidates the LocalMachine cache and
        /// the CurrentUser entry. All failures are swallowed, so it does not throw from the error
        /// handlers that call it.
        /// </summary>
        private async Task SignOut()
        {
            Logger.LogEvent("Executing SignOut.", nameof(SignOut), nameof(LoginSignupViewModel));

            try
            {
                _logonResult = null;
                IsBusy = false;

                Application.Current.Properties.Clear();
                await Xamarin.Forms.Application.Current.SavePropertiesAsync();

                // The inner try lets the cache invalidation below still run when the service
                // sign-out fails.
                try
                {
                    await _authenticationService.SignOutAsync();
                }
                catch { }

                BlobCache.LocalMachine.InvalidateAll();
                BlobCache.UserAccount.Invalidate("CurrentUser");
            }
            catch { }
        }

        /// <summary>
        /// Runs the password reset flow with the status bar hidden. When no system browser is
        /// available it shows a dialog, and other failures are ignored. The finally block restores
        /// the status bar and clears IsBusy.
        /// </summary>
        private async Task OnPasswordReset()
        {
            Logger.LogEvent("Executing OnPasswordReset.", nameof(OnPasswordReset), nameof(LoginSignupViewModel));

            try
            {
                DependencyService.Get<IStatusBarStyleManager>().HideStatusBar();
                await _authenticationService.ResetPasswordAsync();
            }
            catch (SystemBrowserNotAvailableException)
            {
                Logger.LogEvent("User does not have brower with custom tabs - so popup", "OnPasswordReset", nameof(LoginSignupViewModel));

                await ShowSimpleDialogMessage(_dialogMessages.ErrorLoggingInNoSystemBrowser);
            }
            catch { }
            finally
            {
                DependencyService.Get<IStatusBarStyleManager>().ShowStatusBar();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Follows the same pattern for the phone number reset, ignoring every failure and always
        /// restoring the status bar and busy state.
        /// </summary>
        private async Task OnPhoneNumberReset()
        {
            try
            {
                DependencyService.Get<IStatusBarStyleManager>().HideStatusBar();
                await _authenticationService.ResetPhoneNumberAsync();
            }
            catch { }
            finally
            {
                DependencyService.Get<IStatusBarStyleManager>().ShowStatusBar();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Wraps OnPasswordReset in the CanNavigate guard, so a call while another action holds the
        /// flag does nothing.
        /// </summary>
        private async void ForgotPassword()
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    await OnPasswordReset();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ForgotPassword), nameof(LoginSignupViewModel));
                }
                finally
                {
                    DependencyService.Get<IStatusBarStyleManager>().ShowStatusBar();
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Wraps OnPhoneNumberReset in the CanNavigate guard. Because that method catches its own
        /// errors, the catch here only logs what might still escape.
        /// </summary>
        private async Task ChangePhoneNumber()
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    await OnPhoneNumberReset();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ChangePhoneNumber), nameof(LoginSignupViewModel));
                }
                finally
                {
                    DependencyService.Get<IStatusBarStyleManager>().ShowStatusBar();
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Opens the support site in the system browser under the CanNavigate guard. A failure to
        /// open it is only logged.
        /// </summary>
        private async Task ContactUs()
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    Logger.LogEvent("User selected contact us button", nameof(ContactUs), typeof(LoginSignupViewModel).ToString(), "");
                    await Browser.OpenAsync("https://www.support-portal.example");
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ContactUs), nameof(LoginSignupViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
