/*
 * Backs the settings screen. It shows the cached user's name, email and initials with an
 * unread-notification badge, and exposes commands that open other pages, the help site, a sign-out
 * confirmation, and identity-provider flows for changing the password or phone number. User
 * details load once in Initialize, which marks the navigation parameters so OnNavigatedTo does not
 * load them again. OnNavigatedTo also subscribes to unread-count messages and OnNavigatedFrom
 * unsubscribes, so the badge follows live counts only while the page is current. Each command
 * handler, directly or through the method it calls, checks and clears the CanNavigate flag before
 * its work and restores it in a finally block, so a second tap during a pending action is ignored.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using TorreVia.Common.Constants;
using TorreVia.Common.DependancyService;
using TorreVia.Common.Utils;
using TorreVia.Configuration;
using TorreVia.Interfaces;
using TorreVia.Resx;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Newtonsoft.Json;
using Prism.Common;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    public class SettingsPageViewModel : BaseViewModel
    {
        #region Fields

        private readonly IApiService _apiService;
        private readonly IAuthenticationService _authenticationService;
        private readonly DialogMessages _dialogMessages;
        bool _isMobileUser;
        /// <summary>
        /// True from SubscribeToMessages until UnsubscribeFromMessageCenterMessages. Both methods
        /// check it, so repeated calls neither add a second MessagingCenter handler nor unsubscribe
        /// twice.
        /// </summary>
        bool _isSubscribedToMessages = false;
        /// <summary>
        /// Starts empty so HasNewNotifications is false until a count above zero arrives.
        /// </summary>
        string _newNotifications = string.Empty;
        string _usersEmail;
        string _usersInitials;
        string _usersName;
        /// <summary>
        /// Read once, when the view model is created. Social-login accounts hide the
        /// forgot-password option and all others show it. A later change to the app's flag is not
        /// seen unless ShowForgotPassword is set.
        /// </summary>
        bool _showForgotPassword = !((App)Application.Current).AccountIsSocialLogin;
        ICommand _signOutCommand;
        ICommand _editProfileCommand;
        ICommand _changePasswordCommand;
        ICommand _changeCountryCommand;
        ICommand _navigateToNotificationsCommand;
        ICommand _navigateToUsersCommand;
        ICommand _navigateToInfoCommand;
        ICommand _navigateToHelpCommand;
        ICommand _navigateToPrivacyAndTermsCommand;
        ICommand _navigateToVoiceSetupCommand;
        ICommand _changePhoneNumber;

        #endregion

        #region Constructors

        public SettingsPageViewModel(INavigationService navigationService, IApiService apiService,DialogMessages dialogMessages, IConfiguration configuration, IAuthenticationService authenticationService) 
            : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;
            _authenticationService = authenticationService;
            // Each command wraps a handler that ignores its parameter. None supplies a CanExecute,
            // so bound buttons stay enabled and the CanNavigate check inside each handler is what
            // blocks repeat taps.
            SignOutCommand = new Command(ExecuteSignOutCommand);
            EditProfileCommand = new Command(ExecuteEditProfileCommand);
            ChangePasswordCommand = new Command(ExecuteChangePasswordCommand);
            ChangeCountryCommand = new Command(ExecuteChangeCountryCommand);
            NavigateToNotificationsCommand = new Command(LaunchNotificationsPage);
            NavigateToUsersCommand = new Command(LaunchUsersPage);
            NavigateToInfoCommand = new Command(LaunchInfoPage);
            NavigateToHelpCommand = new Command(LaunchHelpPage);
            PrivacyAndTermsCommand = new Command(LaunchPrivacy);
            ChangePhoneNumber = new Command(ExecuteChangePhoneNumber);
            NavigateToVoiceSetupCommand = new Command(ExecuteNavigateToVoiceSetupCommand);

            // Environment comes from configuration. EnvironmentVisible comes from a stored
            // preference that reads as true when no value has been saved.
            Environment = configuration.EnvironmentOverlay;
            EnvironmentVisible = Preferences.Get("ShowEnvironmentOverlay", true);
        }

        /// <summary>
        /// Each command property setter skips the change notification when the same command
        /// instance is assigned again. The constructor is the only place in this class that assigns
        /// them.
        /// </summary>
        public ICommand SignOutCommand
        {
            get => _signOutCommand;
            set
            {
                if (Equals(_signOutCommand, value)) return;
                _signOutCommand = value;
                OnPropertyChanged(nameof(SignOutCommand));
            }
        }
        public ICommand EditProfileCommand
        {
            get => _editProfileCommand;
            set
            {
                if (Equals(_editProfileCommand, value)) return;
                _editProfileCommand = value;
                OnPropertyChanged(nameof(EditProfileCommand));
            }
        }
        public ICommand ChangePasswordCommand
        {
            get => _changePasswordCommand;
            set
            {
                if (Equals(_changePasswordCommand, value)) return;
                _changePasswordCommand = value;
                OnPropertyChanged(nameof(ChangePasswordCommand));
            }
        }
        public ICommand ChangeCountryCommand
        {
            get => _changeCountryCommand;
            set
            {
                if (Equals(_changeCountryCommand, value)) return;
                _changeCountryCommand = value;
                OnPropertyChanged(nameof(ChangeCountryCommand));
            }
        }
        public ICommand NavigateToNotificationsCommand
        {
            get => _navigateToNotificationsCommand;
            set
            {
                if (Equals(_navigateToNotificationsCommand, value)) return;
                _navigateToNotificationsCommand = value;
                OnPropertyChanged(nameof(NavigateToNotificationsCommand));
            }
        }
        public ICommand NavigateToUsersCommand
        {
            get => _navigateToUsersCommand;
            set
            {
                if (Equals(_navigateToUsersCommand, value)) return;
                _navigateToUsersCommand = value;
                OnPropertyChanged(nameof(NavigateToUsersCommand));
            }
        }
        public ICommand NavigateToInfoCommand
        {
            get => _navigateToInfoCommand;
            set
            {
                if (Equals(_navigateToInfoCommand, value)) return;
                _navigateToInfoCommand = value;
                OnPropertyChanged(nameof(NavigateToInfoCommand));
            }
        }
        public ICommand NavigateToHelpCommand
        {
            get => _navigateToHelpCommand;
            set
            {
                if (Equals(_navigateToHelpCommand, value)) return;
                _navigateToHelpCommand = value;
                OnPropertyChanged(nameof(NavigateToHelpCommand));
            }
        }
        public ICommand PrivacyAndTermsCommand
        {
            get => _navigateToPrivacyAndTermsCommand;
            set
            {
                if (Equals(_navigateToPrivacyAndTermsCommand, value)) return;
                _navigateToPrivacyAndTermsCommand = value;
                OnPropertyChanged(nameof(PrivacyAndTermsCommand));
            }
        }
        public ICommand NavigateToVoiceSetupCommand
        {
            get => _navigateToVoiceSetupCommand;
            set
            {
                if (Equals(_navigateToVoiceSetupCommand, value)) return;
                _navigateToVoiceSetupCommand = value;
                OnPropertyChanged(nameof(NavigateToVoiceSetupCommand));
            }
        }
        public ICommand ChangePhoneNumber
        {
            get => _changePhoneNumber;
            set
            {
                if (Equals(_changePhoneNumber, value)) return;
                _changePhoneNumber = value;
                OnPropertyChanged(nameof(ChangePhoneNumber));
            }
        }

        #endregion


        #region INotifyActionless

        /// <summary>
        /// The user-detail setters compare ordinally before calling SetProperty, so only a real
        /// text change raises a notification. Null and empty count as different values.
        /// </summary>
        public string UsersName
        {
            get
            {
                return _usersName;
            }

            set
            {
                if (string.Equals(_usersName, value, StringComparison.Ordinal)) return;
                SetProperty(ref _usersName, value);
            }
        }

        public string UsersEmail
        {
            get
            {
                return _usersEmail;
            }

            set
            {
                if (string.Equals(_usersEmail, value, StringComparison.Ordinal)) return;
                SetProperty(ref _usersEmail, value);
            }
        }

        public string UsersInitials
        {
            get
            {
                return _usersInitials;
            }

            set
            {
                if (string.Equals(_usersInitials, value, StringComparison.Ordinal)) return;
                SetProperty(ref _usersInitials, value);
            }
        }

        public string NewNotifications
        {
            get
            {
                return _newNotifications;
            }

            set
            {
                if (string.Equals(_newNotifications, value, StringComparison.Ordinal)) return;
                SetProperty(ref _newNotifications, value);
                // HasNewNotifications has no setter of its own, so it is raised here. Without
                // this, a binding to it would not refresh when the count text changes.
                RaisePropertyChanged(nameof(HasNewNotifications));
            }
        }

        /// <summary>
        /// For example, 3 unread gives text made of "3 " followed by the localized suffix, and this
        /// is true. A count of 0 gives an empty string, and this is false.
        /// </summary>
        public bool HasNewNotifications => !string.IsNullOrEmpty(NewNotifications);

        public bool IsMobileUser
        {
            get => _isMobileUser;
            set
            {
                if (_isMobileUser == value) return;
                SetProperty(ref _isMobileUser, value);
            }
        }

        public bool ShowForgotPassword
        {
            get => _showForgotPassword;
            set
            {
                if (_showForgotPassword == value) return;
                SetProperty(ref _showForgotPassword, value);
            }
        }


        #endregion

        #region INavigationAware Impl
        
        /// <summary>
        /// Loads the cached user and the stored unread count for this page instance. Any exception,
        /// including one from the cache lookup, is caught and logged here, because an async void
        /// method has no caller that could observe it.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                IsMobileUser = ((App) Application.Current).IsMobileUser;

                var user = await Authentication.GetUserFromCache();

                UsersName = user.FirstName;
                UsersEmail = user.EmailAddress;
                // Initials are the first character of each name; for example, first name Ana and
                // last name Ruiz give "AR". A null or empty name throws at this point. The catch
                // logs it, and the mark below is not added, so OnNavigatedTo runs the load again.
                UsersInitials = user.FirstName.Substring(0, 1) + user.LastName.Substring(0, 1);

                // The stored count reads as 0 when none has been saved, which leaves the badge
                // text empty.
                UpdateNotificationBadgeVisibility(new UnreadNotificationCountMessage()
                    { UnreadNotifications = Preferences.Get("UnreadNotifications", default(int)) });

                // OnNavigatedTo looks for this key and skips its own copy of the load when the key
                // is present.
                parameters.Add("alreadyLoaded", true);
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                // Subscribing comes before the user load, so count messages are handled even if
                // the load below throws.
                SubscribeToMessages();

                // Repeats the Initialize load when the parameters lack the mark, for example when
                // Initialize threw before adding it.
                if (!parameters.ContainsKey("alreadyLoaded"))
                {
                    var user = await Authentication.GetUserFromCache();

                    UsersName = user.FirstName;
                    UsersEmail = user.EmailAddress;
                    UsersInitials = user.FirstName.Substring(0, 1) + user.LastName.Substring(0, 1);

                    UpdateNotificationBadgeVisibility(new UnreadNotificationCountMessage()
                        {UnreadNotifications = Preferences.Get("UnreadNotifications", default(int))});
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);

            // Pairs with the subscription made in OnNavigatedTo. A page covered by another page
            // stops reacting to count messages, and it subscribes again when it is shown.
            UnsubscribeFromMessageCenterMessages();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Called from the sign-out button of the confirm dialog. The work is posted to the main
        /// thread. There, a black-masked loading indicator is shown while the app signs the user
        /// out, and it closes when the using block ends. The surrounding try covers only the
        /// posting of that work.
        /// </summary>
        public void SignOut()
        {
            Logger.LogEvent("Executing SignOut.");
            try
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    using (_dialogs.Loading(LanguageResources.SigningOut, null, null, true, MaskType.Black))
                    {
                        await ((App) Application.Current).SignOutUser();
                    }

                    Logger.LogEvent("Successfully signed out user");
                });
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }
        public async void LaunchPrivacy(object obj)
        {
            Logger.LogEvent("User has pressed the privacy page button");

            if (CanNavigate)
            {
                // Cleared before the await, so a second tap while the page is still loading does
                // nothing. The finally block restores it whether or not the navigation throws.
                CanNavigate = false;

                try
                {

                    await NavigationService.NavigateAsync("PrivacyAndTermsPage");
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
        
        private void SubscribeToMessages()
        {
            Logger.LogEvent("Executing SubscribeToMessages.");
            try
            {
                // Without this check, repeated OnNavigatedTo calls would add further handlers and
                // each message would be applied more than once.
                if (!_isSubscribedToMessages)
                {
                    // MessagingCenter passes the message object itself as the sender, so the
                    // handler receives the unread count directly. Senders must use the type's name
                    // as the message string for it to arrive here.
                    MessagingCenter.Subscribe<UnreadNotificationCountMessage>(this,
                        nameof(UnreadNotificationCountMessage),
                        UpdateNotificationBadgeVisibility);

                    _isSubscribedToMessages = true;
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        private void UnsubscribeFromMessageCenterMessages()
        {
            Logger.LogEvent("Executing UnsubscribeFromMessageCenterMessages.");
            try
            {
                if (_isSubscribedToMessages)
                {
                    MessagingCenter.Unsubscribe<UnreadNotificationCountMessage>(this,
                        nameof(UnreadNotificationCountMessage));

                    _isSubscribedToMessages = false;
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }
        
        /// <summary>
        /// Receives both the count read from preferences and live messages. The property write is
        /// posted to the main thread, so the bound badge text changes on the UI thread whichever
        /// thread sent the message.
        /// </summary>
        void UpdateNotificationBadgeVisibility(UnreadNotificationCountMessage sender)
        {
            Logger.LogEvent($"Executing {nameof(UpdateNotificationBadgeVisibility)}.  Number of new notifications: {sender?.UnreadNotifications}");
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    NewNotifications = sender.UnreadNotifications > 0 ? $"{sender.UnreadNotifications} {LanguageResources.NewNotifications}" : string.Empty;
                });
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }
        /// <summary>
        /// Asks for confirmation through the shared dialog page instead of signing out at once. The
        /// dialog gets its title, message, tag and buttons through the commonDialogConfig
        /// parameter.
        /// </summary>
        private async void ExecuteSignOutCommand(object obj)
        {
            Logger.LogEvent("User has pressed the sign out button");

            if (CanNavigate)
            {
                try
                {
                    CanNavigate = false;

                    var config = new CommonDialogConfig(LanguageResources.SignOutTitle, LanguageResources.SignOutMessage, string.Empty,
                        nameof(ExecuteSignOutCommand));

                    // Cancel has no action. The bold sign-out button calls SignOut, which only
                    // schedules its work and returns at once, so the action hands back an already
                    // completed task.
                    var buttons = new List<DialogButton>
                    {
                        new DialogButton {ButtonText = LanguageResources.Cancel},
                        new DialogButton {ButtonText = LanguageResources.SignOut, IsBold = true, TextColor = Color.FromHex("#72246C"), ButtonAction = () =>
                        {
                            SignOut();

                            return Task.CompletedTask;
                        }},
                    };

                    config.Buttons = buttons;

                    var param = new NavigationParameters {{"commonDialogConfig", config}};

                    await NavigationService.NavigateAsync("CommonDialog", param);
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                }
                finally
                {
                    // Restored once NavigateAsync returns, whatever the user later picks in the
                    // dialog.
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteEditProfileCommand(object obj)
        {
            Logger.LogEvent("User has pressed the edit profile button");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    await NavigationService.NavigateAsync("EditProfilePage");
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
        
        private async void ExecuteChangeCountryCommand(object obj)
        {
            Logger.LogEvent("User has pressed the change country button");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Stays null when no country is cached. The picker then opens with no
                    // preselected country and no mode parameter.
                    NavigationParameters param = null;
                    var currentCountry = await Authentication.GetUserCountryFromCache();
                    if (currentCountry != null)
                    {
                        param = new NavigationParameters
                        {
                            {"selectedUserCountry", currentCountry},
                            {"mode", ESelectCountryMode.ManualPopupFromSettings}
                        };
                    }
                    
                    await NavigationService.NavigateAsync("CountryPicker", param);
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Runs the identity provider's password reset in the system browser. The status bar is
        /// hidden before the browser opens and shown again in finally, whether the reset succeeds,
        /// fails or is cancelled.
        /// </summary>
        private async void ExecuteChangePasswordCommand(object obj)
        {
            Logger.LogEvent("User has pressed the change password button");
            if (CanNavigate)
            {
                CanNavigate = false;
                
                try
                {
                    // This Ensures the System Browser opens over the Top of the App.
                    DependencyService.Get<IStatusBarStyleManager>().HideStatusBar();
                    
                    await _authenticationService.ResetPasswordAsync();
                }
                catch (SystemBrowserNotAvailableException) // 1.) No System Browser e.g. WebView on Android.
                {
                    // With no system browser available, the user sees an explanatory dialog
                    // instead of a silent failure.
                    Logger.LogEvent("User does not have brower with custom tabs - so popup");
                    await ShowSimpleDialogMessage(_dialogMessages.ErrorLoggingInNoSystemBrowser);
                }
                catch (Exception ex) // 2.) Some other error - not user cancellation.
                {
                    // Cancellation and denied access reported by MSAL are user choices and are not
                    // logged. Any other exception is logged. A non-MSAL exception yields a null
                    // code, which matches neither string, so it is logged too.
                    if ((ex as Microsoft.Identity.Client.MsalException)?.ErrorCode != "authentication_canceled" && (ex as Microsoft.Identity.Client.MsalException)?.ErrorCode != "access_denied")
                        Logger.LogException(ex);
                }
                finally
                {
                    // This restores the Status Bar after the System Browser Closes.
                    DependencyService.Get<IStatusBarStyleManager>().ShowStatusBar();
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Command entry point. The guarded navigation lives in the Task-returning overload below.
        /// </summary>
        private async void LaunchNotificationsPage(object obj)
        {
            Logger.LogEvent("Executing LaunchNotificationsPage.");

            await LaunchNotificationsPage();
        }

        /// <summary>
        /// Clears CanNavigate before the await and restores it in finally, so repeated taps during
        /// navigation are ignored and a failed navigation still re-enables the button.
        /// </summary>
        private async Task LaunchNotificationsPage()
        {
            Logger.LogEvent("User has pressed the notifications button");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var param = new NavigationParameters {{"loadNotifications", true}};

                    await NavigationService.NavigateAsync("NotificationsPage", param);
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Same guarded pattern as the other handlers; the users page receives loadUsers set to
        /// true.
        /// </summary>
        private async void LaunchUsersPage(object obj)
        {
            Logger.LogEvent("User has pressed the users button");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var usersparam = new NavigationParameters {{"loadUsers", true}};

                    await NavigationService.NavigateAsync("UsersPage", usersparam);
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void LaunchInfoPage(object obj)
        {
            Logger.LogEvent("User has pressed the info page button");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    await NavigationService.NavigateAsync("InfoPage");
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
        private async void ExecuteNavigateToVoiceSetupCommand(object obj)
        {
            Logger.LogEvent("User has pressed the voice setup button");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    await NavigationService.NavigateAsync("VoiceSetupLanding");
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Unlike the other handlers, this one is synchronous. The browser call is only started, so
        /// CanNavigate is reset straight away rather than after the site opens.
        /// </summary>
        private void LaunchHelpPage(object obj)
        {
            Logger.LogEvent("User has pressed the help page button. Launching FAQUrl in browser.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    try
                    {
                        Browser.OpenAsync(new Uri("https://www.help-portal.example"));
                    }
                    catch (Exception e)
                    {
                        Logger.LogException(e);
                    }

                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
        /// <summary>
        /// Guards the phone-number reset with CanNavigate. The status bar is shown again here as
        /// well as inside OnPhoneNumberReset.
        /// </summary>
        private async void ExecuteChangePhoneNumber(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await OnPhoneNumberReset();
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                }
                finally
                {
                    DependencyService.Get<IStatusBarStyleManager>().ShowStatusBar();
                    CanNavigate = true;
                }
            }
        }
        
        /// <summary>
        /// Resets the phone number with the identity provider, pushes the new number to the API and
        /// then copies the API's value into the cached user. Every failure except user cancellation
        /// is logged here and none is rethrown, so the caller's catch never sees it.
        /// </summary>
        private async Task OnPhoneNumberReset()
        {
            try
            {
                // This Ensures the System Browser opens over the Top of the App.
                DependencyService.Get<IStatusBarStyleManager>().HideStatusBar();
                // The provider's flow returns a user context that holds the newly entered number.
                var userContext =  await _authenticationService.ResetPhoneNumberAsync();

                // A null result from the API leaves the cached user unchanged.
                var databaseContext = await _apiService.UpdatePhoneNumber(userContext.PhoneNumber);

                if (databaseContext != null)
                {
                    Logger.LogEvent("User returned from API", "OnPhoneNumberReset", typeof(SettingsPageViewModel).ToString());
                    var currUser = await Authentication.GetUserFromCache();
                    // The cached number is taken from the API's response, not from the provider's
                    // context.
                    currUser.PhoneNumber = databaseContext.PhoneNumber;
                    // Writes the changed user back, so later cache reads, such as the one in
                    // Initialize, return the new number.
                    await Authentication.UpdateUserInCache(currUser);
                }
            }
            catch (Exception ex)
            {
                // A user cancelling or denying access in the browser is an expected outcome.
                if ((ex as Microsoft.Identity.Client.MsalException)?.ErrorCode != "authentication_canceled" && (ex as Microsoft.Identity.Client.MsalException)?.ErrorCode != "access_denied")
                    Logger.LogException(ex);
            }
            finally
            {
                // This restores the Status Bar after the System Browser Closes.
                DependencyService.Get<IStatusBarStyleManager>().ShowStatusBar();
            }
        }
        #endregion
    }
}
