/*
 * Drives a country selection page: it builds a sorted list of countries from the regions of the
 * installed .NET cultures, preselects one, and lets the user confirm, close, or save the choice to
 * their profile. Initialize reads the mode, sets the title and close-button layout, remembers the
 * cached user country and flags the parameters so that OnNavigatedTo builds the list and picks the
 * first selection. Selecting a country marks it, fires a one-shot callback and, in the settings
 * mode, works out whether the change forces a new sign-in. OK and Close either hand the selection
 * back to the previous page or, in the settings mode, save it through the API, possibly after a
 * confirmation dialog whose result can also arrive through OnNavigatedTo. CanNavigate acts as a
 * busy flag checked by all three commands.
 */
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
using Nager.Country.Translation;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    public class CountryPickerViewModel : BaseViewModel
    {
        private readonly DialogMessages _dialogMessages;
        private readonly IApiService _apiService;
        /// <summary>
        /// Stays ManualPopup when no "mode" parameter arrives. ManualPopupFromSettings is the only
        /// mode that computes the sign-in rule and saves to the cloud; the other modes only return
        /// the selection.
        /// </summary>
        private ESelectCountryMode _mode = ESelectCountryMode.ManualPopup;
        private bool _showCloseButton;

        private LayoutOptions _titleAlignment;

        private string _title;
        private ObservableCollection<CountryListItem> _listItems;
        private CountryListItem _selectedListItem;
        /// <summary>
        /// Country read from the cache in Initialize. It is the baseline for the unsaved-changes
        /// check in ExecuteCloseCommand and for the sign-in rule in ExecuteCountrySelectedCommand.
        /// </summary>
        private CountryListItem _originalUserCountry;

        private ICommand _closeCommand;
        private ICommand _okCommand;
        private ICommand _countrySelectedCommand;
        /// <summary>
        /// One-shot callback: ExecuteCountrySelectedCommand invokes it and then sets it to null, so
        /// a later selection does not call it again unless it is assigned anew.
        /// </summary>
        private Action<CountryListItem> _onSelected;

        /// <summary>
        /// Written only by ExecuteCountrySelectedCommand in the settings mode and read by
        /// ExecuteOkCommand, which decides whether to ask first, and by SaveProfileInCloud, which
        /// decides whether to sign out after saving.
        /// </summary>
        private bool _userNeedsToLoginAgain = false;
        private string _signInAgainText = string.Empty;

        public CountryPickerViewModel(
            INavigationService navigationService,
            DialogMessages dialogMessages,
            IApiService apiService)
            : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;

            // The lambda awaits ExecuteOkCommand, which returns a Task, so the same method can
            // also be awaited from the save button of the unsaved-changes dialog in
            // ExecuteCloseCommand.
            this.OKCommand = new Command(async () => { await ExecuteOkCommand(null);});
            this.CloseCommand = new Command(ExecuteCloseCommand);
            this.CountrySelectedCommand = new Command(ExecuteCountrySelectedCommand);
        }

        public override async void Initialize(INavigationParameters parameters)
        {
            try
            {
                base.Initialize(parameters);

                // With a mode, only FirstTimePopup gets the "select your country" title. Without
                // one, the page behaves as a change dialog with a close button and _mode keeps its
                // ManualPopup default.
                if (parameters.ContainsKey("mode"))
                {
                    _mode = parameters.GetValue<ESelectCountryMode>("mode");

                    Title = _mode == ESelectCountryMode.FirstTimePopup
                        ? LanguageResources.SelectYourCountry
                        : LanguageResources.ChangeCountry;

                    // FirstTimePopup hides the close button and centres the title; every other
                    // mode shows the button and aligns the title to the start.
                    ShowCloseButton = (_mode != ESelectCountryMode.FirstTimePopup);
                    TitleAlignment = ShowCloseButton ? LayoutOptions.Start : LayoutOptions.Center;
                }
                else
                {
                    Title = LanguageResources.ChangeCountry;
                    ShowCloseButton = true;
                    TitleAlignment = LayoutOptions.Start;
                }

                var currentCountry = await Authentication.GetUserCountryFromCache();

                // Kept as the starting point, so later code can tell whether the user actually
                // picked a different country.
                _originalUserCountry = currentCountry;

                // OnNavigatedTo builds the list only when this flag is present and true. A later
                // navigation to this page without it, such as a return carrying a dialog
                // "message", keeps the existing ListItems and selection.
                parameters.Add("loadCountries", true);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(Initialize), "CountryPickerViewModel");
            }
        }

        public ICommand CloseCommand
        {
            get => _closeCommand;
            set
            {
                if (Equals(_closeCommand, value)) return;
                _closeCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand OKCommand
        {
            get => _okCommand;
            set
            {
                if (Equals(_okCommand, value)) return;
                _okCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand CountrySelectedCommand
        {
            get => _countrySelectedCommand;
            set
            {
                if (Equals(_countrySelectedCommand, value)) return;
                _countrySelectedCommand = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<CountryListItem> ListItems
        {
            get => _listItems;
            set
            {
                // ObservableCollection does not override Equals, so this is a reference check;
                // assigning a new collection with the same items still raises the change.
                if (Equals(ListItems, value)) return;
                SetProperty(ref _listItems, value);
            }
        }

        public CountryListItem SelectedListItem
        {
            get => _selectedListItem;
            set
            {
                if (Equals(_selectedListItem, value)) return;
                SetProperty(ref _selectedListItem, value);
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal)) return;
                SetProperty(ref _title, value);
            }
        }

        public bool ShowCloseButton
        {
            get => _showCloseButton;
            set
            {
                if (_showCloseButton == value) return;
                SetProperty(ref _showCloseButton, value);
            }
        }

        public LayoutOptions TitleAlignment
        {
            get => _titleAlignment;
            set
            {
                if (EqualityComparer<LayoutOptions>.Default.Equals(_titleAlignment, value)) return;
                SetProperty(ref _titleAlignment, value);
            }
        }

        public Action<CountryListItem> OnSelected
        {
            get => _onSelected;
            set
            {
                if (Equals(OnSelected, value)) return;
                _onSelected = value;
                OnPropertyChanged();
            }
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                base.OnNavigatedTo(parameters);

                // Builds the list and then picks the first selection. Both happen only on a
                // navigation that carries the flag set in Initialize.
                if (parameters.ContainsKey("loadCountries") && parameters.GetValue<bool>("loadCountries"))
                {
                    var countryList = new List<CountryListItem>();

                    try
                    {
                        var translationProvider = new TranslationProvider();

                        // The device culture decides whether names are translated; an English
                        // language code keeps the .NET DisplayName.
                        var culture = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();

                        // Each specific culture is turned into its region and Distinct removes
                        // repeats, since many cultures share one region (several languages of one
                        // country). If the list throws partway, the catch below rebuilds it from
                        // scratch, with the same Distinct.
                        foreach (var ri in CultureInfo.GetCultures(CultureTypes.SpecificCultures | CultureTypes.InstalledWin32Cultures)
                            .Select(ci => new RegionInfo(ci.Name)).Distinct())
                        {
                            // DisplayName is the default, and it stays when no translation is
                            // attempted or the translation call throws.
                            var translatedName = ri.DisplayName;

                            try
                            {
                                if (culture.TwoLetterISOLanguageName != "en")
                                {
                                    // Looks the name up by the ISO 3166 three-letter code (for
                                    // example "GBR" for the region "GB") in the device culture.
                                    // Only this call's exceptions are swallowed; a failure
                                    // elsewhere in the loop goes to the outer fallback.
                                    translatedName = translationProvider.GetCountryTranslatedName(ri.ThreeLetterISORegionName, culture);
                                }
                            }
                            catch
                            {
                                //  ignored 
                            }

                            // Name (the English name) is the key for matching a selection and the
                            // value sent to the server, DisplayName is what is shown and sorted
                            // on, and Code holds RegionInfo.Name, the two-letter region such as
                            // "GB".
                            countryList.Add(new CountryListItem
                            {
                                Name = ri.EnglishName,
                                DisplayName = translatedName ?? ri.DisplayName ?? ri.EnglishName,
                                Code = ri.Name
                            });
                        }
                    }
                    catch (Exception ex)
                    {

                        Logger.LogEvent("Could not get translated country list - falling back to .net english names. " + ex.Message, nameof(OnNavigatedTo), "CountryPickerViewModel");

                        // Drops any items added before the failure, so the fallback list holds no
                        // mix of translated and untranslated names.
                        countryList.Clear();

                        //  there was a problem (probably something to do with an invalid culture on iOS)
                        //  try again, but fallback to .NET DisplayNames (English) for country names.
                        foreach (var ri in CultureInfo.GetCultures(CultureTypes.SpecificCultures | CultureTypes.InstalledWin32Cultures)
                            .Select(ci => new RegionInfo(ci.Name)).Distinct())
                        {
                            // Regions with an empty DisplayName are left out here, while the first
                            // pass keeps them with EnglishName as the last fallback.
                            if (!string.IsNullOrEmpty(ri.DisplayName))
                            {
                                countryList.Add(new CountryListItem
                                {
                                    Name = ri.EnglishName,
                                    DisplayName = ri.DisplayName,
                                    Code = ri.Name
                                });
                            }
                        }
                    }

                    // The sort key is the shown name, so the order follows the translated names
                    // when translation succeeded, using the default culture-aware string
                    // comparison.
                    ListItems = new ObservableCollection<CountryListItem>(countryList
                        .OrderBy(x => x.DisplayName));

                    var currentCountryInCache = await Authentication.GetUserCountryFromCache();

                    // The initial selection is chosen by the first available source: an explicit
                    // country name, then a passed CountryListItem matched by its Name, then the
                    // cached country's Name, and last the device's country matched against Code.
                    // Any match goes through ExecuteCountrySelectedCommand, so it is marked
                    // Selected and feeds the sign-in rule.
                    if (parameters.ContainsKey("selectedUserCountryName"))
                    {
                        var name = parameters.GetValue<string>("selectedUserCountryName");

                        SelectedListItem = ListItems.FirstOrDefault(x => x.Name == name);

                        if (SelectedListItem != null)
                        {
                            ExecuteCountrySelectedCommand(SelectedListItem);
                        }
                    }
                    else if (parameters.ContainsKey("selectedUserCountry"))
                    {
                        var currentCountry = parameters.GetValue<CountryListItem>("selectedUserCountry");

                        SelectedListItem = ListItems.FirstOrDefault(x => x.Name == currentCountry.Name);

                        if (SelectedListItem != null)
                        {
                            ExecuteCountrySelectedCommand(SelectedListItem);
                        }
                    }
                    else if (!string.IsNullOrEmpty(currentCountryInCache.Name))
                    {
                        try
                        {
                            SelectedListItem = ListItems.FirstOrDefault(x => x.Name == currentCountryInCache.Name);

                            if (SelectedListItem != null)
                            {
                                ExecuteCountrySelectedCommand(SelectedListItem);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.LogException(ex, nameof(OnNavigatedTo), typeof(CountryPickerViewModel).ToString());
                        }
                    }
                    else
                    {
                        try
                        {
                            // Here the comparison is against Code rather than Name, so a device
                            // country of "GB" selects the item built from that region. If nothing
                            // matches, no item is selected.
                            var currentCountry = DependencyService.Get<ILocalize>().GetCountry();

                            SelectedListItem = ListItems.FirstOrDefault(x => x.Code == currentCountry);

                            if (SelectedListItem != null)
                            {
                                ExecuteCountrySelectedCommand(SelectedListItem);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.LogException(ex, nameof(OnNavigatedTo), typeof(CountryPickerViewModel).ToString());
                        }
                    }
                }

                // Result returned from the common dialog. Only the change-country sign-in
                // message's "Button2" result acts, by saving; any other result or id is ignored.
                if (parameters.ContainsKey("message"))
                {
                    var dialogMessage = parameters.GetValue<DialogMessage>("message");

                    if (dialogMessage.Id == _dialogMessages.ChangeCountryLogInAgain.Id)
                    {
                        switch (dialogMessage.Result)
                        {
                            case "Button2":

                                Logger.LogEvent("User has chosen to save and log in again.", nameof(OnNavigatedTo), "CountryPickerViewModel");

                                try
                                {
                                    // Blocks the commands while the save runs. The finally
                                    // restores CanNavigate even if the save throws, although
                                    // SaveProfileInCloud catches its own errors.
                                    CanNavigate = false;

                                    await SaveProfileInCloud();
                                }
                                finally
                                {
                                    CanNavigate = true;
                                }

                                break;

                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedTo), "CountryPickerViewModel");
            }
        }

        private void ExecuteCountrySelectedCommand(object obj)
        {
            // Ignores the call while another command holds the busy flag. The calls made from
            // OnNavigatedTo are skipped in that case as well, so no item is marked.
            if (CanNavigate != true) return;
            CanNavigate = false;

            try
            {
                // Clears every flag first, so at most one item shows as selected after this
                // method.
                foreach (var item in ListItems)
                {
                    item.Selected = false;
                }

                var selectedItem = obj as CountryListItem;

                selectedItem.Selected = true;

                SelectedListItem = selectedItem;

                OnSelected?.Invoke(selectedItem);

                if (OnSelected != null)
                {
                    OnSelected = null;
                }

                // Only the settings mode evaluates the sign-in rule; in other modes the previous
                // _userNeedsToLoginAgain and _signInAgainText are left as they were.
                if (_mode != ESelectCountryMode.ManualPopupFromSettings ||
                    selectedItem.DisplayName == null) return;

                if (!string.IsNullOrEmpty(_originalUserCountry?.Name))
                {
                    // Membership is tested by English Name on both sides, the same key sent to the
                    // server.
                    var userIsOnSocialOnlyCountry = Constants.COUNTRIES_WITH_SOCIAL_ONLY_LOGIN
                        .Contains(_originalUserCountry.Name);

                    var newCountryIsOnSocialOnlyCountry = Constants.COUNTRIES_WITH_SOCIAL_ONLY_LOGIN
                        .Contains(selectedItem.Name);

                    //  if the countries are on the same type of login, just allow them, otherwise log them out and ask them to log in again.
                    if (userIsOnSocialOnlyCountry != newCountryIsOnSocialOnlyCountry)
                    {
                        // Example: the original country is in the social-only list and the new one
                        // is not, so the two flags differ, sign-in is required, and the text names
                        // both countries.
                        _userNeedsToLoginAgain = true;
                        _signInAgainText = string.Format(LanguageResources.ChangingYourCountryRequiresYouToSignInAgain, _originalUserCountry.DisplayName, selectedItem.DisplayName);
                    }
                    else
                    {
                        _userNeedsToLoginAgain = false;
                        _signInAgainText = string.Empty;
                    }
                }
                else
                {
                    // With no known original country, a new sign-in is required only when the new
                    // country is social-only; the text then names just the new country.
                    if (Constants.COUNTRIES_WITH_SOCIAL_ONLY_LOGIN.Contains(selectedItem.Name))
                    {
                        _userNeedsToLoginAgain = true;

                        _signInAgainText = string.Format(LanguageResources.ChangingYourCountryRequiresYouToSignInAgain1, selectedItem.DisplayName);
                    }
                    else
                    {
                        _userNeedsToLoginAgain = false;

                        _signInAgainText = string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteCountrySelectedCommand), "CountryPickerViewModel");
            }
            finally
            {
                // Runs on every path, including the early return in non-settings modes, so the
                // busy flag is always released.
                CanNavigate = true;
            }
        }


        private async Task ExecuteOkCommand(object obj)
        {
            if (CanNavigate != true) return;
            CanNavigate = false;

            try
            {
                switch (_mode)
                {
                    case ESelectCountryMode.ManualPopupFromSettings:

                        // The sign-in prompt appears only when both the flag and its text are set;
                        // otherwise the country is saved straight away.
                        if (_userNeedsToLoginAgain && !string.IsNullOrEmpty(_signInAgainText))
                        {
                            var dialogMessage = _dialogMessages.ChangeCountryLogInAgain;
                            // Writes the detail onto the dialog message object held by
                            // _dialogMessages, so any later use of that object sees this text.
                            dialogMessage.Detail = _signInAgainText;

                            var commonDialogConfig = new CommonDialogConfig(dialogMessage.Title,
                                dialogMessage.Detail, "", nameof(ExecuteOkCommand))
                            {
                                Buttons = new List<MobileControls.Model.ControlModels.DialogButton>
                                {
                                    new MobileControls.Model.ControlModels.DialogButton
                                    {
                                        // The Cancel button has no action, so choosing it saves
                                        // nothing and leaves this page open with the new
                                        // selection.
                                        ButtonText = LanguageResources.Cancel,
                                    },
                                    new MobileControls.Model.ControlModels.DialogButton
                                    {
                                        ButtonText = LanguageResources.OkSave,
                                        IsBold = true,
                                        TextColor = Color.FromHex("#72246C"),
                                        ButtonAction = async () =>
                                        {
                                            // Saves the country; SaveProfileInCloud then signs the
                                            // user out because _userNeedsToLoginAgain is true.
                                            Logger.LogEvent("User has chosen to save and log in again.", nameof(OnNavigatedTo), "CountryPickerViewModel");

                                            try
                                            {
                                                CanNavigate = false;

                                                await SaveProfileInCloud();
                                            }
                                            finally
                                            {
                                                CanNavigate = true;
                                            }
                                        }
                                    }
                                }
                            };

                            var param = new NavigationParameters();
                            param.Add("commonDialogConfig", commonDialogConfig);

                            // CanNavigate is released in the finally once this call returns, so
                            // the dialog's button actions run against a free busy flag.
                            await NavigationService.NavigateAsync("CommonDialog", param);
                        }
                        else
                        {
                            await SaveProfileInCloud();
                        }

                        break;
                    default:
                        // Outside the settings mode nothing is saved: the mode and the current
                        // selection go back to the previous page, which handles them.
                        var parameters = new NavigationParameters { { "mode", _mode }, { "selectedUserCountry", SelectedListItem } };
                        Logger.LogEvent("Item selected. Selected Picker Item: " + SelectedListItem.Name + ".", nameof(ExecuteOkCommand), "CountryPickerViewModel");
                        await NavigationService.GoBackAsync(parameters);
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteOkCommand), "CountryPickerViewModel");
            }
            finally
            {
                CanNavigate = true;
            }
        }

        private async void ExecuteCloseCommand(object obj)
        {
            if (CanNavigate != true)
            {
                return;
            }

            CanNavigate = false;

            try
            {
                //  check changes have been made
                if ((_mode == ESelectCountryMode.ManualPopup || _mode == ESelectCountryMode.ManualPopupFromSettings) && _originalUserCountry.DisplayName != SelectedListItem.DisplayName)
                {
                    var config = new CommonDialogConfig(LanguageResources.UnsavedChanges,
                        LanguageResources.UnsavedChangesDetail, "", nameof(ExecuteCloseCommand))
                    {
                        Buttons = new List<MobileControls.Model.ControlModels.DialogButton>
                        {
                            new MobileControls.Model.ControlModels.DialogButton
                            {
                                ButtonText = LanguageResources.DiscardChanges,
                                ButtonAction = async () =>
                                {
                                    await Task.Delay(100);

                                    Logger.LogEvent("User has chosen to discard their changes.  Going back.", nameof(OnNavigatedTo), "CountryPickerViewModel");

                                    await NavigationService.GoBackAsync();
                                }
                            },
                            new MobileControls.Model.ControlModels.DialogButton
                            {
                                ButtonText = LanguageResources.SaveChanges,
                                IsBold = true,
                                TextColor = Color.FromHex("#72246C"),
                                ButtonAction = async () =>
                                {
                                    // Saving reuses ExecuteOkCommand, so it follows the same
                                    // settings-mode or return path as the OK button.
                                    Logger.LogEvent("User has chosen to save before leaving.", nameof(OnNavigatedTo), "CountryPickerViewModel");

                                    await Task.Delay(100);

                                    await ExecuteOkCommand(null);
                                }
                            }
                        }
                    };

                    var param = new NavigationParameters();
                    param.Add("commonDialogConfig", config);

                    await NavigationService.NavigateAsync("CommonDialog", param);
                }
                else
                {
                    // With no change to save, the current selection is returned exactly as the OK
                    // button would return it outside the settings mode.
                    var parameters = new NavigationParameters { { "mode", _mode }, { "selectedUserCountry", SelectedListItem } };
                    Logger.LogEvent("Item selected. Selected Picker Item: " + SelectedListItem.Name + ".", nameof(ExecuteCloseCommand), "CountryPickerViewModel");
                    await NavigationService.GoBackAsync(parameters);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteCloseCommand), "CountryPickerViewModel");
            }
            finally
            {
                CanNavigate = true;
            }
        }

        private async Task SaveProfileInCloud()
        {
            try
            {
                // The user's first and last name come from the cache because the edit request
                // resends them alongside the new country.
                var userDetails = await Authentication.GetUserFromCache();

                // Without internet the method shows a toast and stops: nothing is sent, the cache
                // is not touched and the page stays open.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    DependencyService.Get<IToast>().ShowToast(LanguageResources.NoInternetTitle, ToastDuration.Long, "#D7324F");
                    return;
                }

                // The loading indicator is disposed when the block ends, whether by return, normal
                // exit or exception, before any error dialog appears.
                using (_dialogs.Loading(LanguageResources.Saving))
                {
                    var request = new EditProfileRequest
                    {
                        FirstName = userDetails.FirstName,
                        LastName = userDetails.LastName,
                        Country = SelectedListItem.Name
                    };

                    Logger.LogEvent("Calling API to update user details",
                        nameof(SaveProfileInCloud), typeof(EditProfilePageViewModel).ToString());

                    await _apiService.EditProfile(request);

                    Logger.LogEvent("User Details updated from API OK",
                        nameof(SaveProfileInCloud), typeof(EditProfilePageViewModel).ToString());

                    //  now we know the changes have been saved to the server, save the new user details in local cache
                    await Authentication.UpdateUserCountryInCache(SelectedListItem);

                    try
                    {
                        //  if we got to here without an exception being thrown, the request was successful, so if we need to log the user out and log them in again, then do so now.
                        //  they won't be able to browse back to this page, as they'll be sent back to the login page.
                        if (_userNeedsToLoginAgain)
                        {
                            //  logout the user and don't reset the country, as this has been done in the cloud.
                            await (Application.Current as App).SignOutUser();
                            // Returning here skips GoBackAsync, because signing out takes the user
                            // to the login page. An exception from the sign-out is swallowed and
                            // the method then goes back as it would without a sign-in.
                            return;
                        }
                    }
                    catch
                    {
                    }

                    await NavigationService.GoBackAsync();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(SaveProfileInCloud), "CountryPickerViewModel");

                // Any failure in the API call, cache update or navigation is logged and then
                // reported with the edit-profile error message.
                await ShowSimpleDialogMessage(_dialogMessages.EditProfile_ErrorOccurredEditingProfile);
            }
        }
    }
}
