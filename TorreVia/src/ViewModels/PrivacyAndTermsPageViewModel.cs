/*
 * Backs a settings page for legal documents and account options. Its commands open fixed policy
 * web pages in the system browser, push the marketing and logging preference pages, and start
 * account deletion. Deletion takes two steps: DeleteAccountCommand only navigates to a
 * confirmation dialog, and only when this page is later navigated to with a "deleteAccountDialog"
 * parameter of "Button2" does OnNavigatedTo call DeleteAccount. DeleteAccount checks connectivity,
 * calls the API under a loading overlay and, for an accepted result, calls SignOut. Every command
 * checks and sets the inherited CanNavigate flag, so taps made while one action is in progress are
 * ignored.
 */
#region

using Acr.UserDialogs;
using TorreVia.Common.Constants;
using TorreVia.Interfaces;
using TorreVia.Resx;
using MobileControls.Common;
using MobileControls.Common.DependancyService;
using MobileControls.Common.Utils;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

#endregion

namespace TorreVia.ViewModels
{
    public class PrivacyAndTermsPageViewModel : BaseViewModel
    {
        private readonly IApiService _apiService;
        /// <summary>
        /// Holds the error text that HandleError shows when account deletion fails.
        /// </summary>
        private readonly DialogMessages _dialogMessages;

        private ICommand _navigateBackToSettingsCommand;
        private ICommand _privacyCommand;
        private ICommand _deleteAccountCommand;
        private ICommand _termsAndConditionsCommand;
        private ICommand _cookieCommand;
        private ICommand _marketingCommand;
        private ICommand _loggingCommand;

        /// <summary>
        /// All seven commands are created here once. The setters below raise change notifications
        /// only if a different instance is assigned later.
        /// </summary>
        public PrivacyAndTermsPageViewModel(INavigationService navigationService, IApiService apiService, DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;

            NavigateBackToSettingsCommand = new Command(BackToSettingsPage);
            PrivacyCommand = new Command(ExecutePrivacyCommand);
            TermsAndConditionsCommand = new Command(ExecuteTermsAndConditions);
            CookieCommand = new Command(ExecuteCookieCommand);
            MarketingCommand = new Command(ExecuteMarketingCommand);
            DeleteAccountCommand = new Command(ExecuteDeleteAccountCommand);
            LoggingCommand = new Command(ExecuteLoggingCommand);
        }

