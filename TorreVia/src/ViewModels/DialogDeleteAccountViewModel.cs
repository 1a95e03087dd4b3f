/*
 * Backs a confirmation dialog for deleting an account, plus three links that open legal documents
 * in the device browser. The confirm and cancel buttons share one command. Its parameter string is
 * logged under a localized label and then returned unchanged to the opening page as the
 * "deleteAccountDialog" navigation parameter, so the caller decides what to do with it. All four
 * handlers share the inherited CanNavigate guard: they clear it, do their work and restore it in
 * finally, so taps made while a handler runs are dropped.
 */
using Prism.Navigation;
using Xamarin.Forms;
using TorreVia.Resx;
using Xamarin.Essentials;
using MobileControls.Common.Utils;
using System;
using System.Windows.Input;

namespace TorreVia.ViewModels
{
    public class DialogDeleteAccountViewModel : BaseViewModel
    {
        #region private members

        /// <summary>
        /// Backing fields for the four bound commands. Each is set once in the constructor through
        /// its property setter.
        /// </summary>
        private ICommand _buttonTappedCommand;
        private ICommand _privacyPolicyCommand;
        private ICommand _cookiePolicyCommand;
        private ICommand _termsAndConditionsCommand;

        #endregion

        #region constructor

        public DialogDeleteAccountViewModel(INavigationService navigationService) : base(navigationService)
        {
            ButtonTappedCommand = new Command(ExecuteButtonTappedCommand);
            PrivacyPolicyCommand = new Command(ExecutePrivacyPolicyCommand);
            CookiePolicyCommand = new Command(ExecuteCookiePolicyCommand);
            TermsAndConditionsCommand = new Command(ExecuteTermsAndConditionsCommand);
        }

        #endregion

        #region command related

        public ICommand ButtonTappedCommand
        {
            get => _buttonTappedCommand;
            set
            {
                if (Equals(_buttonTappedCommand, value))
                {
                    return;
                }

                _buttonTappedCommand = value;
                OnPropertyChanged(nameof(ButtonTappedCommand));
            }
        }

        public ICommand PrivacyPolicyCommand
        {
            get => _privacyPolicyCommand;
            set
            {
                if (Equals(_privacyPolicyCommand, value))
                {
                    return;
                }

                _privacyPolicyCommand = value;
                OnPropertyChanged(nameof(PrivacyPolicyCommand));
            }
        }

        public ICommand CookiePolicyCommand
        {
            get => _cookiePolicyCommand;
            set
            {
                if (Equals(_cookiePolicyCommand, value))
                {
                    return;
                }

                _cookiePolicyCommand = value;
                OnPropertyChanged(nameof(CookiePolicyCommand));
            }
        }

        public ICommand TermsAndConditionsCommand
        {
            get => _termsAndConditionsCommand;
            set
            {
                if (Equals(_termsAndConditionsCommand, value))
                {
                    return;
                }

                _termsAndConditionsCommand = value;
                OnPropertyChanged(nameof(TermsAndConditionsCommand));
            }
        }

        /// <summary>
        /// Expects a CommandParameter such as "Button1" or "Button2". The result of obj.ToString()
        /// is both logged and returned.
        /// </summary>
        private async void ExecuteButtonTappedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var resultParameter = obj.ToString();
                    // Stays empty for any parameter other than the two known ones. The log then
                    // reads "User has pressed ." while the raw value is still sent back.
                    var buttonTextForLogging = string.Empty;

                    // The two checks are separate ifs, and at most one can match because the
                    // values differ. Example: "Button2" logs the YesDelete text and sends
                    // "Button2" back.
                    if (resultParameter == "Button1")
                    {
                        buttonTextForLogging = LanguageResources.Cancel;
                    }
                    if (resultParameter == "Button2")
                    {
                        buttonTextForLogging = LanguageResources.YesDelete;
                    }

                    Logger.LogEvent($"User has pressed {buttonTextForLogging}.");

                    var param = new NavigationParameters
                    {
                        { "deleteAccountDialog", resultParameter }
                    };

                    // The raw parameter is returned as is, for the opening page to read under the
                    // "deleteAccountDialog" key.
                    await NavigationService.GoBackAsync(param);
                }
                finally
                {
                    // Runs whether GoBackAsync completes or throws, so the buttons do not stay
                    // disabled after this handler.
                    CanNavigate = true;
                }
            }
        }
        /// <summary>
        /// The three legal-link handlers differ only in their logged text and the fixed address
        /// they open.
        /// </summary>
        private void ExecutePrivacyPolicyCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the privacy policy button.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // The inner try logs failures. The outer try exists only to pair with the
                    // finally that restores CanNavigate.
                    try
                    {
                        Logger.LogEvent($"Launching PrivacyUrl in browser.");
                        // Not awaited. The inner catch handles only synchronous failures such as
                        // building the Uri, and the outer finally restores CanNavigate before the
                        // browser has opened.
                        _ = Browser.OpenAsync(new System.Uri("https://www.legal-portal.example/legal/en-gb/iot-privacy-policy"));
                    }
                    catch (Exception exception)
                    {
                        Logger.LogException(exception);

                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private void ExecuteCookiePolicyCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the cookie policy button.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    try
                    {
                        Logger.LogEvent($"Launching CookieUrl in browser.");
                        _ = Browser.OpenAsync(new System.Uri("https://www.legal-portal.example/legal/en-gb/iot-cookie-policy"));
                    }
                    catch (Exception exception)
                    {
                        Logger.LogException(exception);

                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private void ExecuteTermsAndConditionsCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the terms and conditions button.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    try
                    {
                        Logger.LogEvent($"Launching TermsAndConditionsLink in browser.");
                        _ = Browser.OpenAsync(new System.Uri("https://www.legal-portal.example/legal/en-gb/iot-terms-conditions"));
                    }
                    catch (Exception exception)
                    {
                        Logger.LogException(exception);

                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        #endregion
    }
}
