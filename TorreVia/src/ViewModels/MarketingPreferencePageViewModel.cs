/*
 * Lets the user switch their marketing consent on or off, shows it as Yes/No text and
 * screen-reader labels, and saves it through the API and the local user cache. Initialize loads
 * the cached user and keeps a separate snapshot as the baseline. Taps change only the in-memory
 * UserDetails. Leaving the page compares against the snapshot and offers to discard or save
 * through a dialog. Every command shares the base CanNavigate flag, so one command at a time runs
 * its body and the flag is restored in a finally block.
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
using MobileControls.Common.DependancyService;
using MobileControls.Common.Utils;
using MobileControls.Models;
using MobileControls.Model.ControlModels;
using Prism.Navigation;
using Prism.Unity;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    public class MarketingPreferencePageViewModel : BaseViewModel
    {
        private string _agreedToMarketingStr;
        private readonly IApiService _apiService;
        /// <summary>
        /// Baseline taken from Clone in Initialize and read only in ExecuteBackCommand; if it were
        /// the same instance as UserDetails, the toggle in ExecuteMarketingTapCommand would change
        /// both and unsaved changes would never be detected.
        /// </summary>
        private User _origionalUserDetails;
        private readonly DialogMessages _dialogMessages;
        private User _userDetails;

        /// <summary>
        /// These starting labels hold only until SetAccessibilityBindings runs, which appends the
        /// current selection and swaps the help text to the edit hint.
        /// </summary>
        private string _accessibilityAgreeDescription = ScreenReaderLanguageResources.ReceiveOurOffers;
        private string _accessibilityAgreeToggleDescription = ScreenReaderLanguageResources.ReceiveOurOffersToggle;
        private string _accessibilityAgreeToggleHelpDescription = ScreenReaderLanguageResources.DoubleTapToActivate;
        private ICommand _backCommand;
        private ICommand _updateCommand;
        private ICommand _marketingTapCommand;

        /// <summary>
        /// The three commands are created once here; the guarded setters below would raise change
        /// notifications only if they were later replaced.
        /// </summary>
        public MarketingPreferencePageViewModel(IApiService apiService,
            DialogMessages dialogMessages,
            INavigationService navigationService) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;

            MarketingTapCommand = new Command(ExecuteMarketingTapCommand);
            BackCommand = new Command(ExecuteBackCommand);
            UpdateCommand = new Command(ExecuteUpdateCommand);
        }


        public ICommand BackCommand
        {
            get => _backCommand;
            set
            {
                if (Equals(_backCommand, value))
                    return;

                _backCommand = value;
                OnPropertyChanged(nameof(BackCommand));
            }
        }

        public ICommand UpdateCommand
        {
            get => _updateCommand;
            set
            {
                if (Equals(_updateCommand, value))
                    return;

                _updateCommand = value;
                OnPropertyChanged(nameof(UpdateCommand));
            }
        }

        public ICommand MarketingTapCommand
        {
            get => _marketingTapCommand;
            set
            {
                if (Equals(_marketingTapCommand, value))
                    return;

                _marketingTapCommand = value;
                OnPropertyChanged(nameof(MarketingTapCommand));
            }
        }

        /// <summary>
        /// The Equals check skips SetProperty when the same reference is assigned, so re-reading an
        /// identical cached object raises no notification.
        /// </summary>
        public User UserDetails
        {
            get => _userDetails;
            set
            {
                if (Equals(_userDetails, value))
                    return;

                SetProperty(ref _userDetails, value);
            }
        }

        /// <summary>
        /// Ordinal comparison means a value differing only in case or culture still counts as a
        /// change and notifies the view.
        /// </summary>
        public string AgreedToMarketingStr
        {
            get => _agreedToMarketingStr;
            set
            {
                if (string.Equals(_agreedToMarketingStr, value, StringComparison.Ordinal))
                    return;

                SetProperty(ref _agreedToMarketingStr, value);
            }
        }

        public string AccessibilityAgreeDescription
        {
            get => _accessibilityAgreeDescription;
            set
            {
                if (string.Equals(_accessibilityAgreeDescription, value, StringComparison.Ordinal))
                    return;

                SetProperty(ref _accessibilityAgreeDescription, value);
            }
        }

        public string AccessibilityAgreeToggleDescription
        {
            get => _accessibilityAgreeToggleDescription;
            set
            {
                if (string.Equals(_accessibilityAgreeToggleDescription, value, StringComparison.Ordinal))
                    return;

                SetProperty(ref _accessibilityAgreeToggleDescription, value);
            }
        }

        public string AccessibilityAgreeToggleHelpDescription
        {
            get => _accessibilityAgreeToggleHelpDescription;
            set
            {
                if (string.Equals(_accessibilityAgreeToggleHelpDescription, value, StringComparison.Ordinal))
                    return;

                SetProperty(ref _accessibilityAgreeToggleHelpDescription, value);
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await or observe failures; every exception is
        /// caught and logged here, leaving the page with its default labels if loading fails.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            try
            {
                base.Initialize(parameters);

                UserDetails = await Authentication.GetUserFromCache();

                // The text is derived only after UserDetails is set, because it reads the loaded
                // flag.
                AgreedToMarketingStr = UserDetails.AgreedToMarketing ? LanguageResources.Yes : LanguageResources.No;

                // The snapshot is taken after loading and before any tap, so it reflects the
                // stored preference.
                _origionalUserDetails = UserDetails.Clone();

                SetAccessibilityBindings();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(Initialize), nameof(MarketingPreferencePageViewModel));
            }
        }

        /// <summary>
        /// The CanNavigate check drops repeated taps while a save is in progress, and the finally
        /// block re-enables commands even if saving throws.
        /// </summary>
        public async void ExecuteUpdateCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    Logger.LogEvent("User has pressed the save button", nameof(ExecuteUpdateCommand), typeof(MarketingPreferencePageViewModel).ToString());

                    await SaveMarketingPreferences();

                    // Refreshes the screen-reader text after the save attempt, including the
                    // offline and failed cases where the page stays open.
                    SetAccessibilityBindings();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteUpdateCommand), nameof(MarketingPreferencePageViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }


        /// <summary>
        /// The event is logged before the guard, so a press ignored because another command is
        /// running is still recorded.
        /// </summary>
        public async void ExecuteBackCommand(object obj)
        {
            Logger.LogEvent("User has pressed the back to settings button.", nameof(ExecuteBackCommand), nameof(MarketingPreferencePageViewModel));

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Only the marketing flag is compared, so any other field difference does not
                    // trigger the prompt. For example, false toggled twice ends as false again and
                    // the page goes straight back.
                    if (_origionalUserDetails.AgreedToMarketing != UserDetails.AgreedToMarketing)
                    {
                        var config = new CommonDialogConfig(LanguageResources.UnsavedChanges, LanguageResources.UnsavedChangesDetail, "", "ExecuteBackCommand");

                        var buttons = new List<DialogButton>
                        {
                            new DialogButton()
                            {
                                ButtonText = LanguageResources.DiscardChanges,
                                ButtonAction = async () =>
                                {
                                    // The discard action waits 100 ms before navigating back.
                                    await Task.Delay(100);
                                    Logger.LogEvent("User has chosen to discard changes - going back", nameof(OnNavigatedTo), typeof(MarketingPreferencePageViewModel).ToString());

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
                                    Logger.LogEvent("User has chosen to save changes before leaving", nameof(OnNavigatedTo), typeof(MarketingPreferencePageViewModel).ToString());

                                    // SaveMarketingPreferences navigates back itself on success;
                                    // if the user is offline or the API call fails, it stays on
                                    // this page instead.
                                    await SaveMarketingPreferences();
                                }
                            }
                        };

                        // The actions above are not run here; they are handed to the CommonDialog
                        // page through this config and run only when a button is chosen.
                        config.Buttons = buttons;

                        var param = new NavigationParameters
                        {
                            { "commonDialogConfig", config }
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
                    Logger.LogException(ex, nameof(ExecuteBackCommand), nameof(MarketingPreferencePageViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }


        /// <summary>
        /// Builds each label from the resource text plus the current Yes/No value, e.g. the offers
        /// text, two spaces, the selection prefix and then Yes. Failures are logged and the
        /// previous labels are kept.
        /// </summary>
        private void SetAccessibilityBindings()
        {
            try
            {
                var agreeValue = UserDetails.AgreedToMarketing ? LanguageResources.Yes : LanguageResources.No;
                AccessibilityAgreeDescription = ScreenReaderLanguageResources.ReceiveOurOffers + ".  " + ScreenReaderLanguageResources.CurrentSelection + " " + agreeValue;
                AccessibilityAgreeToggleDescription = ScreenReaderLanguageResources.ReceiveOurOffersToggle + " " + ScreenReaderLanguageResources.CurrentSelection + " " + agreeValue;
                AccessibilityAgreeToggleHelpDescription = ScreenReaderLanguageResources.DoubleTapToEdit;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(SetAccessibilityBindings), typeof(MarketingPreferencePageViewModel).ToString());
            }
        }
        /// <summary>
        /// Flips the flag on the shared UserDetails object without saving; the Yes/No text and
        /// labels are recomputed right after, so the view matches the new value.
        /// </summary>
        private void ExecuteMarketingTapCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    UserDetails.AgreedToMarketing = !UserDetails.AgreedToMarketing;
                    Logger.LogEvent($"User has selected marketing preference: Agreed: {UserDetails.AgreedToMarketing}", nameof(ExecuteMarketingTapCommand), typeof(MarketingPreferencePageViewModel).ToString());
                    AgreedToMarketingStr = UserDetails.AgreedToMarketing ? LanguageResources.Yes : LanguageResources.No;

                    SetAccessibilityBindings();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteMarketingTapCommand), nameof(MarketingPreferencePageViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Catches its own exceptions, so callers never see a failed save; on error they get a
        /// logged exception and an error dialog instead.
        /// </summary>
        private async Task SaveMarketingPreferences()
        {
            try
            {
                // When offline, a toast is shown and the method returns without saving or
                // navigating, so the toggled value stays unsaved and ExecuteBackCommand will still
                // prompt.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    Xamarin.Forms.DependencyService.Get<IToast>().ShowToast(LanguageResources.NoInternetTitle, ToastDuration.Long);
                    return;
                }


                // The loading indicator is disposed when this block exits, including when the API
                // call throws.
                using (_dialogs.Loading(LanguageResources.Saving))
                {
                    var request = new UpdateMarketingPreferencesRequest
                    {
                        AgreedToMarketing = UserDetails.AgreedToMarketing,
                        AgreedToThirdPartyMarketing = false
                    };

                    Logger.LogEvent($"Calling Api to update marketing preferences. Agreed to Marketing: {UserDetails?.AgreedToMarketing}", nameof(SaveMarketingPreferences), nameof(MarketingPreferencePageViewModel));
                    // The API call comes first. If it throws, the cache update and navigation
                    // below are skipped, so local storage never records a preference the server
                    // rejected.
                    await _apiService.UpdateMarketingPreferences(request);
                    Logger.LogEvent($"Marketing preferences updated from API OK", nameof(SaveMarketingPreferences), nameof(MarketingPreferencePageViewModel));

                    Logger.LogEvent($"Storing marketing changed to local storage", nameof(SaveMarketingPreferences), nameof(MarketingPreferencePageViewModel));
                    await Authentication.UpdateUserInCache(UserDetails);
                    Logger.LogEvent($"Navigating back from MarketingPreferencePageViewModel", nameof(SaveMarketingPreferences), nameof(MarketingPreferencePageViewModel));
                    // Navigating away on success means ExecuteUpdateCommand's later accessibility
                    // refresh runs after the page has already been left.
                    await NavigationService.GoBackAsync();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(SaveMarketingPreferences), nameof(MarketingPreferencePageViewModel));
                await ShowSimpleDialogMessage(_dialogMessages.EditProfile_ErrorOccurredUpdatingMarketingPreferences);
            }
        }
    }
}
