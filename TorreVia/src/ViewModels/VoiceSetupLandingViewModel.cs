/*
 * Backs the landing page of voice setup. It routes to the account-linking page, the confirmation
 * PIN page, a voice readiness test page, a browser help page, or back. Navigation uses Prism route
 * names, and the readiness test page is sent a runTest flag set to true. Each command clears
 * CanNavigate while it runs and restores it in finally, so overlapping taps are dropped and
 * exceptions are only logged. The Google flag is read from the same preference key the
 * link-account page uses.
 */
using System;
using System.Windows.Input;
using MobileControls.Common.Utils;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    public class VoiceSetupLandingViewModel: BaseViewModel
    {
        private ICommand _navigateBackToSettingsCommand;
        private ICommand _navigateToLinkAccountCommand;
        private ICommand _navigateToConfirmationPinCommand;
        private ICommand _navigateToHelpCommand;
        private ICommand _navigateToTestVoiceReadinessCommand;
        private bool _showGoogleActions;

        /// <summary>
        /// Each command is wired to its handler through the notifying setters. ShowGoogleActions
        /// defaults to false when the preference was never stored.
        /// </summary>
        public VoiceSetupLandingViewModel(INavigationService navigationService) : base(navigationService)
        {
            NavigateBackToSettingsCommand = new Command(BackToSettingsPage);
            NavigateToHelpCommand = new Command(ExecuteNavigateToHelpCommand);
            NavigateToTestVoiceReadinessCommand = new Command(ExecuteNavigateToTestVoiceReadinessCommand);
            NavigateToLinkAccountCommand = new Command(ExecuteNavigateToLinkAccountCommand);
            NavigateToConfirmationPinCommand = new Command(ExecuteNavigateToConfirmationPinCommand);
            ShowGoogleActions = Preferences.Get("ShowGoogleActions", false);
        }

        public ICommand NavigateBackToSettingsCommand
        {
            get => _navigateBackToSettingsCommand;
            set
            {
                if (Equals(_navigateBackToSettingsCommand, value)) return;
                _navigateBackToSettingsCommand = value;
                OnPropertyChanged(nameof(NavigateBackToSettingsCommand));
            }
        }
        
        public ICommand NavigateToTestVoiceReadinessCommand
        {
            get => _navigateToTestVoiceReadinessCommand;
            set
            {
                if (Equals(_navigateToTestVoiceReadinessCommand, value)) return;
                _navigateToTestVoiceReadinessCommand = value;
                OnPropertyChanged(nameof(NavigateToTestVoiceReadinessCommand));
            }
        }

        public ICommand NavigateToLinkAccountCommand
        {
            get => _navigateToLinkAccountCommand;
            set
            {
                if (Equals(_navigateToLinkAccountCommand, value)) return;
                _navigateToLinkAccountCommand = value;
                OnPropertyChanged(nameof(NavigateToLinkAccountCommand));
            }
        }

        public ICommand NavigateToConfirmationPinCommand
        {
            get => _navigateToConfirmationPinCommand;
            set
            {
                if (Equals(_navigateToConfirmationPinCommand, value)) return;
                _navigateToConfirmationPinCommand = value;
                OnPropertyChanged(nameof(NavigateToConfirmationPinCommand));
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

        /// <summary>
        /// Set once in the constructor from preferences and not recomputed, so a changed preference
        /// only shows up when a new instance is built.
        /// </summary>
        public bool ShowGoogleActions
        {
            get => _showGoogleActions;
            set
            {
                if (_showGoogleActions == value) return;
                _showGoogleActions = value;
                OnPropertyChanged(nameof(ShowGoogleActions));
            }
        }

        /// <summary>
        /// Pops this page. The guard stops a second tap from issuing another GoBackAsync while the
        /// first is awaited.
        /// </summary>
        private async void BackToSettingsPage(object obj)
        {
            if (CanNavigate)
            {
                Logger.LogEvent("User has pressed the back to settings button.  Navigating back from VoiceSetupLandingViewModel");
                
                CanNavigate = false;
                try
                {
                    await NavigationService.GoBackAsync();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    CanNavigate = true;
                }

            }
        }
        private void ExecuteNavigateToHelpCommand(object obj)
        {
            if (CanNavigate)
            {
                Logger.LogEvent("User has pressed the help button - launching FAQUrl in browser");
                
                CanNavigate = false;
                try
                {
                    try
                    {

                        // Not awaited, so CanNavigate comes back as soon as the call hands back
                        // its task, and only exceptions thrown synchronously reach the catch.
                        Browser.OpenAsync(new Uri("https://www.help-portal.example"));
                        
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

        private async void ExecuteNavigateToTestVoiceReadinessCommand(object obj)
        {
            // Logs before the guard, so every press is recorded, including presses ignored while
            // another navigation runs.
            Logger.LogEvent("User has pressed the test voice readiness button");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The flag travels as a navigation parameter keyed by the string "runTest", so
                    // this key and the one read on arrival must be spelled alike.
                    var param = new NavigationParameters
                    {
                        {"runTest", true}
                    };
                    
                    await NavigationService.NavigateAsync("TestVoiceReadiness",param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    // Restored even when navigation throws; otherwise every guarded button on this
                    // page would stay inert.
                    CanNavigate = true;
                }
            }
        }
        private async void ExecuteNavigateToLinkAccountCommand(object obj)
        {
            if (CanNavigate)
            {
                Logger.LogEvent("User has pressed the link account button");
                
                CanNavigate = false;
                try
                {
                    // Opens the link-account page by its route name. That page reads the Google
                    // preference itself rather than receiving it here.
                    await NavigationService.NavigateAsync("VoiceLinkAccount");
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
        
        private async void ExecuteNavigateToConfirmationPinCommand(object obj)
        {
            if (CanNavigate)
            {
                Logger.LogEvent("User has pressed the confirmation pin button");
                
                CanNavigate = false;
                try
                {
                    // Opens the PIN page with no parameters. That page loads the PIN from the user
                    // cache in its own Initialize.
                    await NavigationService.NavigateAsync("VoiceConfirmationPin");
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
