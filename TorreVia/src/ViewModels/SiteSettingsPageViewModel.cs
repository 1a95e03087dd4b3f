/*
 * Backs a site settings screen that sends the user to the site's details, users, zones, ownership
 * transfer and help, and deletes the site. Initialize and OnNavigatedTo read the site from the
 * navigation parameters and set IsPrimaryUser from its role name, which picks the text of the
 * delete confirmation. The navigation handlers share the base CanNavigate flag: each one checks
 * it, clears it while its navigation runs and sets it again in a finally block, so a second tap in
 * the meantime does nothing. A confirmed delete calls the API, then removes the site's entries
 * from the Akavache LocalMachine cache before leaving the page.
 */
using Acr.UserDialogs;
using Akavache;
using TorreVia.Common.Constants;
using TorreVia.Common.DependancyService;
using TorreVia.Interfaces;
using TorreVia.Model;
using TorreVia.Resx;
using Microsoft.AppCenter.Crashes;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using MobileControls.Common;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using MobileControls.Common.DependancyService;

namespace TorreVia.ViewModels
{
    using MobileControls.Common.Utils;
    using System.ComponentModel;

    /// <summary>
    /// Each handler is an async void method, so it catches its own exceptions and logs them rather
    /// than letting them escape to the command.
    /// </summary>
    public class SiteSettingsPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Performs the server-side delete in RemoveSite.
        /// </summary>
        private readonly IApiService _apiService;
        /// <summary>
        /// Supplies the error message that RemoveSite passes to HandleError when deleting fails.
        /// </summary>
        private readonly DialogMessages _dialogMessages;

        /// <summary>
        /// True only when the site's RoleName is exactly "Primary", compared case-sensitively, so
        /// "primary" gives false.
        /// </summary>
        private bool _isPrimaryUser;

        /// <summary>
        /// Backing fields for the bindable commands; each is assigned once in the constructor.
        /// </summary>
        private ICommand _NavigateToSiteDetailsCommand;
        private ICommand _NavigateToSiteUsersCommand;
        private ICommand _NavigateToZonesListCommand;
        private ICommand _NavigateToTransferOwnershipCommand;
        private ICommand _BackCommand;
        private ICommand _HelpCommand;
        private ICommand _DeleteSiteCommand;

        /// <summary>
        /// The commands are set through their property setters, so each assignment also raises
        /// PropertyChanged for that property.
        /// </summary>
        public SiteSettingsPageViewModel(INavigationService navigationService, IApiService apiService,
            DialogMessages dialogMessages) : base(navigationService)
        {
            NavigateToSiteDetailsCommand = new Command(ExecuteNavigateToSiteDetailsCommand);
            NavigateToSiteUsersCommand = new Command(ExecuteNavigateToSiteUsersCommand);
            NavigateToZonesListCommand = new Command(ExecuteNavigateToZonesListCommand);
            NavigateToTransferOwnershipCommand = new Command(ExecuteNavigateToTransferOwnershipCommand);
            BackCommand = new Command(ExecuteBackCommand);
            HelpCommand = new Command(ExecuteHelpCommand);
            DeleteSiteCommand = new Command(ExecuteDeleteSiteCommand);

            _apiService = apiService;
            _dialogMessages = dialogMessages;
        }

