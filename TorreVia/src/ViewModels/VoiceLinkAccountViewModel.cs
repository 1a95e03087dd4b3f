/*
 * Backs a page that explains how to link the account with a voice assistant. Its buttons go back,
 * open a help page in the browser, or launch the Alexa or Google app through a platform helper. A
 * stored preference, read once at construction, decides whether the Google options are shown and
 * which instruction text is used. Each command clears CanNavigate while it runs so repeated taps
 * are ignored, and restores it in a finally block, with failures only logged.
 */
using System;
using System.Windows.Input;
using TorreVia.Common.Constants;
using TorreVia.Common.DependancyService;
using MobileControls.Common.Utils;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    public class VoiceLinkAccountViewModel: BaseViewModel
    {
        private ICommand _navigateBackToSettingsCommand;
        private ICommand _navigateToAlexaCommand;
        private ICommand _navigateToGoogleCommand;
        private ICommand _navigateToHelpCommand;
        private string _voiceLinkAccountInstructions;
        private bool _showGoogleActions;
        /// <summary>
        /// Commands are assigned through their setters, which raise change notifications. The
        /// preference is read with a default of false, so a device that never stored it gets the
        /// instructions without Google.
        /// </summary>
        public VoiceLinkAccountViewModel(INavigationService navigationService) : base(navigationService)
        {
            NavigateBackToSettingsCommand = new Command(BackToSettingsPage);
            NavigateToHelpCommand = new Command(ExecuteNavigateToHelpCommand);
            NavigateToAlexaCommand = new Command(ExecuteNavigateToAlexaCommand);
            NavigateToGoogleCommand = new Command(ExecuteNavigateToGoogleCommand);
            ShowGoogleActions = Preferences.Get("ShowGoogleActions", false);
            // The instruction text follows the flag, so Google steps are only described when the
            // Google options are shown.
            VoiceLinkAccountInstructions = ShowGoogleActions
                ? Resx.LanguageResources.VoiceLinkAccountInstructionWithGoogle
                : Resx.LanguageResources.VoiceLinkAccountInstructions;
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
        
        public ICommand NavigateToAlexaCommand
        {
            get => _navigateToAlexaCommand;
            set
            {
                if (Equals(_navigateToAlexaCommand, value)) return;
                _navigateToAlexaCommand = value;
                OnPropertyChanged(nameof(NavigateToAlexaCommand));
            }
        }
        
        public ICommand NavigateToGoogleCommand
        {
            get => _navigateToGoogleCommand;
            set
            {
                if (Equals(_navigateToGoogleCommand, value)) return;
                _navigateToGoogleCommand = value;
                OnPropertyChanged(nameof(NavigateToGoogleCommand));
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

        public string VoiceLinkAccountInstructions
        {
            get => _voiceLinkAccountInstructions;
            set
            {
                // The ordinal comparison skips the notification when the same text is set again.
                if (string.Equals(_voiceLinkAccountInstructions, value, StringComparison.Ordinal)) return;
                _voiceLinkAccountInstructions = value;
                OnPropertyChanged(nameof(VoiceLinkAccountInstructions));
            }
        }

        /// <summary>
        /// Set once from preferences in the constructor; nothing in this class changes it later.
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
        /// Returns to the previous page. The guard keeps a double tap from starting a second
        /// GoBackAsync while the first is still awaited.
        /// </summary>
        private async void BackToSettingsPage(object obj)
        {
            if (CanNavigate)
            {
                Logger.LogEvent("User has pressed the back to settings button. Navigating back from VoiceLinkAccountViewModel");
                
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
                Logger.LogEvent("User has pressed the help button. Launching FAQUrl in browser.");
                
                CanNavigate = false;
                try
                {
                    try
                    {
                        // OpenAsync is not awaited, so the finally restores CanNavigate as soon as
                        // the call returns its task. Only exceptions thrown before that task is
                        // returned reach this catch.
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

        private async void ExecuteNavigateToAlexaCommand(object obj)
        {
            if (CanNavigate)
            {
                Logger.LogEvent("User has pressed the alexa link button.  Opening app store or alexa app if installed.");
                
                CanNavigate = false;
                try
                {
                    // The helper is resolved from DependencyService on each press, and the enum
                    // value tells it which assistant to open.
                    await DependencyService.Get<IOpenAppHelper>().Launch(ELinkAccountType.Alexa);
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
        private async void ExecuteNavigateToGoogleCommand(object obj)
        {
            if (CanNavigate)
            {
                Logger.LogEvent("User has pressed the google link button.  Opening app store or Google home app if installed.");
                
                CanNavigate = false;
                try
                {
                    // Same flow as the Alexa command, differing only in the enum value passed.
                    await DependencyService.Get<IOpenAppHelper>().Launch(ELinkAccountType.Google);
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
