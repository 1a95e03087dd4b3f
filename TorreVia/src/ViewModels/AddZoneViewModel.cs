/*
 * Drives a screen that either creates a new zone for a site or edits an existing one. Initialize
 * reads navigation parameters to pick add or edit mode. It loads the site's cached zones and the
 * predefined-zone list (from the local blob cache, or the API when the cache is empty), hides
 * predefined zones the site already uses, and preselects an icon and a predefined zone. The bound
 * commands change ZoneDetails. Next checks the cache for a clashing predefined zone, calls the API
 * to create or update, writes the zone list and the site's zone count back to the local cache, and
 * navigates back with the result. Each command checks and clears the base class's CanNavigate
 * flag, so further taps are ignored until its finally block sets the flag again.
 */
using Acr.UserDialogs;
using Akavache;
using TorreVia.Common.Constants;
using TorreVia.Interfaces;
using TorreVia.Model;
using MobileControls.Common;
using MobileControls.Common.DependancyService;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Prism.Commands;
using Prism.Common;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.Essentials;

using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    /// <summary>
    /// Holds the zone being edited in ZoneDetails, and keeps the entry state in _origionalZone and
    /// OrigionalPredefinedZoneId so Close and Next can tell what changed.
    /// </summary>
    public class AddZoneViewModel : BaseViewModel
    {
        private readonly IApiService _apiService;
        private bool _isEditMode;
        /// <summary>
        /// Set to true once a predefined zone has been picked; nothing here sets it back to false.
        /// </summary>
        private bool _isPredefinedZoneSelected;
        /// <summary>
        /// Counts failed save attempts on this page. Each exception in ExecuteNextCommand adds one,
        /// and the count is sent with the next CreateZone request. Example: one failure, then a
        /// retry, sends RetryCount = 1. It is never reset in this class.
        /// </summary>
        private int _retryCount;
        private readonly DialogMessages _dialogMessages;
        /// <summary>
        /// Number from 1 to 5 that ExecuteIconSelectedCommand maps from the icon name. It stays 0
        /// until a mapped icon is chosen.
        /// </summary>
        private int _selectedZoneImageInt;
        /// <summary>
        /// Comes from the "fromAddAppliance" parameter. When true, Close skips the unsaved-changes
        /// prompt and goes straight back, and a created zone is reported back with this flag.
        /// </summary>
        private bool _fromAddAppliance = false;
        /// <summary>
        /// Read only when _fromAddAppliance is true. It makes Close send siteId back while showing
        /// a loading dialog.
        /// </summary>
        private bool _isGoBackToRoot;
        private bool _hasNoZones;
        /// <summary>
        /// Set in add mode when every predefined zone is already used. While true, Initialize
        /// leaves PredefinedZones empty and selects no icon or zone.
        /// </summary>
        private bool _showCannotAddZoneMessage;
        /// <summary>
        /// Predefined zone id the edited zone had on entry. Initialize keeps it in the list, and
        /// Next skips the clash check while it is unchanged.
        /// </summary>
        private int? _origionalPredefinedZoneId;
        private string _nextButtonText = Resx.LanguageResources.CreateZone;
        private string _pageTitleText = Resx.LanguageResources.CreateZoneTitle;
        /// <summary>
        /// In add mode this is the fresh object that SiteId, Icon and the predefined zone are
        /// written into. In edit mode Initialize replaces it with the passed-in zone.
        /// </summary>
        private DirectZone _zoneDetails = new DirectZone();
        private ObservableCollection<PredefinedZone> _predefinedZones = new ObservableCollection<PredefinedZone>();
        /// <summary>
        /// Result of ZoneDetails.Clone() taken on entry in edit mode. Close compares its Icon and
        /// ZoneName with the current values to decide whether to prompt.
        /// </summary>
        private DirectZone _origionalZone = new DirectZone();
        /// <summary>
        /// One-shot callback: the predefined-zone command invokes it with the selection and then
        /// clears it.
        /// </summary>
        private Action<PredefinedZone> _onSelected;
        private ICommand _closeCommand;
        private ICommand _nextCommand;
        private ICommand _isconSelectedCommand;
        private ICommand _showInfocardsCommand;
        private ICommand _predefinedZoneSelectedCommand;

        /// <summary>
        /// Command takes an Action, so NextCommand wraps the Task-returning ExecuteNextCommand in
        /// an async lambda. The command parameter is ignored and null is passed instead.
        /// </summary>
        public AddZoneViewModel(INavigationService navigationService, IApiService apiService, DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;

            CloseCommand = new Command(ExecuteCloseCommand);
            NextCommand = new Command(async () => await ExecuteNextCommand(null));
            IconSelectedCommand = new Command(ExecuteIconSelectedCommand);
            ShowInfocardsCommand = new Command(ExecuteShowInfocardsCommand);
            PredefinedZoneSelectedCommand = new Command(ExecutePredefinedZoneSelectedCommand);
        }

        #region Commands

        /// <summary>
        /// Called from the view and twice from Initialize. It marks one predefined zone as the only
        /// selected one and copies its Id, Name and Order into ZoneDetails. If the argument is not
        /// a PredefinedZone (for example null), nothing is marked, but the list is still rebuilt
        /// and OnSelected still fires with null.
        /// </summary>
        private void ExecutePredefinedZoneSelectedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var selectedZone = obj as PredefinedZone;
                    if (selectedZone != null)
                    {
                        // Every other item is cleared first, so at most one item in the list
                        // carries IsSelected after this block.
                        var remainingZones = PredefinedZones.Where(x => x.Id != selectedZone.Id);
                        foreach (var zone in remainingZones)
                        {
                            zone.IsSelected = false;
                        }

                        // The flag is set on the list's item with the same Id as well as on the
                        // argument, which covers the case where the two are separate instances.
                        PredefinedZones.FirstOrDefault(x => x.Id == selectedZone.Id).IsSelected = true;
                        selectedZone.IsSelected = true;
                        // ZoneDetails gets a new PredefinedZone carrying only Id, Name and Order,
                        // so later changes to the list item's IsSelected do not reach it.
                        ZoneDetails.PredefinedZone = new PredefinedZone() { Id = selectedZone.Id, Name = selectedZone.Name, Order = selectedZone.Order };
                        ZoneDetails.PredefinedZoneId = Convert.ToInt32(selectedZone.Id);
                        IsPredefinedZoneSelected = true;
                    }

                    //Fix for Scrolling issue
                    PredefinedZones = new ObservableCollection<PredefinedZone>(PredefinedZones.Select(c => { return c; }).ToList());

                    // OnSelected receives the selection, which may be null. It is then cleared so
                    // a later selection does not call it again.
                    OnSelected?.Invoke(selectedZone);

                    if(OnSelected != null)
                    {
                        OnSelected = null;
                    }
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                }
                finally
                {
                    // Reset in finally so an exception inside the selection logic cannot leave
                    // every command blocked.
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Takes one of three back paths. When opened from the add-appliance flow, it goes back at
        /// once. In edit mode with a changed icon or name, it opens a save-or-discard dialog.
        /// Otherwise it goes back at once. Nothing is saved on the direct paths.
        /// </summary>
        private async void ExecuteCloseCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    if (_fromAddAppliance)
                    {
                        Logger.LogEvent($"Navigating back from {nameof(AddZoneViewModel)}. Site Id: {ZoneDetails?.SiteId}. Zone Id: {(IsEditMode ? ZoneDetails?.Id.ToString() : "NEW ZONE")}");

                        if (_isGoBackToRoot)
                        {
                            // The loading dialog stays up until the back navigation finishes, and
                            // leaving the using block closes it.
                            using (var _progressDialog = _dialogs.Loading($"{Resx.LanguageResources.Saving}"))
                            {
                                NavigationParameters parameters = new NavigationParameters();
                                // The site id goes back to the previous page under "siteId".
                                parameters.Add("siteId", ZoneDetails.SiteId);

                                await Task.Delay(100);
                                await NavigationService.GoBackAsync(parameters);
                            }
                        }
                        else
                        {
                            await Task.Delay(100);
                            await NavigationService.GoBackAsync();
                        }
                    }
                    else
                    {
                        // Only Icon and ZoneName are compared, so a changed predefined zone alone
                        // does not prompt. Example: renaming "Kitchen" to "Kitchen 2" prompts,
                        // while picking another predefined zone with the same name and icon does
                        // not. Add mode never prompts.
                        if (IsEditMode && (ZoneDetails.Icon != _origionalZone.Icon || ZoneDetails.ZoneName != _origionalZone.ZoneName))
                        {
                            // The title and detail are the unsaved-changes texts, the third
                            // argument is empty, and the method name is passed as the last
                            // argument.
                            CommonDialogConfig dialogConfig = new CommonDialogConfig(Resx.LanguageResources.UnsavedChanges, Resx.LanguageResources.UnsavedChangesDetail, "", nameof(ExecuteCloseCommand));
                            var buttons = new List<DialogButton>
                                {
                                    new DialogButton()
                                    {
                                        // Discard goes back and leaves the cached zone and the
                                        // server untouched.
                                        ButtonText = Resx.LanguageResources.DiscardChanges,
                                        ButtonAction = async() =>
                                        {
                                            await Task.Delay(100);
                                            await NavigationService.GoBackAsync();
                                        }
                                    },
                                    new DialogButton()
                                    {
                                        ButtonText = Resx.LanguageResources.SaveChanges,
                                        IsBold = true,
                                        TextColor = Color.FromHex("#72246C"),
                                        ButtonAction = async () =>
                                        {
                                            // Save runs the same path as the Next button,
                                            // including its CanNavigate check, validation, clash
                                            // check and back navigation.
                                            await ExecuteNextCommand(null);
                                        }
                                    },
                                };
                            dialogConfig.Buttons = buttons;

                            NavigationParameters parameters = new NavigationParameters();
                            parameters.Add("commonDialogConfig", dialogConfig);

                            // The dialog is opened as a page, and its config travels in the
                            // "commonDialogConfig" parameter.
                            await NavigationService.NavigateAsync("CommonDialog", parameters);
                        }
                        else
                        {
                            await Task.Delay(100);
                            await NavigationService.GoBackAsync();
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Logs the tap even when the CanNavigate guard then ignores it. Otherwise it opens
        /// InfoCardPage with the add-zone card list.
        /// </summary>
        private async void ExecuteShowInfocardsCommand(object obj)
        {
            Logger.LogEvent($"User has pressed show info card button. Site Id: {ZoneDetails?.SiteId}. Zone Id: {(IsEditMode ? ZoneDetails?.Id.ToString() : "NEW ZONE")}.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    NavigationParameters parameters = new NavigationParameters();
                    // The cards shown are the fixed AddZoneInfoCards list, whatever the mode.
                    parameters.Add("cardsList", InfoCardLists.AddZoneInfoCards);

                    await NavigationService.NavigateAsync("InfoCardPage", parameters);

                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Stores the icon name on ZoneDetails and maps it to SelectedZoneImageInt. Example:
        /// "zones_bath_24px" gives 5. A name that is not in the switch is still stored as the icon,
        /// but the number keeps its previous value. A null argument makes ToString throw; the
        /// exception is logged and nothing changes.
        /// </summary>
        private void ExecuteIconSelectedCommand(object obj)
        {
            Logger.LogEvent($"User has selected an icon for zone. Site Id: {ZoneDetails?.SiteId}. Zone Id: {(IsEditMode ? ZoneDetails?.Id.ToString() : "NEW ZONE")}. Zone Icon: {obj}");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    string selectedIcon = obj.ToString();

                    switch (selectedIcon)
                    {
                        case "zones_kitchen_24px":
                            SelectedZoneImageInt = 1;
                            break;
                        case "zones_bed_24px":
                            SelectedZoneImageInt = 2;
                            break;
                        case "zones_livingroom_24px":
                            SelectedZoneImageInt = 3;
                            break;
                        case "zones_room_24px":
                            SelectedZoneImageInt = 4;
                            break;
                        case "zones_bath_24px":
                            SelectedZoneImageInt = 5;
                            break;
                    }

                    // The raw name is stored even when it matched no case, so ZoneDetails.Icon and
                    // SelectedZoneImageInt can disagree.
                    ZoneDetails.Icon = selectedIcon;
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Saves the zone. It validates that a predefined zone is chosen, rejects a predefined zone
        /// another cached zone already uses, requires internet, calls UpdateZone or CreateZone,
        /// patches the local cache, and navigates back with the result. Any exception increments
        /// _retryCount and goes to HandleError. A failed validation only logs and stays on the
        /// page.
        /// </summary>
        private async Task ExecuteNextCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the next button. Site Id: {ZoneDetails?.SiteId}. Zone Id: {(IsEditMode ? ZoneDetails?.Id.ToString() : "NEW ZONE")}");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Both the model's own validation of PredefinedZoneId and a non-null value are
                    // required before anything is read or sent.
                    if (ZoneDetails.ValidateProperty("PredefinedZoneId") && ZoneDetails.PredefinedZoneId != null)
                    {
                        // The cache key is "Zones" followed by the site id. Catch turns a missing
                        // key or a read error into an empty list, and the null check covers a
                        // stored null.
                        var zones = await Akavache.BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{ZoneDetails.SiteId}").Catch(Observable.Return(new List<DirectZone>()));
                        if (zones == null)
                        {
                            zones = new List<DirectZone>();
                        }

                        // The site record is read here so its NumberOfZones can be rewritten after
                        // the save.
                        var sites = await Akavache.BlobCache.LocalMachine.GetObject<List<DirectSite>>("Sites").Catch(Observable.Return(new List<DirectSite>()));

                        DirectSite site = sites.FirstOrDefault(x => x.Id == ZoneDetails.SiteId);

                        // True means a clash was found, and it blocks the save. In add mode it
                        // checks any named cached zone with the same predefined id other than this
                        // zone. Example: the cache holds zones on predefined ids 1 and 3 and the
                        // user picks 3, so the save is refused with the name-exists dialog. In
                        // edit mode with an unchanged id it stays false.
                        bool isAddCheckRequired = false;
                        if (!IsEditMode)
                        {
                            isAddCheckRequired = zones.Any(x => x.ZoneName != null && x.PredefinedZoneId == ZoneDetails.PredefinedZoneId && x.Id != ZoneDetails.Id);
                        }
                        else if (ZoneDetails.PredefinedZoneId != OrigionalPredefinedZoneId)//if Icon has changed to a new predefined zone then check database to see if user alrerady has selected the icon e.g. Edit Zone - Icon 1 has Zone 1 and Icon 2 has Zone 2; we dont want the user to select icon 1 after Icon 2 has been selected. Checking against original icon removes the original zone and allows users to keep the original icon only.
                        {
                            // Example: the zone entered with id 2 and the user switches to 4 while
                            // another cached zone has 4, so the save is blocked. Switching back to
                            // 2 skips the check.
                            isAddCheckRequired = zones.Any(x => x.ZoneName != null && x.PredefinedZoneId == ZoneDetails.PredefinedZoneId);
                        }

                        if (!isAddCheckRequired)
                        {
                            // Without internet, only a toast is shown. Nothing is saved and the
                            // page stays open.
                            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                            {
                                DependencyService.Get<IToast>().ShowToast(Resx.LanguageResources.NoInternetTitle, ToastDuration.Long, "#D7324F", ToastLocation.Bottom);
                            }
                            else
                            {

                                // The loading dialog covers the API call, the cache writes and the
                                // back navigation, and closes when the block exits or throws.
                                using (var _progressDialog = _dialogs.Loading($"{Resx.LanguageResources.Saving}"))
                                {
                                    if (IsEditMode)
                                    {
                                        Logger.LogEvent($"Calling API to update Zone. Site Id: {ZoneDetails?.SiteId}. Zone Id: {ZoneDetails?.Id}.");

                                        // Only the editable fields are sent. Appliance counts and
                                        // other cached-only data are left out.
                                        await _apiService.UpdateZone(new AddEditDirectZone()
                                        {
                                            Id = ZoneDetails.Id,
                                            ZoneName = ZoneDetails.ZoneName,
                                            Icon = ZoneDetails.Icon,
                                            IconColor = ZoneDetails.IconColor,
                                            PredefinedZoneId = ZoneDetails.PredefinedZoneId,
                                            SiteId = ZoneDetails.SiteId
                                        }); //ignore number of appliances.

                                        Logger.LogEvent($"Successfully returned from API. Updating cache. Site Id: {ZoneDetails?.SiteId}. Zone Id: {ZoneDetails?.PredefinedZoneId}.");

                                        // The zone list is read again after the API call, and the
                                        // matching entry is patched in place, so the written list
                                        // keeps every other cached zone as it is.
                                        zones = await Akavache.BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{ZoneDetails.SiteId}").Catch(Observable.Return(new List<DirectZone>()));

                                        var updatedZone = zones.FirstOrDefault(x => x.Id == ZoneDetails.Id);
                                        updatedZone.ZoneName = ZoneDetails.ZoneName;
                                        updatedZone.PredefinedZoneId = ZoneDetails.PredefinedZoneId;
                                        updatedZone.PredefinedZone = ZoneDetails.PredefinedZone;
                                        updatedZone.Icon = ZoneDetails.Icon;

                                        // The whole list is written back under the same per-site
                                        // key.
                                        await BlobCache.LocalMachine.InsertObject<List<DirectZone>>($"Zones{ZoneDetails.SiteId}", zones);

                                        site.NumberOfZones = zones.Count;//probably not required but just to ensure local storage remains consistent.
                                        await Akavache.BlobCache.LocalMachine.InsertObject<List<DirectSite>>("Sites", sites);

                                        Logger.LogEvent($"Local storage updated successfully. Site Id: {ZoneDetails?.SiteId}. Zone Id: {ZoneDetails?.PredefinedZoneId}.");

                                        NavigationParameters parameters = new NavigationParameters();
                                        // The updated cache entry goes back under "selectedZone".
                                        parameters.Add("selectedZone", updatedZone);

                                        Logger.LogEvent($"Navigating back from {nameof(AddZoneViewModel)}.");

                                        await NavigationService.GoBackAsync(parameters);
                                    }
                                    else
                                    {
                                        //NumberOfAppliances is ignored. It is only used for caching purposes.
                                        Logger.LogEvent($"Calling API to create zone. Site Id: {ZoneDetails.SiteId}. Zone Id: NEW ZONE");

                                        // CreateZone gets the same editable fields plus
                                        // RetryCount, the number of earlier failed saves on this
                                        // page.
                                        var zone = await _apiService.CreateZone(new AddZoneRequest
                                        {
                                            ZoneDetails = new AddEditDirectZone()
                                            {
                                                Id = ZoneDetails.Id,
                                                ZoneName = ZoneDetails.ZoneName,
                                                Icon = ZoneDetails.Icon,
                                                IconColor = ZoneDetails.IconColor,
                                                PredefinedZoneId = ZoneDetails.PredefinedZoneId,
                                                SiteId = ZoneDetails.SiteId
                                            },
                                            RetryCount = _retryCount
                                        });

                                        // A null result is turned into an exception, so the catch
                                        // block counts it as a failed attempt and shows the
                                        // add-zone error.
                                        if (zone != null)
                                        {
                                            Logger.LogEvent($"Zone created in cloud - updating cache. Site Id: {zone.SiteId}. Zone Id: {zone.Id}");

                                            // The returned zone gets the PredefinedZone object
                                            // chosen here before it is cached.
                                            zone.PredefinedZone = ZoneDetails.PredefinedZone;

                                            // The new zone is appended to the list read at the
                                            // start of the method. The site's NumberOfZones then
                                            // becomes that list's length. Example: 2 cached zones
                                            // give 3.
                                            zones.Add(zone);
                                            await BlobCache.LocalMachine.InsertObject<List<DirectZone>>($"Zones{ZoneDetails.SiteId}", zones);

                                            site.NumberOfZones = zones.Count;
                                            await Akavache.BlobCache.LocalMachine.InsertObject<List<DirectSite>>("Sites", sites);

                                            Logger.LogEvent($"Local storage updated successfully. Site Id: {ZoneDetails?.SiteId}. Zone Id: {zone.Id}.");

                                            NavigationParameters parameters = new NavigationParameters();
                                            // The previous page receives the new zone, whether it
                                            // came from the add-appliance flow, and the site id.
                                            parameters.Add("zoneAdded", zone);
                                            parameters.Add("fromAddAppliance", _fromAddAppliance);
                                            parameters.Add("siteId", ZoneDetails.SiteId);

                                            DependencyService.Get<IToast>().ShowToast(Resx.LanguageResources.ZoneCreated, ToastDuration.Long, "#D7324F", ToastLocation.Bottom);

                                            await NavigationService.GoBackAsync(parameters);
                                        }
                                        else
                                        {
                                            Logger.LogEvent($"Could not create zone in cloud - API returned null. Site Id: {ZoneDetails.SiteId}");

                                            throw new ResultOutOfRangeException($"Error adding zone - API returned null. Site Id: {ZoneDetails?.SiteId}. Zone Id: {ZoneDetails?.PredefinedZoneId}.");
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            Logger.LogEvent($"Zone name already exists. Zone Name: {ZoneDetails?.ZoneName}. Site Id: {ZoneDetails?.SiteId}. Zone Id: {ZoneDetails?.PredefinedZoneId}.");

                            // The clash is reported through the shared "zone name already exists"
                            // dialog message, and the page stays open so another zone can be
                            // picked.
                            await ShowSimpleDialogMessage(_dialogMessages.AddZone_ZoneNameAlreadyExists);
                        }
                    }
                    else
                    {
                        // Validation failure shows nothing from here; it is only logged.
                        Logger.LogEvent($"Validation failed. Site Id: {ZoneDetails?.SiteId}. Zone Id: {ZoneDetails?.PredefinedZoneId}.");
                    }

                }
                catch (Exception e)
                {
                    // The counter grows before HandleError, so the next CreateZone request reports
                    // one more retry.
                    _retryCount++;

                    // The error message depends on the mode. The zone id is passed only in edit
                    // mode; a new zone passes Guid.Empty.
                    HandleError(e, nameof(ExecuteNextCommand), nameof(AddZoneViewModel),
                        IsEditMode ? _dialogMessages.AddZone_ErrorOccurredRenamingZone : _dialogMessages.AddZone_ErrorOccurredAddingZone,
                        IsEditMode ? ZoneDetails.Id : Guid.Empty);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        #endregion

        #region IInitialize

        /// <summary>
        /// The order of steps matters. "selectedZone" must replace ZoneDetails before "siteId" is
        /// written onto it, and edit mode must be decided before the exclusion list and the
        /// preselection use it. Because this is async void, every exception, including a failed
        /// cache or API read, is only logged here.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            try
            {
                base.Initialize(parameters);

                if (parameters.ContainsKey("selectedZone"))
                {
                    ZoneDetails = parameters.GetValue<DirectZone>("selectedZone");
                    // This copy is what Close compares against to detect unsaved icon or name
                    // changes.
                    _origionalZone = ZoneDetails.Clone();
                }

                if (parameters.ContainsKey("siteId"))
                {
                    // In add mode SiteId goes onto the fresh DirectZone. In edit mode it
                    // overwrites the SiteId of the passed zone.
                    ZoneDetails.SiteId = parameters.GetValue<Guid>("siteId");
                }

                if (parameters.ContainsKey("fromAddAppliance"))
                {
                    _fromAddAppliance = parameters.GetValue<bool>("fromAddAppliance");
                }

                if (parameters.ContainsKey("goBackToRoot"))// Only used when adding a new site and new zone at the same time
                {
                    _isGoBackToRoot = parameters.GetValue<bool>("goBackToRoot");
                }

                if (parameters.ContainsKey("selectedZone")) //Edit Mode.
                {
                    // The entry predefined id is recorded before the preselection below can change
                    // ZoneDetails.PredefinedZoneId.
                    OrigionalPredefinedZoneId = ZoneDetails.PredefinedZoneId;
                    IsEditMode = true;
                    NextButtonText = Resx.LanguageResources.Update;
                    PageTitleText = Resx.LanguageResources.ChangeName;
                }

                // Same per-site key and empty-list fallback as in ExecuteNextCommand.
                var zones = await Akavache.BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{ZoneDetails.SiteId}").Catch(Observable.Return(new List<DirectZone>()));

                if(zones == null)
                {
                    zones = new List<DirectZone>();
                }

                //Dont want these predefined zones to show
                var predefinedZoneIdsToExclude = zones.Where(x => x.PredefinedZoneId != null).Select(x => x.PredefinedZoneId.Value).ToList();

                // In edit mode the zone's own predefined id is put back so it stays selectable.
                // Example: the site uses 1, 2 and 3 and the zone being edited has 2, so the
                // excluded ids become {1, 3}.
                if (IsEditMode && OrigionalPredefinedZoneId != null && predefinedZoneIdsToExclude.Contains(OrigionalPredefinedZoneId.Value))
                {
                    predefinedZoneIdsToExclude.Remove(OrigionalPredefinedZoneId.Value);//dont want to remove the original zone
                }
                // Determine which zones can be displayed in the zones list
                var availablePredefinedZones = (await GetPredefinedZones()).ToList();

                // The page treats the site as having no free predefined zones when the number of
                // excluded ids equals the number of predefined zones. Example: with 5 predefined
                // zones and 5 used, add mode sets both flags. If the predefined list came back
                // empty (offline and nothing cached) and the site has no zones, 0 equals 0 and the
                // same flags are set.
                if (predefinedZoneIdsToExclude.Count == availablePredefinedZones.Count)
                {
                    HasNoZones = true;

                    if (!IsEditMode)
                    {
                        ShowCannotAddZoneMessage = true;
                    }
                }

                // Only predefined zones whose ids are not excluded stay in the list, in the order
                // GetPredefinedZones returned.
                availablePredefinedZones = availablePredefinedZones.Where(x => !predefinedZoneIdsToExclude.Contains(x.Id)).ToList();

                // When the cannot-add message is shown, PredefinedZones keeps its initial empty
                // collection and no icon or zone is preselected.
                if (!ShowCannotAddZoneMessage)
                {
                    PredefinedZones = new ObservableCollection<PredefinedZone>(availablePredefinedZones);

                    if (!IsEditMode)
                    {
                        ZoneDetails.Icon = "zones_kitchen_24px"; //Setting a default for new zones
                    }
                    // Runs the icon mapping so SelectedZoneImageInt matches ZoneDetails.Icon: the
                    // default in add mode, the zone's stored icon in edit mode.
                    ExecuteIconSelectedCommand(ZoneDetails.Icon);


                    if (IsEditMode)
                    {
                        // Preselects the zone's original predefined zone. If it is not in the
                        // list, null is passed and nothing is marked.
                        ExecutePredefinedZoneSelectedCommand(availablePredefinedZones.FirstOrDefault(x => x.Id == OrigionalPredefinedZoneId));
                    }
                    else
                    {
                        // A new zone starts with the first available predefined zone, or with
                        // nothing if the list is empty.
                        ExecutePredefinedZoneSelectedCommand(availablePredefinedZones.FirstOrDefault());
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        /// <summary>
        /// Opens InfoCardPage when "showInfoCards" is true, forwarding the same parameters. The
        /// finally block sets CanNavigate to true on every arrival, including returns from the
        /// dialog or info pages.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                if (parameters.ContainsKey("showInfoCards") && parameters.GetValue<bool>("showInfoCards"))
                {
                    await Task.Delay(100);
                    await NavigationService.NavigateAsync("InfoCardPage", parameters);
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Uses the "PredefinedZones" cache when it holds at least one item. Otherwise it fetches
        /// from the server and caches the result. Any exception, such as NoInternetException from
        /// the fetch, is logged and yields an empty collection, which Initialize then treats as no
        /// free zones.
        /// </summary>
        private async Task<ObservableCollection<PredefinedZone>> GetPredefinedZones()
        {
            Logger.LogEvent($"Executing {nameof(GetPredefinedZones)}. Site Id: {ZoneDetails?.SiteId}.");

            try
            {
                var predefinedZones = await Akavache.BlobCache.LocalMachine.GetObject<List<PredefinedZone>>("PredefinedZones").Catch(Observable.Return(new List<PredefinedZone>()));
                if (predefinedZones == null || predefinedZones.Count < 1)
                {
                    predefinedZones = await GetPredefinedZonesFromServer();
                    // The cached list expires after 24 hours. After that the read above falls back
                    // to the empty list and the server is asked again.
                    await Akavache.BlobCache.LocalMachine.InsertObject("PredefinedZones", predefinedZones, TimeSpan.FromHours(24));

                    // Items marked IsSelected in the current PredefinedZones are matched by Id,
                    // and the flag is set on the freshly fetched objects so the selection survives
                    // the reload.
                    if (predefinedZones != null && PredefinedZones != null && PredefinedZones.Any(x => x.IsSelected))
                    {
                        foreach (PredefinedZone predefinedZone in PredefinedZones.Where(x => x.IsSelected))
                        {
                            PredefinedZone predefinedZoneToSetAsSelected = predefinedZones.FirstOrDefault(x => x.Id == predefinedZone.Id);
                            if (predefinedZoneToSetAsSelected != null)
                            {
                                predefinedZoneToSetAsSelected.IsSelected = true;
                            }
                        }
                    }
                }

                // Cached items come back in their stored order; fetched ones were sorted by Order
                // in GetPredefinedZonesFromServer.
                return new ObservableCollection<PredefinedZone>(predefinedZones);

            }
            catch (Exception e)
            {
                Logger.LogException(e);

                return new ObservableCollection<PredefinedZone>();
            }
        }

        /// <summary>
        /// Throws NoInternetException when the device has no internet access. Otherwise it returns
        /// the API list sorted ascending by Order.
        /// </summary>
        public async Task<List<PredefinedZone>> GetPredefinedZonesFromServer()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                throw new NoInternetException("No internet");
            else
            {
                Logger.LogEvent("Calling API to get PredefinedZones from server.");

                var predefinedZones = await _apiService.GetPredefinedZones();

                Logger.LogEvent($"Successfully returned from API. Number of predefined zones: {predefinedZones.Count}");

                return predefinedZones.OrderBy(x => x.Order).ToList();
            }
        }

        #endregion

        #region Properties

        public class IconSelectedEventArgs : EventArgs
        {
            public string Item { get; set; }
        }

        /// <summary>
        /// The setter ignores assigning the same delegate, so PropertyChanged fires only on a real
        /// change. The other properties below follow the same compare-then-notify pattern.
        /// </summary>
        public Action<PredefinedZone> OnSelected
        {
            get => _onSelected;
            set
            {
                if (Equals(OnSelected, value))
                    return;
                _onSelected = value;
                RaisePropertyChanged();
            }
        }

        public ICommand CloseCommand
        {
            get => _closeCommand;
            set
            {
                if (Equals(_closeCommand, value))
                    return;
                _closeCommand = value;
                RaisePropertyChanged();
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
                RaisePropertyChanged();
            }
        }

        public ICommand IconSelectedCommand
        {
            get => _isconSelectedCommand;
            set
            {
                if (Equals(_isconSelectedCommand, value))
                    return;
                _isconSelectedCommand = value;
                RaisePropertyChanged();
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
                RaisePropertyChanged();
            }
        }

        public ICommand PredefinedZoneSelectedCommand
        {
            get => _predefinedZoneSelectedCommand;
            set
            {
                if (Equals(_predefinedZoneSelectedCommand, value))
                    return;
                _predefinedZoneSelectedCommand = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 0 until ExecuteIconSelectedCommand maps a known icon name; values 1 to 5 follow the icon
        /// order in that switch.
        /// </summary>
        public int SelectedZoneImageInt
        {
            get => _selectedZoneImageInt;
            set
            {
                if (_selectedZoneImageInt == value) return;
                _selectedZoneImageInt = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Only replacing the whole object raises PropertyChanged here. Changes to its members,
        /// such as Icon or PredefinedZoneId, rely on DirectZone itself.
        /// </summary>
        public DirectZone ZoneDetails
        {
            get => _zoneDetails;
            set
            {
                if (Equals(_zoneDetails, value))
                    return;
                _zoneDetails = value;
                RaisePropertyChanged();
            }
        }

        public string NextButtonText
        {
            get => _nextButtonText;
            set
            {
                if (Equals(_nextButtonText, value))
                    return;
                _nextButtonText = value;
                RaisePropertyChanged();
            }
        }

        public string PageTitleText
        {
            get => _pageTitleText;
            set
            {
                if (Equals(_pageTitleText, value))
                    return;
                _pageTitleText = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Equals on a collection compares references, so assigning a new collection with the same
        /// items still notifies. That is why the rebuild in ExecutePredefinedZoneSelectedCommand
        /// always refreshes the view.
        /// </summary>
        public ObservableCollection<PredefinedZone> PredefinedZones
        {
            get => _predefinedZones;
            set
            {
                if (Equals(PredefinedZones, value))
                    return;
                _predefinedZones = value;
                RaisePropertyChanged();
            }
        }

        public bool IsEditMode
        {
            get => _isEditMode;
            set
            {
                if (_isEditMode == value)
                    return;
                _isEditMode = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Only Initialize sets this, and only to true.
        /// </summary>
        public bool HasNoZones
        {
            get => _hasNoZones;
            set
            {
                if (_hasNoZones == value)
                    return;
                _hasNoZones = value;
                RaisePropertyChanged();
            }
        }

        public bool IsPredefinedZoneSelected
        {
            get => _isPredefinedZoneSelected;
            set
            {
                if (_isPredefinedZoneSelected == value)
                    return;
                _isPredefinedZoneSelected = value;
                RaisePropertyChanged();
            }
        }

        public bool ShowCannotAddZoneMessage
        {
            get => _showCannotAddZoneMessage;
            set
            {
                if (_showCannotAddZoneMessage == value)
                    return;
                _showCannotAddZoneMessage = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Equality on int? treats two nulls as equal, so setting null again raises no
        /// notification.
        /// </summary>
        public int? OrigionalPredefinedZoneId
        {
            get => _origionalPredefinedZoneId;
            set
            {
                if (OrigionalPredefinedZoneId == value)
                    return;

                _origionalPredefinedZoneId = value;
                RaisePropertyChanged();
            }
        }
        #endregion
    }
}