        /// <summary>
        /// Every command property follows the same pattern: an equal value returns early, and any
        /// other value is stored and then PropertyChanged is raised by hand.
        /// </summary>
        public ICommand NavigateToSiteDetailsCommand
        {
            get => _NavigateToSiteDetailsCommand;
            set
            {
                if (object.Equals(_NavigateToSiteDetailsCommand, value))
                {
                    return;
                }
                _NavigateToSiteDetailsCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(NavigateToSiteDetailsCommand)));
            }
        }
        public ICommand NavigateToSiteUsersCommand
        {
            get => _NavigateToSiteUsersCommand;
            set
            {
                if (object.Equals(_NavigateToSiteUsersCommand, value))
                {
                    return;
                }
                _NavigateToSiteUsersCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(NavigateToSiteUsersCommand)));
            }
        }
        public ICommand NavigateToZonesListCommand
        {
            get => _NavigateToZonesListCommand;
            set
            {
                if (object.Equals(_NavigateToZonesListCommand, value))
                {
                    return;
                }
                _NavigateToZonesListCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(NavigateToZonesListCommand)));
            }
        }
        public ICommand NavigateToTransferOwnershipCommand
        {
            get => _NavigateToTransferOwnershipCommand;
            set
            {
                if (object.Equals(_NavigateToTransferOwnershipCommand, value))
                {
                    return;
                }
                _NavigateToTransferOwnershipCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(NavigateToTransferOwnershipCommand)));
            }
        }
        public ICommand BackCommand
        {
            get => _BackCommand;
            set
            {
                if (object.Equals(_BackCommand, value))
                {
                    return;
                }
                _BackCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(BackCommand)));
            }
        }
        public ICommand HelpCommand
        {
            get => _HelpCommand;
            set
            {
                if (object.Equals(_HelpCommand, value))
                {
                    return;
                }
                _HelpCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(HelpCommand)));
            }
        }
        public ICommand DeleteSiteCommand
        {
            get => _DeleteSiteCommand;
            set
            {
                if (object.Equals(_DeleteSiteCommand, value))
                {
                    return;
                }
                _DeleteSiteCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DeleteSiteCommand)));
            }
        }

        private DirectSite _selectedSite;
        /// <summary>
        /// The equality check runs before SetProperty, so setting the same object again raises no
        /// change notification.
        /// </summary>
        public DirectSite SelectedSite
        {
            get => _selectedSite;
            set
            {
                if (object.Equals(_selectedSite, value))
                {
                    return;
                }
                SetProperty(ref _selectedSite, value);
            }
        }

        /// <summary>
        /// Picks which confirmation text ExecuteDeleteSiteCommand shows; both choices lead to the
        /// same RemoveSite call.
        /// </summary>
        public bool IsPrimaryUser
        {
            get => _isPrimaryUser;
            set
            {
                if (_isPrimaryUser == value)
                {
                    return;
                }
                SetProperty(ref _isPrimaryUser, value);
            }
        }

        /// <summary>
        /// Set from the "fromSelectSite" parameter and read by RemoveSite to decide how far back to
        /// go after a delete.
        /// </summary>
        private bool _fromSelectSite;

        /// <summary>
        /// Runs with the first set of navigation parameters; the page depends on a "SelectedSite"
        /// entry here, because the role check dereferences SelectedSite.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            if (parameters.ContainsKey("SelectedSite"))
            {
                SelectedSite = parameters.GetValue<DirectSite>("SelectedSite");
            }

            if (parameters.ContainsKey("fromSelectSite"))
            {
                _fromSelectSite = parameters.GetValue<bool>("fromSelectSite");
            }

            // Computed after both parameters are read, using whichever site is now selected.
            IsPrimaryUser = SelectedSite.RoleName == "Primary";
        }

        /// <summary>
        /// Picks up a "SelectedSite" passed when the page is navigated to again, for example on
        /// return from another page, and recomputes the role together with it; errors are logged
        /// and the old values stay.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                if (parameters.ContainsKey("SelectedSite"))
                {
                    SelectedSite = parameters.GetValue<DirectSite>("SelectedSite");
                    IsPrimaryUser = SelectedSite.RoleName == "Primary";
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Sends the result of SelectedSite.Clone() to the details page as "site", whereas the
        /// users and ownership pages receive SelectedSite itself.
        /// </summary>
        private async void ExecuteNavigateToSiteDetailsCommand(object obj)
        {
            Logger.LogEvent(
                $"User has pressed the Site details button. Site Id: {SelectedSite?.Id}.");
            // When CanNavigate is false another navigation is under way, so the press is logged
            // but nothing else happens.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    NavigationParameters param = new NavigationParameters
                    {
                        { "site", SelectedSite.Clone() }
                    };
                    await NavigationService.NavigateAsync("SiteDetailsPage", param);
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
        /// Opens the users page for the current site; the "loadUsers" flag goes with the site in
        /// the parameters.
        /// </summary>
        private async void ExecuteNavigateToSiteUsersCommand(object obj)
        {
            Logger.LogEvent(
                $"User has pressed the navigate to Site users button. Site Id: {SelectedSite?.Id}.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new NavigationParameters
                    {
                        { "loadUsers", true },
                        { "site", SelectedSite }
                    };
                    await NavigationService.NavigateAsync("UsersPage", param);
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
        /// Passes only the site Id, as "selectedSiteId"; with no site selected the value is null.
        /// </summary>
        private async void ExecuteNavigateToZonesListCommand(object obj)
        {
            Logger.LogEvent(
                $"User has pressed the zones button. Site Id: {SelectedSite?.Id}. Launching HelpUrl in browser.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new NavigationParameters
                    {
                        { "selectedSiteId", SelectedSite?.Id }
                    };
                    await NavigationService.NavigateAsync("ZoneListPage", param);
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
        /// Shows a confirmation dialog whose "Yes, delete" button runs RemoveSite; Cancel has no
        /// action.
        /// </summary>
        private async void ExecuteDeleteSiteCommand(object obj)
        {
            Logger.LogEvent(
                $"User pressed the delete Site button. Is User Primary User: {IsPrimaryUser}. Site Id: {SelectedSite?.Id}.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    NavigationParameters param;
                    // A primary user sees DeleteSiteDetail and any other user sees
                    // DeleteSiteDetailSecondary; the buttons and their actions are the same in
                    // both branches.
                    if (IsPrimaryUser)
                    {
                        var config = new CommonDialogConfig(LanguageResources.DeleteSiteTitle,
                            LanguageResources.DeleteSiteDetail);
                        var buttons = new List<DialogButton>
                        {
                            new DialogButton {ButtonText = LanguageResources.Cancel},
                            new DialogButton
                            {
                                ButtonText = LanguageResources.YesDelete,
                                IsBold = true,
                                TextColor = Color.FromHex("#72246C"),
                                ButtonAction = async () =>
                                {
                                    // The button action runs later, from the dialog, so it sets
                                    // the navigation guard again on its own around RemoveSite.
                                    CanNavigate = false;
                                    try
                                    {
                                        await RemoveSite(SelectedSite);
                                    }
                                    finally
                                    {
                                        CanNavigate = true;
                                    }
                                }
                            }
                        };
                        // The dialog page receives the whole config, buttons included, under
                        // "commonDialogConfig".
                        config.Buttons = buttons;
                        param = new NavigationParameters
                        {
                            { "commonDialogConfig", config }
                        };
                        await NavigationService.NavigateAsync("CommonDialog", param);
                    }
                    else
                    {
                        var config = new CommonDialogConfig(LanguageResources.DeleteSiteTitle,
                            LanguageResources.DeleteSiteDetailSecondary);
                        var buttons = new List<DialogButton>
                        {
                            new DialogButton {ButtonText = LanguageResources.Cancel},
                            new DialogButton
                            {
                                ButtonText = LanguageResources.YesDelete,
                                IsBold = true,
                                TextColor = Color.FromHex("#72246C"),
                                ButtonAction = async () =>
                                {
                                    CanNavigate = false;
                                    try
                                    {
                                        await RemoveSite(SelectedSite);
                                    }
                                    finally
                                    {
                                        CanNavigate = true;
                                    }
                                }
                            }
                        };
                        config.Buttons = buttons;
                        param = new NavigationParameters
                        {
                            { "commonDialogConfig", config }
                        };
                        await NavigationService.NavigateAsync("CommonDialog", param);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    // Runs once the dialog navigation call returns, which does not wait for the
                    // user to choose a button.
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// The API call receives siteToRemove, while the null check, the cache filters and the log
        /// lines use SelectedSite.
        /// </summary>
        private async Task RemoveSite(DirectSite siteToRemove)
        {
            try
            {
                // A null site is only logged and causes no navigation.
                if (SelectedSite != null)
                {
                    // Without internet access a toast is shown and the method returns before the
                    // API call or any cache change.
                    if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    {
                        DependencyService.Get<IToast>().ShowToast(LanguageResources.NoInternetTitle);
                        return;
                    }

                    // The using block disposes the loading dialog on every exit, whether the
                    // delete succeeds or throws.
                    using (IProgressDialog deletingDialogInfo = _dialogs.Loading(LanguageResources.Deleting))
                    {
                        Logger.LogEvent($"Calling API to delete Site. Site Id: {SelectedSite?.Id}.");
                        // The cache is updated only after this call returns; if it throws, control
                        // goes straight to the catch and the cached site data stays as it was.
                        await _apiService.DeleteSite(siteToRemove);
                        Logger.LogEvent(
                            $"Returned from API successfully, Updating local storage. Result: Site deleted. Site Id: {SelectedSite?.Id}.");
                        // The Catch turns a missing key or failed read into an empty list, so the
                        // following insert stores an empty list instead of failing.
                        var directSites = await BlobCache.LocalMachine.GetObject<List<DirectSite>>("Sites")
                            .Catch(Observable.Return(new List<DirectSite>()));

                        // Keeps every cached site whose Id differs, e.g. cached sites with Ids 1
                        // and 2 and a selected Id of 2 leave only site 1 to be written back.
                        directSites = directSites.Where(x => x.Id != SelectedSite.Id).ToList();
                        await BlobCache.LocalMachine.InsertObject("Sites", directSites);

                        // Cached users of the deleted site are matched by SiteId, with the same
                        // empty-list fallback as for sites.
                        var directUsers = await BlobCache.LocalMachine.GetObject<List<DirectSiteUser>>("SiteUsers")
                        .Catch(Observable.Return(new List<DirectSiteUser>()));

                        directUsers = directUsers.Where(x => x.SiteId != SelectedSite.Id).ToList();

                        await BlobCache.LocalMachine.InsertObject("SiteUsers", directUsers);

                        // Zones are cached under a key made from the site Id, e.g. "Zones7" for Id
                        // 7, so that whole entry is dropped and not filtered.
                        _ = await BlobCache.LocalMachine.InvalidateObject<List<DirectZone>>($"Zones{SelectedSite.Id}");

                        // Schedules are filtered by SiteId in the same way as the users.
                        var directSchedules = await BlobCache.LocalMachine.GetObject<List<DirectSchedule>>("Schedules")
                            .Catch(Observable.Return(new List<DirectSchedule>()));
                        directSchedules = directSchedules
                            .Where(x => x.SiteId != SelectedSite.Id).ToList();
                        await BlobCache.LocalMachine.InsertObject("Schedules", directSchedules);

                        // Screen reader users hear the site name followed by the "deleted" text.
                        if (IsAccessbilityEnabled)
                        {
                            DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{SelectedSite.Name} {ScreenReaderLanguageResources.Deleted}");
                        }

                        // The page receiving these parameters gets a null selected site,
                        // NavigationMode.New and the fromDeleteSite flag.
                        var param = new NavigationParameters
                        {
                            { "selectedSite", null },
                            { "navigationMode", NavigationMode.New },
                            { "fromDeleteSite", true }
                        };
                        // When the page was opened from site selection, the relative URI "../../"
                        // goes back two pages; otherwise it goes back one.
                        if (_fromSelectSite)
                        {
                            await NavigationService.NavigateAsync("../../", param);
                        }
                        else
                        {
                            await NavigationService.GoBackAsync(param);
                        }
                    }
                }
                else
                {
                    Logger.LogEvent($"Could not delete site. Site is null.");
                }
            }
            catch (Exception ex)
            {
                // Any failure, from the API or the cache, is passed to HandleError with the method
                // name, page name and the delete error message.
                HandleError(ex, "RemoveSite", "SiteSettingsPage", _dialogMessages.DeleteSite_Error);
            }
        }

        /// <summary>
        /// Sends SelectedSite itself, as "site", to the ownership transfer page.
        /// </summary>
        private async void ExecuteNavigateToTransferOwnershipCommand(object obj)
        {
            Logger.LogEvent(
                $"User pressed the transfer ownership button. Site Id: {SelectedSite?.Id}.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new NavigationParameters
                    {
                        {"site", SelectedSite}
                    };
                    await NavigationService.NavigateAsync("TransferOwnershipPage", param);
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
        /// Returns the current site to the previous page as "selectedSite".
        /// </summary>
        private async void ExecuteBackCommand(object obj)
        {
            Logger.LogEvent(
                $"User pressed the back button. Site Id: {SelectedSite?.Id}. Navigating back from {"SiteSettingsPageViewModel"}.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    NavigationParameters param = new NavigationParameters
                    {
                        {"selectedSite", SelectedSite }
                    };
                    await NavigationService.GoBackAsync(param);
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
        /// Runs synchronously, so CanNavigate is set back to true as soon as the browser call has
        /// returned.
        /// </summary>
        private void ExecuteHelpCommand(object obj)
        {
            Logger.LogEvent(
                $"User pressed the help button. Site Id: {SelectedSite?.Id}. Navigating to help page from {"SiteSettingsPageViewModel"}.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    try
                    {
                        // The task from OpenAsync is not awaited, so only exceptions thrown before
                        // the call returns reach the catch below.
                        Browser.OpenAsync(new Uri("https://www.producthelp.example"));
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
    }
}