        public ICommand NavigateBackToSettingsCommand
        {
            get => _navigateBackToSettingsCommand;
            set
            {
                // Returning early on an equal value avoids a redundant PropertyChanged
                // notification. The other command setters follow the same pattern.
                if (Equals(_navigateBackToSettingsCommand, value))
                    return;

                _navigateBackToSettingsCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand PrivacyCommand
        {
            get => _privacyCommand;
            set
            {
                if (Equals(_privacyCommand, value))
                    return;

                _privacyCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand DeleteAccountCommand
        {
            get => _deleteAccountCommand;
            set
            {
                if (Equals(_deleteAccountCommand, value))
                    return;

                _deleteAccountCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand TermsAndConditionsCommand
        {
            get => _termsAndConditionsCommand;
            set
            {
                if (Equals(_termsAndConditionsCommand, value))
                    return;

                _termsAndConditionsCommand = value;
                OnPropertyChanged();
            }
        }


        public ICommand CookieCommand
        {
            get => _cookieCommand;
            set
            {
                if (Equals(_cookieCommand, value))
                    return;

                _cookieCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand MarketingCommand
        {
            get => _marketingCommand;
            set
            {
                if (Equals(_marketingCommand, value))
                    return;

                _marketingCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand LoggingCommand
        {
            get => _loggingCommand;
            set
            {
                if (Equals(_loggingCommand, value))
                    return;

                _loggingCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Rebuilt on every read from the device's local clock, so the four-digit year is always
        /// the current one. Nothing in this class raises PropertyChanged for it, so a bound label
        /// keeps the text it read when the binding was made.
        /// </summary>
        public string CopyrightInfo => $"©{DateTime.Now.ToString("yyyy")} {LanguageResources.CopyrightInfoRightsReserved}";

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                // A missing parameter, or any value other than "Button2", leaves the account
                // untouched.
                if (parameters.ContainsKey("deleteAccountDialog"))
                {
                    var dialogMessage = parameters.GetValue<string>("deleteAccountDialog");
                    if (dialogMessage == "Button2")
                    {
                        await DeleteAccount();
                    }
                }
            }
            catch (Exception e)
            {
                // Failures inside DeleteAccount are handled there. This catch logs anything else,
                // because an exception escaping an async void override would not reach any caller.
                Logger.LogException(e);
            }
        }

        public void SignOut()
        {
            Logger.LogEvent("Executing SignOut.");
            try
            {
                // The work is queued on the main thread, so SignOut returns before sign-out has
                // finished. This catch therefore only covers the queuing call, not errors raised
                // inside the lambda.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The using block closes the overlay once SignOutUser completes, including
                    // when it throws.
                    using (_dialogs.Loading(LanguageResources.SigningOut, maskType: MaskType.Black)) //Show loading Dialog
                    {
                        // Requires Application.Current to be an App instance, since the 'as' cast
                        // is dereferenced directly.
                        await (Application.Current as App).SignOutUser();
                    }
                    Logger.LogEvent("Successfully signed out user");
                });
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        #region Private Helpers

        private async void BackToSettingsPage(object obj)
        {
            Logger.LogEvent($"User has pressed the back to settings button. Navigating back from {nameof(PrivacyAndTermsPageViewModel)}.");
            // While CanNavigate is false another action is running, so this tap is dropped rather
            // than queued. The finally block restores the flag even if navigation throws.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await NavigationService.GoBackAsync();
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

        private void ExecutePrivacyCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the privacy policy button. Launching PrivacyUrl in browser.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The returned task is discarded, so CanNavigate is restored as soon as the
                    // browser launch has been started, not when the browser closes.
                    _ = Xamarin.Essentials.Browser.OpenAsync(new Uri("https://www.vendor.example/legal/en-gb/iot-privacy-policy"));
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

        private void ExecuteTermsAndConditions(object obj)
        {
            Logger.LogEvent($"User has pressed the terms and conditions button. Launching TermsAndConditionsLink in browser.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    _ = Xamarin.Essentials.Browser.OpenAsync(new Uri("https://www.vendor.example/legal/en-gb/iot-terms-conditions"));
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


        private void ExecuteCookieCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the cookie policy button. Launching CookieUrl in browser.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    _ = Xamarin.Essentials.Browser.OpenAsync(new Uri("https://www.vendor.example/legal/en-gb/iot-cookie-policy"));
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

        private async void ExecuteMarketingCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the marketing preferences button. Opening marketing page.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await NavigationService.NavigateAsync("MarketingPreferencesPage");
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

        private async void ExecuteLoggingCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the logging preferences button. Opening logging page.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await NavigationService.NavigateAsync("LoggingPreferencesPage");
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


        private async void ExecuteDeleteAccountCommand(object obj)
        {
            Logger.LogEvent("User has pressed the delete account button");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Opens only the confirmation dialog. The deletion itself runs from
                    // OnNavigatedTo once this page receives the "deleteAccountDialog" parameter.
                    await NavigationService.NavigateAsync("DialogDeleteAccount");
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

        private async Task DeleteAccount()
        {
            try
            {
                // Check for internet connection
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    DependencyService.Get<IToast>().ShowToast(LanguageResources.NoInternetTitle, ToastDuration.Long, "#D7324F", ToastLocation.Bottom);
                    return;
                }

                // Disposing the overlay at the end of the using block hides it whether the API
                // call returns or throws, so it is gone before HandleError runs in the catch.
                using (_dialogs.Loading(LanguageResources.Deleting, maskType: MaskType.Black))
                {
                    Logger.LogEvent("Calling API delete account for user");
                    var result = await _apiService.DeleteAccount();
                    Logger.LogEvent($"Successfully returned from API. Result: {result}.");
                    // Results 0 and 2 both sign out. For example, 2 falls through into case 0's
                    // body and calls SignOut. Result 1 throws, so the catch shows the deletion
                    // error. Any other value matches no case, leaving the user signed in with no
                    // message.
                    switch (result)
                    {
                        case 0: //Success
                        case 2: //Record not found in B2C DirectoryExtension_RalbenorAccount
                            // Because SignOut only queues its work, this overlay closes
                            // immediately after the call, and the signing-out overlay then appears
                            // on the main thread.
                            SignOut();
                            break;
                        case 1: //Could not delete B2C record
                            throw new ResultOutOfRangeException("Could not delete B2C record");
                    }
                }
            }
            catch (Exception ex)
            {
                // Connectivity checks, API exceptions and the result-1 exception all end here.
                // They are reported with the method and class names and the configured deletion
                // error message.
                HandleError(ex, nameof(DeleteAccount), nameof(PrivacyAndTermsPageViewModel), _dialogMessages.DeleteAccount_Error);
            }
        }

        #endregion
    }
}
