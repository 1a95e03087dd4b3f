/*
 * Backs a terms-and-conditions dialog whose view binds to five commands. Two of them close the
 * dialog and tell the previous page whether the terms were accepted, and three open policy pages
 * in the system browser. Accepting starts the API call in the background and goes back at once
 * without waiting for it. Every handler uses the inherited CanNavigate flag the same way: it
 * clears the flag before acting and restores it in a finally block, so a second tap that arrives
 * while a handler is still awaiting navigation does nothing.
 */
using TorreVia.Common;
using TorreVia.Common.Constants;
using TorreVia.Interfaces;
using TorreVia.Model;
using TorreVia.Services;
using MobileControls.Common.Utils;
using Prism.Common;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    /// <summary>
    /// This ViewModel is used for the Terms and Conditions Dialog
    /// </summary>
    public class DialogMessageTermsViewModel : BaseViewModel
    {
        /// <summary>
        /// Used only by the accept handler, which calls it from a background task rather than on
        /// the navigation path.
        /// </summary>
        private readonly IApiService _apiService;
        private ICommand _acceptButtonCommand;
        private ICommand _cancelButtonCommand;
        private ICommand _privacyPolicyCommand;
        private ICommand _cookiePolicyCommand;
        private ICommand _termsAndConditionsCommand;

        public DialogMessageTermsViewModel(INavigationService navigationService, IApiService apiService) : base(navigationService)
        {
            _apiService = apiService;

            // Each command is created once here. The view binds to the properties, so the setters'
            // change notification matters only if a command is replaced later.
            AcceptButtonCommand = new Command(ExecuteAcceptButtonCommand);
            CancelButtonCommand = new Command(ExecuteCancelButtonCommand);
            PrivacyPolicyCommand = new Command(ExecutePrivacyPolicyCommand);
            CookiePolicyCommand = new Command(ExecuteCookiePolicyCommand);
            TermsAndConditionsCommand = new Command(ExecuteTermsAndConditionsCommand);
        }

        #region Public Properties and Commands

        /// <summary>
        /// Command to be executed when the Accept button is pressed
        /// </summary>
        public ICommand AcceptButtonCommand
        {
            get { return _acceptButtonCommand; }
            set
            {
                // Assigning the same command again returns early, so bindings are not notified
                // when nothing has changed.
                if (Equals(_acceptButtonCommand, value))
                    return;

                _acceptButtonCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Command to be executed when the Cancel button is pressed
        /// </summary>
        public ICommand CancelButtonCommand
        {
            get { return _cancelButtonCommand; }
            set
            {
                if (Equals(_cancelButtonCommand, value))
                    return;

                _cancelButtonCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Command to be executed when the Privacy Policy button is pressed
        /// </summary>
        public ICommand PrivacyPolicyCommand
        {
            get { return _privacyPolicyCommand; }
            set
            {
                if (Equals(_privacyPolicyCommand, value))
                    return;

                _privacyPolicyCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Command to be executed when the Cookie Policy button is pressed
        /// </summary>
        public ICommand CookiePolicyCommand
        {
            get { return _cookiePolicyCommand; }
            set
            {
                if (Equals(_cookiePolicyCommand, value))
                    return;

                _cookiePolicyCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Command to be executed when the Terms and Conditions button is pressed
        /// </summary>
        public ICommand TermsAndConditionsCommand
        {
            get { return _termsAndConditionsCommand; }
            set
            {
                if (Equals(_termsAndConditionsCommand, value))
                    return;

                _termsAndConditionsCommand = value;
                OnPropertyChanged();
            }
        }
        #endregion

        /// <summary>
        /// Reports acceptance to the previous page under "termsResult" = true. Recording the
        /// acceptance with the API happens separately and is not awaited.
        /// </summary>
        private async void ExecuteAcceptButtonCommand(object obj)
        {
            if (CanNavigate == true)
            {
                // Cleared before the await, so a second tap during GoBackAsync fails the check
                // above and is ignored until the finally block runs.
                CanNavigate = false;

                try
                {
                    // The returned task is discarded on purpose, so navigation does not wait for
                    // the API. A slow or failing call therefore never keeps the dialog open.
                    _ = Task.Factory.StartNew(async () =>
                    {
                        // Call back to the API to accept the terms and conditions in the background
                        try
                        {
                            Logger.LogEvent(@"Calling API to accept terms and conditions");
                            await _apiService.AcceptTermsAndConditions();
                            Logger.LogEvent(@"Returned from API successfully");
                        }
                        catch (Exception ex)
                        {
                            // Failures are only logged. The dialog has already returned true by
                            // then, and the API call is not retried here.
                            Logger.LogException(ex);
                        }
                    });

                    // The previous page reads this key to learn the outcome. Cancel sends the same
                    // key with false.
                    var param = new NavigationParameters
                    {
                        { "termsResult", true }
                    };

                    // Navigate away with the result
                    await NavigationService.GoBackAsync(param);
                }
                finally
                {
                    // Restored even if GoBackAsync throws, so the buttons do not stay locked.
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Declining sends "termsResult" = false and does not contact the API.
        /// </summary>
        private async void ExecuteCancelButtonCommand(object obj)
        {
            Logger.LogEvent(@"User has pressed the cancel button");

            // The cancel press is logged before this check, so a tap ignored by the guard still
            // shows up in the log.
            if (CanNavigate == true)
            {
                CanNavigate = false;

                try
                {
                    var param = new NavigationParameters
                    {
                        { "termsResult", false }
                    };

                    // Navigate away with the result
                    await NavigationService.GoBackAsync(param);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Opens the privacy policy page. It does not navigate within the app, and the dialog stays
        /// open.
        /// </summary>
        private void ExecutePrivacyPolicyCommand(object obj)
        {
            Logger.LogEvent(@"User has pressed the privacy policy button.");

            if (CanNavigate == true)
            {
                CanNavigate = false;

                try
                {
                    try
                    {
                        Logger.LogEvent(@"Launching PrivacyUrl in browser.");
                        // The call is made synchronously and not awaited. The flag is cleared and
                        // restored inside this one call, and the catch covers exceptions thrown
                        // before OpenAsync returns, such as a malformed Constants.PrivacyUrl in
                        // the Uri constructor.
                        Browser.OpenAsync(new Uri(Constants.PrivacyUrl));
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex);
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Same pattern as the privacy policy handler, but opens Constants.CookieUrl.
        /// </summary>
        private void ExecuteCookiePolicyCommand(object obj)
        {
            Logger.LogEvent(@"User has pressed the cookie policy button.");

            if (CanNavigate == true)
            {
                CanNavigate = false;

                try
                {
                    try
                    {
                        Logger.LogEvent(@"Launching CookieUrl in browser.");
                        Browser.OpenAsync(new Uri(Constants.CookieUrl));
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex);
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Same pattern again, opening Constants.TermsAndConditionsLink so the user can read the
        /// full terms before choosing.
        /// </summary>
        private void ExecuteTermsAndConditionsCommand(object obj)
        {
            Logger.LogEvent(@"User has pressed the terms and conditions button.");

            if (CanNavigate == true)
            {
                CanNavigate = false;

                try
                {
                    try
                    {
                        Logger.LogEvent(@"Launching TermsAndConditionsLink in browser.");
                        Browser.OpenAsync(new Uri(Constants.TermsAndConditionsLink));
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex);
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
