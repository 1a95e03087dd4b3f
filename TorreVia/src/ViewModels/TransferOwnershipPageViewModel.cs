/*
 * Lists the users of one site who can be made its primary owner, and sends the ownership transfer
 * for the chosen user. Initialize stores the site from the navigation parameters and adds a
 * "refreshUsers" flag. OnNavigatedTo sees that flag and loads users through GetUsersForSites,
 * RefreshUsersFromServer and UpdateListItems, and it runs TransferOwnership when a
 * "transferOwnership" parameter is present. Choosing a user sets SelectedUser and opens
 * "DialogUser"; TransferOwnership later reads that same SelectedUser. The full user list is cached
 * under "SiteUsers" in BlobCache.LocalMachine, and a successful transfer rewrites the cached
 * "Sites" and "SiteUsers" entries before navigating back.
 */
using Acr.UserDialogs;
using Akavache;
using TorreVia.Common.Constants;
using TorreVia.Interfaces;
using TorreVia.Model;
using TorreVia.Resx;
using MobileControls.Common;
using MobileControls.Common.DependancyService;
using MobileControls.Common.Utils;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    /// <summary>
    /// Shared page state here is SelectedSite (set on Initialize) and SelectedUser (set on
    /// selection). The loading and transfer methods dereference them without null checks and rely
    /// on their catch blocks when either is missing.
    /// </summary>
    public class TransferOwnershipPageViewModel : BaseViewModel
    {
        private readonly IApiService _apiService;
        private readonly DialogMessages _dialogMessages;

        private bool _hasNoUsers;

        private DirectSite _selectedSite;
        private DirectSiteUser _selectedUser;
        private bool _showSubtitle;

        private ObservableCollection<DirectSiteUser> _siteUsers;
        private string _subtitle;

        public TransferOwnershipPageViewModel(INavigationService navigationService, IApiService apiService, DialogMessages dialogMessages) : base(navigationService)
        {
            _apiService = apiService;
            _dialogMessages = dialogMessages;

            NavigateBackToSettingsCommand = new Command(BackToSettingsPage);

            RefreshUsersCommand = new Command(ExecuteRefreshUsersCommand);

            UserSelectedCommand = new Command(ExecuteUserSelectedCommand);
        }

        public ICommand NavigateBackToSettingsCommand { get; set; }
        public ICommand RefreshUsersCommand { get; set; }
        public ICommand UserSelectedCommand { get; set; }
        /// <summary>
        /// Optional callbacks that GetUsersForSites invokes around a load. Both are called with
        /// ?.Invoke, so leaving them unset is allowed.
        /// </summary>
        public System.Action StartRefreshingAction { get; set; }
        public System.Action StopRefreshingAction { get; set; }


        public ObservableCollection<DirectSiteUser> SiteUsers
        {
            get => _siteUsers;
            set
            {
                // ObservableCollection does not override Equals, so this is a reference check.
                // UpdateListItems always builds a new collection, which therefore always passes
                // and raises a change.
                if (Equals(SiteUsers, value)) return;
                SetProperty(ref _siteUsers, value);
            }
        }

        public bool HasNoUsers
        {
            get => _hasNoUsers;
            set
            {
                if (_hasNoUsers == value) return;
                SetProperty(ref _hasNoUsers, value);
            }
        }

        public bool ShowSubtitle
        {
            get => _showSubtitle;
            set
            {
                if (_showSubtitle == value) return;
                SetProperty(ref _showSubtitle, value);
            }
        }

        public DirectSiteUser SelectedUser
        {
            get => _selectedUser;
            set
            {
                if (Equals(_selectedUser, value)) return;
                SetProperty(ref _selectedUser, value);
            }
        }

        public DirectSite SelectedSite
        {
            get => _selectedSite;
            set
            {
                if (Equals(_selectedSite, value)) return;
                SetProperty(ref _selectedSite, value);
            }
        }

        public string Subtitle
        {
            get => _subtitle;
            set
            {
                // Ordinal comparison, so a subtitle differing only in case or culture form still
                // counts as a change.
                if (string.Equals(_subtitle, value, StringComparison.Ordinal)) return;
                SetProperty(ref _subtitle, value);
            }
        }

        /// <summary>
        /// Reloads the list without invoking StartRefreshingAction or StopRefreshingAction, unlike
        /// GetUsersForSites. Errors go to HandleError rather than out to the caller.
        /// </summary>
        public async Task GetUsersFromServerAndUpdateDisplay()
        {
            Logger.LogEvent(
                $"Executing {nameof(GetUsersFromServerAndUpdateDisplay)}. Site Id: {SelectedSite?.Id}.",
                $@"{nameof(GetUsersFromServerAndUpdateDisplay)}", $@"{nameof(TransferOwnershipPageViewModel)}");

            try
            {
                await RefreshUsersFromServer();
            }
            catch (Exception e)
            {
                HandleError(e, $@"{nameof(GetUsersFromServerAndUpdateDisplay)}",
                    $@"{nameof(TransferOwnershipPageViewModel)}");
            }
        }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                if (parameters.ContainsKey("site"))
                {
                    SelectedSite = parameters.GetValue<DirectSite>("site");
                    // The localized template receives the site name as its first format argument.
                    // A "site" entry holding null throws here, and the catch below logs it.
                    Subtitle = string.Format(LanguageResources.TransferOwnershipSubtitle, SelectedSite.Name);
                    // Clears any user picked on an earlier visit, so a later transfer cannot use a
                    // stale selection.
                    SelectedUser = null;
                }

                // Added even when no "site" key was supplied. OnNavigatedTo checks for this key on
                // the parameters it receives and loads the user list when it finds it.
                parameters.Add("refreshUsers", true);
            }
            catch (Exception e)
            {
                Logger.LogException(e, $@"{nameof(Initialize)}", $@"{nameof(TransferOwnershipPageViewModel)}");
            }
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                // Both keys may be present together; the list reload is awaited first, then the
                // transfer runs.
                if (parameters.ContainsKey("refreshUsers"))
                {
                    await GetUsersForSites();
                }

                if (parameters.ContainsKey("transferOwnership"))
                {
                    // Waits 100 ms before starting the transfer.
                    await Task.Delay(100);
                    await TransferOwnership();
                }
            }
            catch (Exception e)
            {
                // OnNavigatedTo is async void, so this catch is the only place its failures are
                // observed.
                Logger.LogException(e, nameof(OnNavigatedTo), nameof(TransferOwnershipPageViewModel));
            }
        }

        public async void ExecuteRefreshUsersCommand(object obj)
        {
            Logger.LogEvent(
                $"User has pressed the refresh users button. Site Id: {SelectedSite?.Id}.",
                $@"{nameof(ExecuteRefreshUsersCommand)}", $@"{nameof(TransferOwnershipPageViewModel)}");

            try
            {
                // Also reset in GetUsersForSites and RefreshUsersFromServer; the finally below
                // guarantees it ends false even on failure.
                IsRefreshing = true;
                await GetUsersForSites();
            }
            catch (Exception e)
            {
                Logger.LogException(e, @"ExecuteRefreshUsersCommand", nameof(TransferOwnershipPageViewModel));
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        public async void ExecuteUserSelectedCommand(object obj)
        {
            Logger.LogEvent(
                $"User has selected a site user to transfer ownership to. Site Id: {SelectedSite?.Id}. User Id: {SelectedUser?.UserId}.",
                $@"{nameof(ExecuteUserSelectedCommand)}", $@"{nameof(TransferOwnershipPageViewModel)}");

            // CanNavigate is cleared until the navigation await finishes, so a second tap during
            // navigation does nothing instead of opening a second dialog.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The command parameter is the tapped item. Anything that is not a
                    // DirectSiteUser leaves SelectedUser null, and the dialog is still opened with
                    // that null.
                    SelectedUser = obj as DirectSiteUser;
                    // The dialog receives the user together with Transfer mode, a primary flag and
                    // a close-on-cancel flag.
                    var param = new NavigationParameters
                    {
                        {"siteUser", SelectedUser},
                        {"mode", EUserDialogMode.Transfer},
                        {"isPrimary", true},
                        {"closeOnCancel", true}
                    };
                    await NavigationService.NavigateAsync("DialogUser", param);
                }
                catch (Exception e)
                {
                    Logger.LogException(e, $@"{nameof(ExecuteUserSelectedCommand)}",
                        $@"{nameof(TransferOwnershipPageViewModel)}");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void BackToSettingsPage(object obj)
        {
            Logger.LogEvent(
                $"User has pressed the back to settings page button. Site Id: {SelectedSite?.Id}.",
                $@"{nameof(BackToSettingsPage)}", $@"{nameof(TransferOwnershipPageViewModel)}");

            // Same guard as in ExecuteUserSelectedCommand, so repeated taps trigger only one
            // GoBackAsync.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await NavigationService.GoBackAsync();
                }
                catch (Exception e)
                {
                    Logger.LogException(e, $@"{nameof(BackToSettingsPage)}", $@"{nameof(TransferOwnershipPageViewModel)}");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async Task RefreshUsersFromServer()
        {
            Logger.LogEvent(
                $"Executing {nameof(RefreshUsersFromServer)}. Site Id: {SelectedSite?.Id}.",
                $@"{nameof(RefreshUsersFromServer)}", $@"{nameof(TransferOwnershipPageViewModel)}");

            try
            {
                // With no internet access nothing is fetched and the current list stays. The
                // finally block still recomputes ShowSubtitle from the existing HasNoUsers.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    Logger.LogEvent(
                        $"Calling API to refresh users from server. Site Id: {SelectedSite?.Id}.",
                        $@"{nameof(RefreshUsersFromServer)}", $@"{nameof(TransferOwnershipPageViewModel)}");

                    // Returns users across all sites. The unfiltered list is what gets cached, so
                    // TransferOwnership can later read and update it for any site.
                    var users = await _apiService.GetAllUsersForSites();

                    Logger.LogEvent(
                        $"Successfully returned from API and updating local storage. Site Id: {SelectedSite?.Id}.",
                        $@"{nameof(RefreshUsersFromServer)}", $@"{nameof(TransferOwnershipPageViewModel)}");

                    // The cache is written before filtering, so a later read of "SiteUsers"
                    // returns every site's users, not just this page's list.
                    await BlobCache.LocalMachine.InsertObject("SiteUsers", users);

                    Logger.LogEvent(
                        $"Local storage updated successfully. Site Id: {SelectedSite?.Id}.",
                        $@"{nameof(RefreshUsersFromServer)}", $@"{nameof(TransferOwnershipPageViewModel)}");

                    IsRefreshing = false;

                    // Keeps only this site's users who have accepted their invitation and are not
                    // already the primary owner. Example: a site with a primary owner, one
                    // secondary user and one pending invite shows just the secondary user. A null
                    // SelectedSite throws here and goes to HandleError.
                    if (users != null)
                        users = users
                            .Where(x => x.SiteId == SelectedSite.Id && !x.IsPendingInvitation && x.RoleName != "Primary").ToList();

                    UpdateListItems(users);
                    // True for a null or empty result, which also hides the subtitle in the
                    // finally block.
                    HasNoUsers = users == null || users.Count < 1;
                }
            }
            catch (Exception e)
            {
                HandleError(e, $@"{nameof(RefreshUsersFromServer)}", $@"{nameof(TransferOwnershipPageViewModel)}");
            }
            finally
            {
                // Runs even after an error, so the subtitle shows only when the last known state
                // has users.
                ShowSubtitle = !HasNoUsers;
                IsRefreshing = false;
            }
        }

        private async Task GetUsersForSites()
        {
            Logger.LogEvent(
                $"Executing {nameof(GetUsersForSites)}. Site Id: {SelectedSite?.Id}.",
                $@"{nameof(GetUsersForSites)}", $@"{nameof(TransferOwnershipPageViewModel)}");

            try
            {
                // StopRefreshingAction is called in the finally, so each start is paired with a
                // stop even if loading throws.
                StartRefreshingAction?.Invoke();
                await RefreshUsersFromServer();
            }
            catch (Exception e)
            {
                HandleError(e, $@"{nameof(GetUsersForSites)}", $@"{nameof(TransferOwnershipPageViewModel)}");
            }
            finally
            {
                StopRefreshingAction?.Invoke();
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Receives the already filtered list, prepares each item's display fields, and replaces
        /// SiteUsers wholesale. It stays empty rather than null when no users are given.
        /// </summary>
        private void UpdateListItems(List<DirectSiteUser> users)
        {
            Logger.LogEvent(
                $"Executing {nameof(UpdateListItems)}. Site Id: {SelectedSite?.Id}.",
                $@"{nameof(UpdateListItems)}", $@"{nameof(TransferOwnershipPageViewModel)}");

            try
            {
                if (users != null && users.Count > 0)
                {
                    foreach (var user in users)
                        user.Subtitle = user.IsPendingInvitation ? LanguageResources.InvitationSent : user.Email;

                    // These flags mark the list ends on the items. With one user, the same item
                    // gets both IsLast and IsFirst.
                    var lastUser = users.Last();
                    if (lastUser != null) lastUser.IsLast = true;

                    var firstUser = users.First();
                    if (firstUser != null) firstUser.IsFirst = true;

                    // A new collection is assigned instead of changing the old one. Because of the
                    // reference check in the setter, this always notifies bindings.
                    SiteUsers = new ObservableCollection<DirectSiteUser>(users);
                }
                else
                {
                    SiteUsers = new ObservableCollection<DirectSiteUser>();
                }

                Logger.LogEvent(
                    $"Successfully got list of site users. Site Id: {SelectedSite?.Id}. Number of Users: {SiteUsers?.Count}.",
                    $@"{nameof(UpdateListItems)}", $@"{nameof(TransferOwnershipPageViewModel)}");

                System.Console.WriteLine(users);
            }
            catch (Exception e)
            {
                Logger.LogException(e, $@"{nameof(UpdateListItems)}", $@"{nameof(TransferOwnershipPageViewModel)}");
            }
        }

        /// <summary>
        /// Uses the SelectedUser chosen in ExecuteUserSelectedCommand and the SelectedSite from
        /// Initialize. On success it updates both cache entries to match and navigates back; on any
        /// error it ends in HandleError.
        /// </summary>
        private async Task TransferOwnership()
        {
            Logger.LogEvent(
                $"Executing {nameof(TransferOwnership)}. Site Id: {SelectedUser?.SiteId}. User Id: {SelectedUser?.UserId}.",
                $@"{nameof(TransferOwnership)}", $@"{nameof(TransferOwnershipPageViewModel)}");

            try
            {
                // Offline, only a toast is shown and nothing is sent. IsRefreshing is still
                // cleared by the finally block.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    DependencyService.Get<IToast>().ShowToast(LanguageResources.NoInternetTitle, ToastDuration.Long);
                    return;
                }

                // The loading dialog is disposed when the using block ends, including when a
                // result code below throws.
                using (IProgressDialog dialog = _dialogs.Loading(LanguageResources.Saving))
                {
                    // new Guid throws FormatException if UserId is not in GUID format; the outer
                    // catch reports it.
                    var newRequest = new TransferOwnershipRequest
                    {
                        SiteId = SelectedUser.SiteId,
                        ToUserId = new Guid(SelectedUser.UserId)
                    };

                    Logger.LogEvent(
                        $"Calling API to transfer ownership of site. Site Id: {SelectedUser?.SiteId}. User Id: {SelectedUser?.UserId}.",
                        $@"{nameof(TransferOwnership)}", $@"{nameof(TransferOwnershipPageViewModel)}");

                    var result = await _apiService.TransferOwnership(newRequest);

                    // Result codes handled here: 1 means success, 2 means the caller is not the
                    // primary user, 3 means the target user does not exist. Every code other than
                    // 1 is turned into an exception that the catch below reports.
                    switch (result)
                    {
                        case 1:
                            Logger.LogEvent(
                                $"Successfully returned from API  Ownership transferred. Site Id: {SelectedUser?.SiteId}. New Primary User Id: {SelectedUser?.UserId}.",
                                $@"{nameof(TransferOwnership)}", $@"{nameof(TransferOwnershipPageViewModel)}");

                            // Catch supplies an empty list when the "Sites" entry is absent or
                            // cannot be read.
                            var allSites = await BlobCache.LocalMachine.GetObject<List<DirectSite>>("Sites")
                                .Catch(Observable.Return(new List<DirectSite>()));
                            var sites = allSites;

                            var site = sites.FirstOrDefault(h => h.Id == SelectedSite.Id);
                            // The current user becomes a secondary user of this site, and the new
                            // owner's email is recorded on the site.
                            site.RoleName = "Secondary";
                            site.PrimaryUserEmail = SelectedUser.Email;

                            await BlobCache.LocalMachine.InsertObject("Sites", sites);

                            var allSiteUsers = await BlobCache.LocalMachine.GetObject<List<DirectSiteUser>>("SiteUsers")
                                .Catch(Observable.Return(new List<DirectSiteUser>()));
                            // The filtered items are the same objects held in allSiteUsers.
                            // Changing their roles and then saving allSiteUsers therefore stores
                            // the change.
                            var siteUsers = allSiteUsers
                                .Where(x => x.SiteId == SelectedSite.Id && !x.IsPendingInvitation)
                                .ToList();

                            var usersForSite = siteUsers
                                .Where(x => x.SiteId == SelectedSite.Id);

                            var currentPrimaryUser =
                                usersForSite.FirstOrDefault(x => x.RoleName == "Primary");
                            // Matches by the lowercase hyphenated form that Guid.ToString()
                            // produces. A cached UserId in another format, such as uppercase,
                            // finds no match, and that user's role stays unchanged.
                            var newPrimaryUser =
                                usersForSite.FirstOrDefault(x => x.UserId == newRequest.ToUserId.ToString());

                            if (currentPrimaryUser != null) currentPrimaryUser.RoleName = "Secondary";
                            if (newPrimaryUser != null) newPrimaryUser.RoleName = "Primary";

                            // The whole list is saved back, so users of other sites remain in the
                            // cache.
                            await BlobCache.LocalMachine.InsertObject("SiteUsers", allSiteUsers);

                            Logger.LogEvent("Local storage updated successfully.",
                                $@"{nameof(TransferOwnership)}", $@"{nameof(TransferOwnershipPageViewModel)}");

                            Logger.LogEvent("Navigating back from TransferOwnershipPageViewModel.",
                                $@"{nameof(TransferOwnership)}", $@"{nameof(TransferOwnershipPageViewModel)}");

                            // The updated site object is returned to the previous page under
                            // "SelectedSite".
                            var param = new NavigationParameters {{"SelectedSite", site}};

                            DependencyService.Get<IToast>().ShowToast(LanguageResources.SiteOwnershipTransferred ?? "",
                                ToastDuration.Long);

                            await NavigationService.GoBackAsync(param);

                            break;
                        case 2:
                            Logger.LogEvent(
                                $"Transfer ownership failed - current user is not primary user. Site Id: {SelectedUser?.SiteId}.",
                                $@"{nameof(TransferOwnership)}", $@"{nameof(TransferOwnershipPageViewModel)}");

                            // Thrown inside the try, so this ends in HandleError with the
                            // transfer-specific message, not in a crash.
                            throw new ResultOutOfRangeException(
                                $@"User requesting transfer ownership is not primary user. Site Id: {SelectedUser?.SiteId}.");
                        case 3:
                            Logger.LogEvent(
                                $"Transfer ownership failed - user to transfer to does not exist. Site Id: {SelectedUser?.SiteId}. To User Id: {SelectedUser?.UserId}.",
                                $@"{nameof(TransferOwnership)}", $@"{nameof(TransferOwnershipPageViewModel)}");

                            throw new ResultOutOfRangeException(
                                $@"User does not exist. Site Id: {SelectedUser?.SiteId}. User Id: {SelectedUser?.UserId}.");
                        default:
                            Logger.LogEvent(
                                $"Transfer ownership failed - unknown result code: {result}. Site Id: {SelectedUser?.SiteId}. To User Id: {SelectedUser?.UserId}.",
                                $@"{nameof(TransferOwnership)}", $@"{nameof(TransferOwnershipPageViewModel)}");

                            throw new ResultOutOfRangeException(
                                $@"Transfer ownership request failed.  Unknown code returned from API. Code:{result}. Site Id: {SelectedUser?.SiteId}. To User Id: {SelectedUser?.UserId}.");
                    }
                }
            }
            catch (Exception e)
            {
                // All failures here end with the transfer-specific message from DialogMessages,
                // including the offline-independent cases of a bad user id and an unknown API
                // result.
                HandleError(e, $@"{nameof(TransferOwnership)}", $@"{nameof(TransferOwnershipPageViewModel)}",
                    _dialogMessages.ErrorOccurredTransferringOwnership);
            }
            finally
            {
                // Clears IsRefreshing on every exit path, including the early offline return.
                IsRefreshing = false;
            }
        }
    }
}
