/*
 * Backs a page where the signed-in user edits their first and last name. Initialize loads the user
 * from the authentication cache and keeps a clone as a baseline, while the page binds to
 * UserDetails. Back compares only the names against that baseline and, when they differ, opens a
 * CommonDialog offering to discard or save. Saving validates both names and requires internet. It
 * then sends an EditProfileRequest to the API, writes the user back to the cache and navigates
 * back; both paths share CanNavigate so overlapping taps are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TorreVia.Common.Constants;
using TorreVia.Common.Utils;
using TorreVia.Interfaces;
using TorreVia.Model;
using TorreVia.Resx;
using Acr.UserDialogs;
using MobileControls.Common.DependancyService;
using MobileControls.Common;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    public class EditProfilePageViewModel : BaseViewModel
    {
        #region Fields

        private readonly IApiService _apiService;
        private readonly DialogMessages _dialogMessages;
        /// <summary>
        /// Baseline taken in Initialize, compared against UserDetails by BackToSettingsPage to
        /// decide whether there are unsaved changes.
        /// </summary>
        private User _origionalUserDetails;
        private User _userDetails;

        #endregion
        
        #region Constructors

        public EditProfilePageViewModel(
            INavigationService navigationService,
            IApiService apiService,
            DialogMessages dialogMessages) : base(navigationService)
        {
            _apiService = apiService;
            _dialogMessages = dialogMessages;

            NavigateBackToSettingsCommand = new Command(BackToSettingsPage);
            // Wraps the Task-returning save so the command can await it; the object argument is
            // unused and passed as null.
            SaveProfileSettingsCommand = new Command(async () =>
            {
                await SaveProfileSettings(null);
            });
        }

        #endregion
        
        #region Properties

        public ICommand NavigateBackToSettingsCommand { get; set; }
        public ICommand SaveProfileSettingsCommand { get; set; }

        public User UserDetails
        {
            get => _userDetails;
            set => SetProperty(ref _userDetails, value);
        }

        #endregion
        
        #region Functions

        /// <summary>
        /// Declared async void, so the caller cannot await it and UserDetails stays unset until
        /// GetUserFromCache returns.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            
            try
            {
                UserDetails = await Authentication.GetUserFromCache();
                // The clone is taken right after loading, before any edits, so it holds the cached
                // names.
                _origionalUserDetails = UserDetails.Clone();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        #endregion

        #region Commands

        private async void BackToSettingsPage(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Only FirstName and LastName count as changes; any other difference on User
                    // is ignored here.
                    if (_origionalUserDetails.FirstName != UserDetails.FirstName || _origionalUserDetails.LastName != UserDetails.LastName)
                    {
                        Logger.LogEvent("User has pressed the back to settings button but has unsaved changes.");
                        var config = new CommonDialogConfig(LanguageResources.UnsavedChanges, LanguageResources.UnsavedChangesDetail, "", "BackToSettingsPage");
                        var buttons = new List<DialogButton>()
                        {
                            new DialogButton()
                            {
                                ButtonText = LanguageResources.DiscardChanges,
                                ButtonAction = async () =>
                                {
                                    // Discard goes back without calling the API or
                                    // UpdateUserInCache.
                                    await Task.Delay(100);
                                    Logger.LogEvent("Navigating back from EditProfilePageViewModel.");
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
                                    // Save runs the same path as the Save command, including its
                                    // CanNavigate check.
                                    await SaveProfileSettings(null);
                                }
                            }
                        };

                        config.Buttons = buttons;

                        var param = new NavigationParameters();
                        param.Add("commonDialogConfig", config);

                        // The dialog is opened as a navigation page, with the config passed under
                        // the commonDialogConfig key.
                        await NavigationService.NavigateAsync("CommonDialog", param);
                    }
                    else
                    {
                        Logger.LogEvent("User has pressed the back to settings button. Navigating back from EditProfilePageViewModel."); 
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

        private async Task SaveProfileSettings(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                
                try
                {
                    // Both names must pass; && skips the LastName check when FirstName fails.
                    if (UserDetails.ValidateProperty("FirstName") && UserDetails.ValidateProperty("LastName"))
                    {
                        // Without internet the API is not called and only a toast is shown, so the
                        // user stays on the page.
                        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                        {
                            // The loading overlay is disposed when the using block ends, including
                            // when the API call throws.
                            using (_dialogs.Loading(LanguageResources.Saving, maskType: MaskType.None))
                            {
                                var request = new EditProfileRequest()
                                {
                                    FirstName = UserDetails.FirstName,
                                    LastName = UserDetails.LastName
                                };

                                Logger.LogEvent(
                                    $"Calling API to update user details. First Name: {request.FirstName}. Last Name: {request.LastName}.");
                                // The cache is only updated after this call returns without
                                // throwing, so a failed request leaves the cached user as it was.
                                await _apiService.EditProfile(request);

                                Logger.LogEvent("User Details updated OK. Updating cache.");
                                await Authentication.UpdateUserInCache(UserDetails);

                                Logger.LogEvent("Navigating back from EditProfilePageViewModel.");
                                await NavigationService.GoBackAsync();
                            }
                        }
                        else
                        {
                            DependencyService.Get<IToast>().ShowToast(LanguageResources.NoInternetTitle, ToastDuration.Long, "#D7324F");
                        }
                    }
                    else
                    {
                        // Invalid names are only logged here; no dialog is shown by this method.
                        Logger.LogEvent($"Invalid user details entered. First Name: {UserDetails?.FirstName}. Last Name: {UserDetails?.LastName}.");
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                    // Any exception from the API, cache or navigation ends with the generic
                    // edit-profile error dialog, and the page stays open.
                    await ShowSimpleDialogMessage(_dialogMessages.EditProfile_ErrorOccurredEditingProfile);
                }
                finally
                {
                    // Restored in finally so the Save and Back commands work again after success,
                    // failure or an invalid entry.
                    CanNavigate = true;
                }
            }
        }

        #endregion
    }
}
