/*
 * Lets the user view and change a four-part voice confirmation PIN held on the cached user.
 * Initialize loads the cached user, keeps a clone as the baseline, and splits its PIN string into
 * the VoicePin parts, one character per part. Two paths run SaveVoicePin: the update command and
 * the save button of the unsaved-changes dialog. SaveVoicePin needs internet access and four valid
 * parts; it sends the joined PIN to the API, writes it to the cached user and goes back. The back
 * command compares the joined parts with the baseline, and when they differ it opens a dialog page
 * offering discard or save instead of going straight back. CanNavigate is cleared for the length
 * of each command so a second tap is ignored.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using TorreVia.Common.Constants;
using TorreVia.Common.Utils;
using TorreVia.Interfaces;
using TorreVia.Model;
using MobileControls.Common;
using MobileControls.Common.DependancyService;
using MobileControls.Common.Utils;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using DialogMessages = TorreVia.Common.Constants.DialogMessages;

namespace TorreVia.ViewModels
{
    public class VoiceConfirmationPinViewModel: BaseViewModel
    {
        private readonly DialogMessages _dialogMessages;
        
        private ICommand _backCommand;
        /// <summary>
        /// Clone of the cached user taken in Initialize. The back command compares the current
        /// parts against its VoicePin to detect unsaved edits, and nothing here refreshes it after
        /// a save.
        /// </summary>
        private User _origionalUserDetails;
        private User _userDetails;
        private ICommand _updateCommand;
        /// <summary>
        /// Starts as an empty instance so bindings have an object before Initialize replaces it
        /// with the split cached PIN.
        /// </summary>
        private VoicePin _voicePin = new VoicePin();
        private readonly IApiService _apiService;

        public VoiceConfirmationPinViewModel(IApiService apiService, DialogMessages dialogMessages, INavigationService navigationService) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;
            BackCommand = new Command(ExecuteBackCommand);
            UpdateCommand = new Command(ExecuteUpdateCommand);
        }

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

        public User UserDetails
        {
            get => _userDetails;
            set
            {
                if (Equals(_userDetails, value)) return;
                SetProperty(ref _userDetails, value);
            }
        }

        public VoicePin VoicePin
        {
            get => _voicePin;
            set
            {
                if (Equals(_voicePin, value)) return;
                SetProperty(ref _voicePin, value);
            }
        }

        /// <summary>
        /// Being async void, this returns to its caller at the first await, and UserDetails and
        /// VoicePin are set later, raising change notifications then. Each part takes one character
        /// by index and falls back to an empty string past the end, so a PIN "47" gives Part1 "4",
        /// Part2 "7" and empty Part3 and Part4. A null cached user or null PIN string throws on
        /// access, which lands in the catch and is only logged.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            try
            {
                base.Initialize(parameters);
                UserDetails = await Authentication.GetUserFromCache();
                _origionalUserDetails = UserDetails.Clone();
                VoicePin = new VoicePin
                           {
                               Part1 = UserDetails.VoicePin.Length > 0 ? UserDetails.VoicePin[0].ToString() : string.Empty,
                               Part2 = UserDetails.VoicePin.Length > 1 ? UserDetails.VoicePin[1].ToString() : string.Empty,
                               Part3 = UserDetails.VoicePin.Length > 2 ? UserDetails.VoicePin[2].ToString() : string.Empty,
                               Part4 = UserDetails.VoicePin.Length > 3 ? UserDetails.VoicePin[3].ToString() : string.Empty
                           };
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        public async void ExecuteUpdateCommand(object obj)
        {
            // CanNavigate blocks a second tap while the save is awaited, and the finally restores
            // it whether the save succeeds, fails or navigates away.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Logger.LogEvent("User has pressed the save button", nameof(ExecuteUpdateCommand), typeof(VoiceConfirmationPinViewModel).ToString());
                    await SaveVoicePin();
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

        private async void ExecuteBackCommand(object obj)
        {
            Logger.LogEvent("User has pressed the back button.", nameof(ExecuteBackCommand));
            
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Joins the parts exactly as SaveVoicePin does, so an untouched PIN compares
                    // equal. With an original of "47" and parts "4", "7", "", "" the result is
                    // "47" and the page goes straight back, while typing "1" into Part3 gives
                    // "471" and the dialog is shown.
                    var pin = VoicePin.Part1 + VoicePin.Part2 + VoicePin.Part3 + VoicePin.Part4;

                    if (_origionalUserDetails.VoicePin != pin)
                    {
                        // The dialog is not shown directly; its texts and buttons are packed into
                        // a config that the dialog page receives as a navigation parameter.
                        var config = new MobileControls.Models.CommonDialogConfig(Resx.LanguageResources.UnsavedChanges, Resx.LanguageResources.UnsavedChangesDetail,
                                                                     string.Empty, nameof(ExecuteBackCommand));
                        var buttons = new System.Collections.Generic.List<MobileControls.Model.ControlModels.DialogButton>
                                      {
                                          new MobileControls.Model.ControlModels.DialogButton
                                          {
                                              ButtonText = Resx.LanguageResources.DiscardChanges,
                                              ButtonAction = async () =>
                                                             {
                                                                 // This action runs when the dialog button is
                                                                 // pressed, outside the CanNavigate guard of this
                                                                 // method, and waits 100 ms before going back.
                                                                 await Task.Delay(100);
                                                                 Logger.LogEvent("User has chosen to discard changes - going back", nameof(ExecuteBackCommand),typeof(VoiceConfirmationPinViewModel).ToString());
                                                                 await NavigationService.GoBackAsync();
                                                                 
                                                             }
                                          },
                                          new MobileControls.Model.ControlModels.DialogButton
                                          {
                                              ButtonText = Resx.LanguageResources.SaveChanges,
                                              IsBold = true,
                                              TextColor = Color.FromHex("#72246C"),
                                              ButtonAction = async () =>
                                                             {
                                                                 Logger.LogEvent("User has chosen to save changes before leaving", nameof(ExecuteBackCommand),typeof(VoiceConfirmationPinViewModel).ToString());
                                                                 // Goes through the same internet and validation
                                                                 // checks as the update command, and only navigates
                                                                 // back once the save succeeds.
                                                                 await SaveVoicePin();
                                                                 
                                                             }
                                          }
                                      };
                        
                        config.Buttons = buttons;

                        var param = new NavigationParameters
                                    {
                                        {"commonDialogConfig",config}
                                    };


                        await NavigationService.NavigateAsync("CommonDialog", param);


                    }else
                    {
                        // Nothing changed, so no prompt is needed.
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
        /// Order matters here: the API call must complete without throwing before UserDetails and
        /// the cache are changed. A failed call therefore leaves the local PIN untouched and shows
        /// the error dialog from the catch. Without internet only a toast is shown, and if any part
        /// fails validation nothing happens here at all.
        /// </summary>
        private async Task SaveVoicePin()
        {
            try
            {
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    DependencyService.Get<IToast>().ShowToast(Resx.LanguageResources.NoInternetTitle, ToastDuration.Long, "#D7324F", ToastLocation.Bottom);
                }
                else
                {
                    // The four checks are joined with &&, so validation stops at the first failing
                    // part.
                    if (VoicePin.ValidateProperty(nameof(VoicePin.Part1)) && VoicePin.ValidateProperty(nameof(VoicePin.Part2))
                                                                         && VoicePin.ValidateProperty(nameof(VoicePin.Part3)) && VoicePin.ValidateProperty(nameof(VoicePin.Part4)))
                    {
                        // The loading indicator stays up until the using block ends, covering the
                        // cache write and navigation, and is disposed even if anything inside
                        // throws.
                        using(_dialogs.Loading(Resx.LanguageResources.Saving))
                        {
                            var pin = VoicePin.Part1 + VoicePin.Part2 + VoicePin.Part3 + VoicePin.Part4;
                            Logger.LogEvent("Calling Api to update voice pin.");
                            await _apiService.UpdateVoicePin(pin);
                            Logger.LogEvent("Voice pin updated OK");

                            // Changed in memory only after the API accepted the PIN, then
                            // persisted so the next Initialize reads the new value.
                            UserDetails.VoicePin = pin;
                            
                            Logger.LogEvent("Storing voice pin to local storage");
                            await Authentication.UpdateUserInCache(UserDetails);
                            Logger.LogEvent("Local storage updated successfully - going back");
                            DependencyService.Get<IToast>().ShowToast(Resx.LanguageResources.ConfirmationPinUpdated, ToastDuration.Long, "#D7324F", ToastLocation.Bottom);
                            await NavigationService.GoBackAsync();
                           
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                await ShowSimpleDialogMessage(_dialogMessages.EditProfile_ErrorOccurredUpdatingVoicePin);
            }
        }
    }
}
