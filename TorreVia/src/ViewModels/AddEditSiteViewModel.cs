/*
 * View model for a screen that either adds a new site or renames an existing one. Initialize reads
 * optional navigation parameters to pick the mode, keep a clone of the incoming site for change
 * detection, and record where cancelling should return to. Next validates the name and checks it
 * against the "Sites" list cached in Akavache's LocalMachine store. In add mode it then hands a
 * clone to the TimeZonePicker page; in edit mode it calls the API and rewrites the cached entry.
 * Close pushes a CommonDialog page whose buttons call back into CancelAndGoBack,
 * DiscardChangesAndGoBack or SaveChangesBeforeLeaving. All three commands share the inherited
 * CanNavigate flag, so a second tap while one is running is ignored.
 */
using Acr.UserDialogs;
using Akavache;
using TorreVia.Common.Constants;
using TorreVia.Interfaces;
using TorreVia.Model;
using TorreVia.Resx;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using MobileControls.Common.DependancyService;
using MobileControls.Common.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using MobileControls.Common;

namespace TorreVia.ViewModels
{
    public class AddEditSiteViewModel : BaseViewModel
    {
        #region Fields

        private readonly IApiService _apiService;
        private readonly DialogMessages _dialogMessages;

        /// <summary>
        /// Bound to the view; it starts as an empty DirectSite so bindings have an object before
        /// Initialize supplies the real one.
        /// </summary>
        private DirectSite _siteDetails = new DirectSite();
        /// <summary>
        /// Cloned from the incoming site before its name is cleaned up. ExecuteCloseCommand
        /// compares only its trimmed Name with SiteDetails to decide whether edits are unsaved.
        /// </summary>
        private DirectSite _originalSite = new DirectSite();
        private bool _isEditMode;
        /// <summary>
        /// Read only by CancelAndGoBack, which uses it together with _lastAddedSiteId to choose how
        /// to leave.
        /// </summary>
        private bool _isGoBackToRoot;
        /// <summary>
        /// Stays Guid.Empty unless a "siteId" parameter arrives.
        /// </summary>
        private Guid _lastAddedSiteId;
        private ICommand _closeCommand;
        private ICommand _nextCommand;
        private ICommand _showInfocardsCommand;

        #endregion

        #region Constructor

        public AddEditSiteViewModel(INavigationService navigationService, IApiService apiService, DialogMessages dialogMessages)
            : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;
            CloseCommand = new Command(ExecuteCloseCommand);
            NextCommand = new Command(ExecuteNextCommand);
            ShowInfocardsCommand = new Command(ExecuteShowInfocardsCommand);
        }

        #endregion

        #region Commands

        /// <summary>
        /// The command properties raise change notifications only when replaced; the constructor
        /// sets each one once.
        /// </summary>
        public ICommand CloseCommand
        {
            get => _closeCommand;
            set
            {
                if (Equals(_closeCommand, value))
                    return;

                _closeCommand = value;
                OnPropertyChanged(nameof(CloseCommand));
            }
        }
        public ICommand NextCommand
        {
            get => _nextCommand;
            set
            {
                if (Equals(_nextCommand, value))
                    return;

                _nextCommand = value;
                OnPropertyChanged(nameof(NextCommand));
            }
        }
        public ICommand ShowInfocardsCommand
        {
            get => _showInfocardsCommand;
            set
            {
                if (Equals(_showInfocardsCommand, value))
                    return;

                _showInfocardsCommand = value;
                OnPropertyChanged(nameof(ShowInfocardsCommand));
            }
        }

        #endregion

        #region Bound Properties

        public DirectSite SiteDetails
        {
            get { return _siteDetails; }
            set
            {
                if (Equals(_siteDetails, value))
                    return;

                SetProperty(ref _siteDetails, value);
            }
        }
        public bool IsEditMode
        {
            get => _isEditMode;
            set
            {
                if (_isEditMode == value)
                    return;

                SetProperty(ref _isEditMode, value);
            }
        }

        #endregion

        #region Navigation    

        /// <summary>
        /// Every key is optional. Missing keys leave the defaults: add mode, a plain back
        /// navigation on cancel, and an empty last-added id.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                #region Check parameter has value of ".....".                

                // The parameter can only switch edit mode on; a false value leaves the default
                // false.
                if (parameters.ContainsKey("isEditMode"))
                {
                    bool isEditMode = parameters.GetValue<bool>("isEditMode"); ;
                    if (isEditMode)
                    {
                        IsEditMode = true;
                    }
                }

