/*
 * Backs a settings page where the user switches consent to logging on or off and saves the choice.
 * Initialize loads the cached user, keeps a clone as the baseline, and fills the Yes/No text and
 * screen-reader strings. A tap flips the flag only in memory. Saving checks for internet, switches
 * App Center analytics and crash reporting, calls the API, writes the cache and goes back. Back
 * compares the live flag with the baseline and, if they differ, opens a dialog to discard or save.
 * Each command clears CanNavigate while it runs and restores it in finally, so repeated taps
 * during a run are ignored.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using TorreVia.Common.Constants;
using TorreVia.Common.Utils;
using TorreVia.Interfaces;
using TorreVia.Model;
using TorreVia.Resx;
using MobileControls.Common;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    public class LoggingPreferencePageViewModel : BaseViewModel
    {
        private readonly IApiService _apiService;
        private readonly DialogMessages _dialogMessages;
        /// <summary>
        /// Yes or No text for the current flag, refreshed by Initialize and by each tap.
        /// </summary>
        private string _agreedToLoggingStr;
        /// <summary>
        /// Baseline taken once in Initialize and compared with UserDetails by ExecuteBackCommand to
        /// detect unsaved changes.
        /// </summary>
        private User _origionalUserDetails;
        /// <summary>
        /// Live user whose AgreedToLogging the tap handler flips and the save sends.
        /// </summary>
        private User _userDetails;
        private ICommand _backCommand;
        private ICommand _updateCommand;
        private ICommand _loggingTapCommand;

        public ICommand BackCommand
        {
            get => _backCommand;
            set
            {
                if (Equals(_backCommand, value)) return;
                _backCommand = value;
                OnPropertyChanged(nameof(BackCommand));
            }
        }

        public ICommand UpdateCommand
        {
            get => _updateCommand;
            set
            {
                if (Equals(_updateCommand, value)) return;
                _updateCommand = value;
                OnPropertyChanged(nameof(UpdateCommand));
            }
        }

        public ICommand LoggingTapCommand
        {
            get => _loggingTapCommand;
            set
            {
                if (Equals(_loggingTapCommand, value)) return;
                _loggingTapCommand = value;
                OnPropertyChanged(nameof(LoggingTapCommand));
            }
        }

        /// <summary>
        /// Flipping AgreedToLogging on this object does not pass through this setter, so the tap
        /// handler refreshes AgreedToLoggingStr and the accessibility strings itself.
        /// </summary>
        public User UserDetails
        {
            get => _userDetails;
            set
            {
                if (Equals(_userDetails, value)) return;
                SetProperty(ref _userDetails, value);
            }
        }

        public string AgreedToLoggingStr
        {
            get => _agreedToLoggingStr;
            set
            {
                if (string.Equals(_agreedToLoggingStr, value)) return;
                SetProperty(ref _agreedToLoggingStr, value);
            }
        }

        /// <summary>
        /// Holds only the plain label until SetAccessibilityBindings appends the current selection.
        /// </summary>
        private string _accessibilityAgreeDescription = ScreenReaderLanguageResources.ReceiveOurOffers;
        public string AccessibilityAgreeDescription
        {
            get => _accessibilityAgreeDescription;
            set
            {
                if (string.Equals(_accessibilityAgreeDescription, value)) return;
                SetProperty(ref _accessibilityAgreeDescription, value);
            }
        }

        private string _accessibilityAgreeToggleDescription = ScreenReaderLanguageResources.ReceiveOurOffersToggle;
        
        public string AccessibilityAgreeToggleDescription
        {
            get => _accessibilityAgreeToggleDescription;
            set
            {
                if (string.Equals(_accessibilityAgreeToggleDescription, value)) return;
                SetProperty(ref _accessibilityAgreeToggleDescription, value);
            }
        }

        
        /// <summary>
        /// Starts as the activate hint and becomes the edit hint once SetAccessibilityBindings has
        /// run.
        /// </summary>
        private string _accessibilityAgreeToggleHelpDescription = ScreenReaderLanguageResources.DoubleTapToActivate;
        public string AccessibilityAgreeToggleHelpDescription
        {
            get => _accessibilityAgreeToggleHelpDescription;
            set
            {
                if (string.Equals(_accessibilityAgreeToggleHelpDescription, value)) return;
                SetProperty(ref _accessibilityAgreeToggleHelpDescription, value);
            }
        }

        public LoggingPreferencePageViewModel(
            IApiService apiService,
            DialogMessages dialogMessages,
            INavigationService navigationService)
            : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;
            LoggingTapCommand = new Command(ExecuteLoggingTapCommand);
            BackCommand = new Command(ExecuteBackCommand);
            UpdateCommand = new Command(ExecuteUpdateCommand);
        }

        /// <summary>
        /// Being async void, any exception would go unobserved by the caller, so all of it is
        /// caught and logged here; a null cached user fails at the next line and leaves the page
        /// with its default strings.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            try
            {
                base.Initialize(parameters);
                UserDetails = await Authentication.GetUserFromCache();
                AgreedToLoggingStr = UserDetails.AgreedToLogging ? LanguageResources.Yes:LanguageResources.No;
                // Taken after loading so the baseline matches what the user saw on arrival.
                _origionalUserDetails = UserDetails.Clone();
                SetAccessibilityBindings();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Saves the current flag; on success SaveLoggingPreferences also navigates back.
        /// </summary>
        public async void ExecuteUpdateCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Logger.LogEvent("User has pressed the save button");
                    await SaveLoggingPreferences();
                    // Runs whether the save succeeded, failed or stopped early for lack of
                    // internet, so the screen-reader text always matches the flag.
                    SetAccessibilityBindings();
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

        /// <summary>
        /// The event is logged before the guard, so presses ignored during a running command are
        /// still logged.
        /// </summary>
        public async void ExecuteBackCommand(object obj)
        {
            Logger.LogEvent("User has pressed the back to settings button.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Only the logging flag counts as a change; for example, baseline false,
                    // toggled twice to true and back to false, compares equal and goes straight
                    // back.
                    if (_origionalUserDetails.AgreedToLogging != UserDetails.AgreedToLogging)
                    {
                        var config = new CommonDialogConfig(LanguageResources.UnsavedChanges, LanguageResources.UnsavedChangesDetail);
                        var buttons = new List<DialogButton>
                        {
                            new DialogButton
                            {
                                // Both button actions run later from the dialog, outside this try
                                // block, so an exception in the discard action is not caught here;
                                // the save action relies on SaveLoggingPreferences catching its
                                // own.
                                ButtonText = LanguageResources.DiscardChanges,
                                ButtonAction = async () =>
                                {
                                    await Task.Delay(100);
                                    Logger.LogEvent("User has chosen to discard changes - going back", nameof(OnNavigatedTo));
                                    await NavigationService.GoBackAsync();
                                }
                            },
                            new DialogButton()
                            {
                                ButtonText = LanguageResources.SaveChanges,
                                IsBold = true,
                                TextColor = Color.FromHex("#72246C"),
                                ButtonAction = async () =>
                                {
                                    Logger.LogEvent("User has chosen to save changes before leaving", nameof(OnNavigatedTo));
                                    // On success this save goes back from the page that is on top
                                    // when it runs.
                                    await SaveLoggingPreferences();
                                }
                            }
                        };
                        config.Buttons = buttons;
                        // The dialog is fully described by the config, sent under the key
                        // commonDialogConfig to the CommonDialog route.
                        var param = new NavigationParameters
                        {
                            {"commonDialogConfig", config}
                        };
                        await NavigationService.NavigateAsync("CommonDialog", param);
                    }
                    else
                    {
                        await NavigationService.GoBackAsync();
                    }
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

        /// <summary>
        /// Builds the screen-reader strings from the live flag; for example, with the flag true the
        /// description reads the offers label, the current-selection label and Yes. A null
        /// UserDetails throws, and the exception is only logged.
        /// </summary>
        private void SetAccessibilityBindings()
        {
            try
            {
                var agreedText = UserDetails.AgreedToLogging ? LanguageResources.Yes:LanguageResources.No;
                AccessibilityAgreeDescription = $"{ScreenReaderLanguageResources.ReceiveOurOffers}.  {ScreenReaderLanguageResources.CurrentSelection} {agreedText}";
                AccessibilityAgreeToggleDescription = $"{ScreenReaderLanguageResources.ReceiveOurOffersToggle} {ScreenReaderLanguageResources.CurrentSelection} {agreedText}";
                AccessibilityAgreeToggleHelpDescription = ScreenReaderLanguageResources.DoubleTapToEdit;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Changes only the in-memory user; nothing is stored until a save runs from UpdateCommand
        /// or from the back dialog.
        /// </summary>
        private void ExecuteLoggingTapCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // AgreedToLoggingStr and the accessibility strings are derived from this flag,
                    // so they are refreshed right after it.
                    UserDetails.AgreedToLogging = !UserDetails.AgreedToLogging;
                    Logger.LogEvent($"User has selected logging preference: Agreed: {UserDetails.AgreedToLogging}");
                    AgreedToLoggingStr = UserDetails.AgreedToLogging ? LanguageResources.Yes:LanguageResources.No;
                    SetAccessibilityBindings();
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

        private async Task SaveLoggingPreferences()
        {
            try
            {
                // Without internet a long red toast is shown and the method returns without saving
                // or navigating; the flag stays toggled, so Back still reports unsaved changes.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    DependencyService.Get<MobileControls.Common.DependancyService.IToast>().ShowToast(
                        LanguageResources.NoInternetTitle,
                        ToastDuration.Long,
                        "#D7324F",
                        ToastLocation.Bottom);
                    return;
                }
                // The loading overlay is disposed when the block exits, including when an
                // exception leaves it.
                using (_dialogs.Loading(LanguageResources.Saving, maskType: MaskType.Black))
                {
                    var request = new UpdateLoggingPreferencesRequest()
                    {
                        AgreedToLogging = UserDetails.AgreedToLogging
                    };

                    // The App Center SDK switches follow the flag before the API call, so if the
                    // API call then fails they stay changed while the cache keeps the old value.
                    await Microsoft.AppCenter.Analytics.Analytics.SetEnabledAsync(UserDetails.AgreedToLogging);
                    await Microsoft.AppCenter.Crashes.Crashes.SetEnabledAsync(UserDetails.AgreedToLogging);
                    
                    Logger.LogEvent($"Calling Api to update logging preferences. Agreed to Logging: {UserDetails?.AgreedToLogging}");
                    await _apiService.UpdateLoggingPreferences(request);
                    Logger.LogEvent("Logging preferences updated from API OK");
                    Logger.LogEvent("Storing logging changed to local storage");
                    // The cache is written only after the API call returns, and the next
                    // Initialize reads the flag from it.
                    await Authentication.UpdateUserInCache(UserDetails);
                    Logger.LogEvent("Local storage updated successfully");
                    // Navigation happens inside the using block, so the overlay stays up until the
                    // back navigation completes.
                    await NavigationService.GoBackAsync();
                }
            }
            catch (Exception ex)
            {
                // A failure in any step (SDK switch, API call, cache write or navigation) is
                // logged and shown as an error dialog, and the page stays open with the flag as
                // toggled.
                Logger.LogException(ex);
                await ShowSimpleDialogMessage(_dialogMessages.EditProfile_ErrorOccurredUpdatingLoggingPreferences);
            }
        }
    }
}
