/*
 * Drives the screen that renames an appliance on a site. Initialize reads the site id and the
 * selected appliance from the navigation parameters and keeps a clone as the baseline. Close
 * compares the edited name with that baseline and either goes back or opens a CommonDialog
 * offering to discard or save. Save and Next share one path: validate the name, reject duplicates
 * among the site's cached appliances, require internet, call the API, rewrite the cached zone list
 * and go back with the updated appliance. Both commands use the CanNavigate flag to block re-entry
 * and reset it in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Akavache;
using TorreVia.Common.Constants;
using TorreVia.Interfaces;
using TorreVia.Model;
using TorreVia.Resx;
using MobileControls.Common;
using MobileControls.Common.DependancyService;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace TorreVia.ViewModels
{
    public class RenameApplianceViewModel : BaseViewModel
    {
        #region Variables
        private readonly IApiService _apiService;
        private readonly DialogMessages _dialogMessages;
        private ICommand _closeCommand;
        private ICommand _nextCommand;
        /// <summary>
        /// Stays Guid.Empty if no SiteId parameter arrives. It is used in the "Zones{id}" cache key
        /// and in the rename request.
        /// </summary>
        private Guid _siteId;
        /// <summary>
        /// Working copy bound to the view. It starts as a new instance so the commands do not hit a
        /// null reference before Initialize runs.
        /// </summary>
        private DirectAppliance _directAppliance = new DirectAppliance();
        /// <summary>
        /// Snapshot taken at Initialize. It is read only to detect unsaved name edits on close.
        /// </summary>
        private DirectAppliance _originalDirectAppliance = new DirectAppliance();

        #endregion

        #region commands

        public ICommand CloseCommand
        {
            get => _closeCommand;
            set
            {
                if (Equals(_closeCommand, value))
                    return;
                _closeCommand = value;
                OnPropertyChanged();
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
                OnPropertyChanged();
            }
        }

        #endregion

        #region Properties
        public DirectAppliance DirectAppliance
        {
            get => _directAppliance;
            set
            {
                if (Equals(_directAppliance, value))
                    return;

                SetProperty(ref _directAppliance, value);
            }
        }
        #endregion

        #region Constructor
        public RenameApplianceViewModel(INavigationService navigationService, IApiService apiService, DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;

            // The handler is async void, so its exceptions must be caught inside it, which it
            // does.
            CloseCommand = new Command<object>(ExecuteCloseCommand);
            // The lambda adapts the Task-returning method to a parameterless Command. The null
            // argument is never read.
            NextCommand = new Command(async () => await ExecuteNextCommand(null));
        }
        #endregion

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            try
            {
                if (parameters.ContainsKey(NavigationParameterConstants.SiteId))
                {
                    _siteId = parameters.GetValue<Guid>(NavigationParameterConstants.SiteId);
                }
                if (parameters.ContainsKey(NavigationParameterConstants.SelectedAppliance))
                {
                    DirectAppliance = parameters.GetValue<DirectAppliance>(NavigationParameterConstants.SelectedAppliance);
                    // The clone is taken right after assignment, before any edits reach
                    // DirectAppliance, so it holds the name as it was on arrival.
                    _originalDirectAppliance = DirectAppliance.Clone();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            finally
            {
                // Runs even when reading the parameters throws, so the commands are never left
                // blocked.
                CanNavigate = true;
            }
        }

        #region Methods
        /// <summary>
        /// Closes the ViewModel and the view
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteCloseCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the close button. Site Id: {_siteId}. Appliance Id: {DirectAppliance?.Id}.");
            // Blocks a second close while one is in progress, such as a double tap.
            if (!CanNavigate)
                return;

            CanNavigate = false;
            try
            {
                // Names are compared after trimming, so leading or trailing spaces alone do not
                // count as unsaved changes. A null FriendlyName is treated as an empty name.
                if ((DirectAppliance.FriendlyName ?? string.Empty).Trim() != (_originalDirectAppliance.FriendlyName ?? string.Empty).Trim())
                {
                    var config = new CommonDialogConfig(LanguageResources.UnsavedChanges,
                        LanguageResources.UnsavedChangesDetail, "", "ExecuteCloseCommand");
                    var buttons = new List<DialogButton>
                    {
                        new DialogButton
                        {
                            ButtonText = LanguageResources.DiscardChanges,
                            ButtonAction = async () =>
                            {
                                await Task.Delay(100);//Small delay to allow animation to be seen
                                await NavigationService.GoBackAsync();
                            }
                        },
                        new DialogButton
                        {
                            ButtonText = LanguageResources.SaveChanges,
                            IsBold = true,
                            TextColor = Color.FromHex("#72246C"),
                            ButtonAction = async () =>
                            {
                                // Save runs the full Next path, so validation, the duplicate check
                                // and the connectivity check all still apply. It only leaves the
                                // page if the save succeeds.
                                await ExecuteNextCommand(null);
                            }
                        }
                    };
                    config.Buttons = buttons;

                    var param = new NavigationParameters { { NavigationParameterConstants.CommonDialogConfig, config } };
                    // The confirmation is a navigated page. It receives its title, detail and
                    // buttons through the CommonDialogConfig parameter.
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
                // Resets the flag once navigation returns, whichever branch ran.
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Final call in the process of renaming the appliance
        /// 
        /// 1.  Update local storage
        /// 2.  Navigate back to previous page and return the updated DirectAppliance for status display
        /// </summary>
        /// <param name="obj"></param>
        private async Task ExecuteNextCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the next button. Appliance Id: {DirectAppliance?.Id}. Site Id: {_siteId}.");
            // A press while a save is running does nothing, which prevents duplicate API calls.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // If validation fails, the method only logs. No dialog is shown from here.
                    if (DirectAppliance.ValidateProperty("FriendlyName"))
                    {
                        //Get zone list from local storage and then get the appliances (if any)
                        var zoneList = await BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{_siteId}").Catch(Observable.Return(new List<DirectZone>())) ?? new List<DirectZone>();
                        // Flattens all zones, so names must be unique across the whole site, not
                        // just within one zone.
                        var applianceList =
                            zoneList.SelectMany(x => x.DirectAppliances).ToList();

                        // Names match after trimming and ignoring case, so "Kitchen Lamp " clashes
                        // with "kitchen lamp". Entries with the same Id are skipped, so saving an
                        // unchanged name is not a duplicate.
                        if (!applianceList.Any(x =>
                            x.FriendlyName != null &&
                            x.FriendlyName.Trim().Equals(DirectAppliance.FriendlyName.Trim(),
                                StringComparison.OrdinalIgnoreCase) && x.Id != DirectAppliance.Id))
                        {
                            // When offline, only a toast is shown. Nothing is saved and the page
                            // stays open.
                            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                            {
                                DependencyService.Get<IToast>()
                                    .ShowToast(LanguageResources.NoInternetTitle, ToastDuration.Long, "#D7324F");
                            }
                            else
                            {
                                // The using disposes the loading indicator on success, on
                                // navigation and when an exception escapes to the catch.
                                using (var progressDialog = _dialogs.Loading(LanguageResources.Saving))
                                {
                                    #region Backend API call to rename appliance

                                    // The request body carries only Id, FriendlyName and ZoneId,
                                    // not the whole bound appliance.
                                    var renameParams = new DirectApplianceParameter
                                    {
                                        SiteId = _siteId,
                                        Id = DirectAppliance.Id,
                                        DirectAppliance = new DirectAppliance
                                        {
                                            Id = DirectAppliance.Id,
                                            FriendlyName = DirectAppliance.FriendlyName,
                                            ZoneId = DirectAppliance.ZoneId
                                        }
                                    };

                                    Logger.LogEvent($"Calling API to update appliance name. New Appliance Name: {renameParams.DirectAppliance?.FriendlyName}. Appliance Id: {DirectAppliance?.Id}. Site Id: {_siteId}.");
                                    // If this call throws, the cache write and navigation below
                                    // are skipped, so local storage keeps the old name.
                                    await _apiService.RenameAppliance(renameParams);
                                    Logger.LogEvent($"Successfully returned from API. New Appliance Name: {renameParams.DirectAppliance?.FriendlyName}. Appliance Id: {DirectAppliance?.Id}. Site Id: {_siteId}.");

                                    #endregion

                                    #region Update local storage

                                    // The entries in applianceList are the same objects held in
                                    // zoneList, so setting the name here changes the list that is
                                    // written back. If the appliance is not cached, the list is
                                    // rewritten unchanged.
                                    var directAppliance = applianceList.FirstOrDefault(x => x.Id == DirectAppliance.Id);
                                    if (directAppliance != null)
                                    {
                                        directAppliance.FriendlyName = DirectAppliance.FriendlyName;
                                    }
                                    // Overwrites the whole zone list for this site under the same
                                    // key it was read from.
                                    await BlobCache.LocalMachine.InsertObject($"Zones{_siteId}", zoneList);
                                    Logger.LogEvent($"Local storage updated successfully. Appliance Id: {DirectAppliance?.Id}. Site Id: {_siteId}.");

                                    #endregion

                                    #region Go back to previous screen

                                    // The previous page receives the edited appliance under the
                                    // "updatedProduct" key.
                                    var param = new NavigationParameters { { "updatedProduct", DirectAppliance } };
                                    Logger.LogEvent("Navigating back from RenameApplianceViewModel.");
                                    await NavigationService.GoBackAsync(param);

                                    #endregion
                                }
                            }
                        }
                        else
                        {
                            Logger.LogEvent($"Validation failed.  Appliance name already exists: {DirectAppliance.FriendlyName}. Appliance Id: {DirectAppliance?.Id}. Site Id: {_siteId}.");
                            // The user is told the name is taken. The page stays open for another
                            // edit.
                            await ShowSimpleDialogMessage(_dialogMessages.ApplianceNameAlreadyExists);
                        }
                    }
                    else
                    {
                        Logger.LogEvent($"Validation failed.  Appliance Name: {DirectAppliance.FriendlyName}. Appliance Id: {DirectAppliance?.Id}. Site Id: {_siteId}.");
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including an API error, is passed to HandleError with the
                    // rename error message, the method and class names and the site id.
                    HandleError(ex, "ExecuteNextCommand", "RenameApplianceViewModel", _dialogMessages.ErrorOccurredRenamingAppliance, _siteId);
                }
                finally
                {
                    // Re-enables both commands after every outcome, including validation failure,
                    // offline and error.
                    CanNavigate = true;
                }
            }
        }
        #endregion
    }
}