                if (parameters.ContainsKey("site"))
                {
                    var site = parameters.GetValue<DirectSite>("site");
                    // We create an original copy of the site to use if the user cancels changes.
                    _originalSite = site.Clone();
                    // Any name that is not made solely of ASCII letters and spaces is blanked, so
                    // the user has to retype it. For example, "Site 2" becomes "", and so does an
                    // empty name, because the pattern needs at least one character. The clone
                    // taken above keeps the original text.
                    if (!Regex.IsMatch(site.Name, "^[a-zA-Z ]+$", RegexOptions.CultureInvariant))
                    {
                        site.Name = string.Empty;
                    }
                    // Assigned after cleaning, so the view shows the blanked name.
                    SiteDetails = site;
                }

                if (parameters.ContainsKey("goBackToRoot"))
                {
                    _isGoBackToRoot = parameters.GetValue<bool>("goBackToRoot");
                }

                if (parameters.ContainsKey("siteId"))
                {
                    _lastAddedSiteId = parameters.GetValue<Guid>("siteId");
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Any exception stops the remaining keys from being read. For example, a failure
                // on "site" leaves goBackToRoot and siteId at their defaults.
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// async void, so only the try block stops exceptions from escaping. When "showInfoCards"
        /// is true, the whole incoming parameter set is forwarded to InfoCardPage after a 100 ms
        /// pause.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                if (parameters.ContainsKey("showInfoCards"))
                {
                    bool showInfoCards = parameters.GetValue<bool>("showInfoCards");
                    if (showInfoCards)
                    {
                        await Task.Delay(100);
                        await NavigationService.NavigateAsync("InfoCardPage", parameters);
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            finally
            {
                // Runs whether or not info cards were shown, so commands are re-enabled each time
                // this page is navigated to.
                CanNavigate = true;

            }
        }

        #endregion

        #region Functions

        /// <summary>
        /// This function handles the navigating to the info cards.
        /// </summary>
        /// <param name="obj">The object hooked into the command.</param>
        private async void ExecuteShowInfocardsCommand(object obj)
        {
            // Logged before the guard, so ignored repeat taps are still recorded. The id prints as
            // "NEW SITE" when it equals Guid.Empty.
            Logger.LogEvent($"User has pressed the open info card button. " +
                $"Site Id: {(SiteDetails?.Id == Guid.Empty ? "NEW SITE" : SiteDetails?.Id.ToString())}");

            // Prevent this from running multiple times a trigger.
            if (!CanNavigate)
                return;

            // Cleared before the first await; the finally block restores it even if navigation
            // throws.
            CanNavigate = false;

            try
            {
                var parameters = new NavigationParameters();
                // The info card page receives the add-site card list under the "cardsList" key.
                parameters.Add("cardsList", InfoCardLists.AddSiteInfoCards);
                await NavigationService.NavigateAsync("InfoCardPage", parameters);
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

        /// <summary>
        /// This function handles the closing of the current view.
        /// </summary>
        /// <param name="obj">The object hooked into the command.</param>
        private async void ExecuteCloseCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the close button. " +
                $"Site Id: {(SiteDetails?.Id == Guid.Empty ? "NEW SITE" : SiteDetails?.Id.ToString())}");

            // Prevent this from running multiple times a trigger.
            if (!CanNavigate)
                return;

            CanNavigate = false;

            try
            {
                // When adding a site, ask the user to confirm cancelling.
                if (!IsEditMode)
                {
                    // In add mode the confirmation is always shown, whatever has been typed. "Yes"
                    // runs CancelAndGoBack and "No" has no action. The method returns once the
                    // dialog page is pushed, so its finally block re-enables commands before
                    // either button can run.
                    var config = new CommonDialogConfig(LanguageResources.AreYouSureTitle, LanguageResources.AreYouSureCancelAddSiteDetail,
                        "", nameof(ExecuteCloseCommand))
                    {
                        Buttons = new List<DialogButton>()
                {
                    { new DialogButton { ButtonText = LanguageResources.No } },
                    { new DialogButton { ButtonText = LanguageResources.Yes, IsBold = true,
                        TextColor = Color.FromHex("#72246C"), ButtonAction = CancelAndGoBack } }
                },
                    };

                    await NavigationService.NavigateAsync("CommonDialog",
                        new NavigationParameters { { "commonDialogConfig", config } });
                    return;
                }

                // Display confirm cancel dialog/toast.
                if (IsEditMode && _originalSite.Name.Trim() != SiteDetails.Name.Trim())
                {
                    // Reached only in edit mode when the trimmed names differ. The comparison is
                    // case-sensitive: "Farm" against "Farm " counts as unchanged, but "farm"
                    // counts as changed. An unchanged name skips both dialogs and goes straight
                    // back.
                    var config = new CommonDialogConfig(LanguageResources.UnsavedChanges, LanguageResources.UnsavedChangesDetail,
                        "", nameof(ExecuteCloseCommand))
                    {
                        Buttons = new List<DialogButton>()
                {
                    { new DialogButton { ButtonText = LanguageResources.DiscardChanges, ButtonAction = DiscardChangesAndGoBack } },
                    { new DialogButton { ButtonText = LanguageResources.SaveChanges, IsBold = true,
                        TextColor = Color.FromHex("#72246C"), ButtonAction = SaveChangesBeforeLeaving } }
                },
                    };


                    await NavigationService.NavigateAsync("CommonDialog",
                        new NavigationParameters { { "commonDialogConfig", config } });
                    return;
                }

                // Close off the window.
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

        /// <summary>
        /// This function handles the navigating to <see cref="TimeZonePicker"/> view.
        /// </summary>
        /// <param name="obj">The object hooked into the command.</param>
        private async void ExecuteNextCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the next button. " +
                $"Site Id: {(SiteDetails?.Id == Guid.Empty ? "NEW SITE" : SiteDetails?.Id.ToString())}");

            // Prevent this from running multiple times a trigger.
            if (!CanNavigate)
                return;

            CanNavigate = false;

            try
            {
                // Validate the current view.
                if (SiteDetails.ValidateProperty(nameof(SiteDetails.Name)))
                {
                    // Get all site and validate that the site name doesn't already exist.
                    List<DirectSite> directSites = await Akavache.BlobCache.LocalMachine
                          .GetObject<List<DirectSite>>("Sites")
                          .Catch(Observable.Return(new List<DirectSite>()));

                    // The Catch turns a missing or unreadable "Sites" key into an empty list; this
                    // check also covers a stored null, so the duplicate test always has a list to
                    // scan.
                    if (directSites == null)
                        directSites = new List<DirectSite>();

                    bool siteNameExists = false;
                    if (IsEditMode)
                    {
                        // The edited site's own Id is excluded, so keeping or re-casing its
                        // current name is not a clash. Renaming a site "North" to "north " on the
                        // same Id passes.
                        siteNameExists = directSites.Any(x => x.Name != null && x.Name.Trim()
                            .Equals(SiteDetails.Name.Trim(), StringComparison.OrdinalIgnoreCase) && x.Id != SiteDetails.Id);
                    }
                    else
                    {
                        // With no own entry to exclude, any cached name equal after trimming and
                        // ignoring case blocks the add. For example, "north " is rejected when
                        // "North" exists.
                        siteNameExists = directSites.Any(x => x.Name != null && x.Name.Trim()
                            .Equals(SiteDetails.Name.Trim(), StringComparison.OrdinalIgnoreCase));
                    }

                    // If site name exits, show error. Otherwise move forward.
                    if (siteNameExists)
                    {
                        Logger.LogEvent($"Cannot create/update site, site name already exists. " +
                            $"Site Name: {SiteDetails?.Name}. Site Id: {(SiteDetails?.Id == Guid.Empty ? "NEW SITE" : SiteDetails?.Id.ToString())}");

                        // The page stays open so the user can change the name.
                        await ShowSimpleDialogMessage(_dialogMessages.SiteNameAlreadyExists);
                    }
                    else
                    {
                        // If we're in edit mode then make the call to update the site.
                        if (IsEditMode)
                        {
                            // The loading overlay is disposed when RenameSite returns. RenameSite
                            // handles its own exceptions, so the overlay closes on failure as
                            // well.
                            using (_dialogs.Loading(LanguageResources.Saving,
                                maskType: MaskType.Black))
                            {
                                await RenameSite();
                            }
                        }
                        else
                        {
                            // A clone is passed on, so changes made on the picker page do not
                            // reach this page's SiteDetails.
                            await NavigationService.NavigateAsync("TimeZonePicker",
                               new NavigationParameters { { "site", SiteDetails.Clone() } });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in this flow shows the add-site error message in both modes,
                // including a failed cache read or dialog; the exception is then logged.
                await ShowSimpleDialogMessage(_dialogMessages.AddSite_ErrorOccurredAddingSite);
                Logger.LogException(ex);
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Function handles the editing of a site.
        /// </summary>
        /// <returns></returns>
        private async Task RenameSite()
        {
            // Checked before any API call. When offline, only a toast is shown and the page stays
            // where it is.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                // No internet, so show toast notification.
                DependencyService.Get<IToast>().ShowToast(LanguageResources.NoInternetTitle, ToastDuration.Short, "#D7324F");
                return;
            }

            try
            {
                Logger.LogEvent($"Calling API to update site. Site Id: {SiteDetails?.Id}.");
                // Only Id, Name, coordinates and TimeZoneId are sent to the API.
                await _apiService.UpdateSite(new AddEditDirectSite
                {
                    Id = SiteDetails.Id,
                    Name = SiteDetails.Name,
                    Latitude = SiteDetails.Latitude,
                    Longitude = SiteDetails.Longitude,
                    TimeZoneId = SiteDetails.TimeZoneId,
                });

                Logger.LogEvent($"Successfully returned from API.  Updating cache. Site Id: {SiteDetails?.Id}.");
                // The cache is re-read only after the API call succeeds, so a failed update leaves
                // local storage untouched.
                List<DirectSite> directSites = await Akavache.BlobCache.LocalMachine
                    .GetObject<List<DirectSite>>("Sites")
                    .Catch(Observable.Return(new List<DirectSite>()));

                // Name, Timezone and TimeZoneId are copied onto the cached entry with the same Id,
                // and the whole list is written back under "Sites".
                DirectSite site = directSites.FirstOrDefault(h => h.Id == SiteDetails.Id);
                site.Name = SiteDetails.Name;
                site.Timezone = SiteDetails.Timezone;
                site.TimeZoneId = SiteDetails.TimeZoneId;
                await Akavache.BlobCache.LocalMachine
                    .InsertObject("Sites", directSites);
                Logger.LogEvent($"Local storage updated successfully. Site Id: {SiteDetails?.Id}.");

                #region Navigate Back                

                var navParam = new NavigationParameters();

                // The updated cached object is returned to the previous page under "site".
                navParam.Add("site", site);

                Logger.LogEvent("Navigating back from AddEditSiteViewModel.");
                await NavigationService.GoBackAsync(navParam);

                #endregion
            }
            catch (Exception ex)
            {
                // Failures from the API, the cache or navigation all reach HandleError with the
                // rename-specific message.
                HandleError(ex, nameof(RenameSite), nameof(AddEditSiteViewModel), _dialogMessages.AddSite_ErrorOccurredRenamingSite);
            }
        }

        /// <summary>
        /// Runs from the add-mode dialog's "Yes" button rather than through a guarded command, so
        /// it sets and restores CanNavigate itself.
        /// </summary>
        private async Task CancelAndGoBack()
        {
            // Prevent this from running multiple times a trigger.
            CanNavigate = false;

            try
            {
                #region Navigate Back

                Logger.LogEvent("Navigating back from AddEditSiteViewModel.");
                // When set, navigation goes through GoBackToRootOrOverview with the last-added id,
                // which is Guid.Empty if no "siteId" parameter was given. Otherwise it pauses 100
                // ms and goes back one page.
                if (_isGoBackToRoot)
                {
                    await GoBackToRootOrOverview(_lastAddedSiteId);
                }
                else
                {
                    await Task.Delay(100);
                    await NavigationService.GoBackAsync();
                }
                #endregion
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Runs from the "Discard changes" button. It goes back after a 100 ms pause and copies
        /// nothing from _originalSite into SiteDetails.
        /// </summary>
        private async Task DiscardChangesAndGoBack()
        {
            await Task.Delay(100);

            Logger.LogEvent("User has chosen to discard their changes.  Going back.");
            await NavigationService.GoBackAsync();
        }

        /// <summary>
        /// Runs from the "Save changes" button and saves through ExecuteNextCommand, so validation
        /// and the duplicate-name check still apply. ExecuteNextCommand is async void and is not
        /// awaited, so this task completes as soon as that call reaches its first await; the save
        /// and navigation then carry on by themselves.
        /// </summary>
        private async Task SaveChangesBeforeLeaving()
        {
            Logger.LogEvent("User has chosen to save before leaving.");
            await Task.Delay(100);

            // Click the action button behind the scenes.
            ExecuteNextCommand(null);
        }

        #endregion
    }
}
