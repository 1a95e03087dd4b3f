/*
 * Drives a screen that lists, per site, the people who have access, and lets the site owner
 * invite, remove or hand over ownership. Cached "SiteUsers" and "Sites" lists are shown first.
 * Then the list from IApiService is cached and shown again. UpdateDisplay turns a flat list into
 * per-site groups and sets the flags the view binds to. Dialog pages report back through
 * navigation parameters that OnNavigatedTo dispatches, and their results act on SelectedUser,
 * which an earlier tap set. Removals and transfers change the server first, then edit the cached
 * lists to match and redisplay from them.
 */
using System.Collections.Generic;
using Prism.Navigation;
using TorreVia.Model;
using System.Windows.Input;
using System.Linq;
using System;
using Akavache;
using TorreVia.Common.Constants;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Essentials;
using Acr.UserDialogs;
using TorreVia.Resx;
using MobileControls.Common;
using MobileControls.Common.DependancyService;
using Prism.Plugin.Popups;
using MobileControls.Common.Utils;
using TorreVia.Interfaces;

namespace TorreVia.ViewModels
{
    /// <summary>
    /// Its state persists across dialog round trips. The ticks live on the row objects themselves
    /// as IsSelected, so any code that replaces those objects must carry the ticks across.
    /// </summary>
    public class UsersPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Used for every server call here: fetching users for all sites, removing one or many
        /// users, and transferring ownership.
        /// </summary>
        private readonly IApiService _apiService;
        /// <summary>
        /// Supplies the predefined messages passed to ShowSimpleDialogMessage,
        /// ShowBottomDialogMessage and HandleError. The Ids of the two delete confirmations are
        /// what OnNavigatedTo matches when a "message" result returns.
        /// </summary>
        private readonly DialogMessages _dialogMessages;

        /// <summary>
        /// Recomputed from the flat user list, not from the grouped collection. In single-site mode
        /// it is true when no row belongs to SelectedSite.
        /// </summary>
        private bool _hasNoUsers;
        /// <summary>
        /// True when the cached "Sites" list has any site with the Primary role. In single-site
        /// mode it is true when the selected site has that role.
        /// </summary>
        private bool _hasPrimarySites;
        /// <summary>
        /// Set only when the page is opened with a "site" parameter. Every single-site branch reads
        /// its Id or RoleName, so it must be non-null whenever FromEditSite is true.
        /// </summary>
        private DirectSite _selectedSite;
        /// <summary>
        /// Keeps the row tapped outside delete mode after the user dialog opens, because the
        /// removeUser and transferOwnership results act on it later. Entering delete mode, a bulk
        /// delete and a loadUsers navigation clear it.
        /// </summary>
        private DirectSiteUser _selectedUser;
        /// <summary>
        /// While true, taps toggle IsSelected instead of opening the user dialog, the back command
        /// cancels the mode instead of leaving the page, and pull-to-refresh does nothing.
        /// </summary>
        private bool _inDeleteMode;

        /// <summary>
        /// One group per site, labelled with the site name and holding that site's rows.
        /// UpdateDisplay replaces it with a new collection instead of editing it.
        /// </summary>
        private ObservableCollection<MobileControls.Common.Utils.Grouping<string, DirectSiteUser>> _siteUsers;

        private ICommand _enterDeleteModeCommand;
        private ICommand _navigateBackToSettingsCommand;
        private ICommand _refreshUsersCommand;
        private ICommand _selectUserCommand;
        private ICommand _navigateToAddUserCommand;
        private ICommand _userOptionsCommand;
        private ICommand _deleteAllSelectedCommand;
        /// <summary>
        /// Both actions are invoked with a null check, so they may stay unset. Start runs only when
        /// GetUsersForSites finds no cached rows. Stop runs at the end of every refresh or load
        /// attempt, whether it succeeded or not.
        /// </summary>
        private Action _startRefreshingAction;
        private Action _stopRefreshingAction;

        /// <summary>
        /// Each command is bound once here to an async void handler. Every handler except the
        /// enter-delete-mode one catches and logs its own exceptions.
        /// </summary>
        public UsersPageViewModel(INavigationService navigationService,
            IApiService apiService,
            DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;


            // Bound to the back action, which in delete mode only cancels the selection.
            NavigateBackToSettingsCommand = new Command(BackToSettingsPage);
            RefreshUsersCommand = new Command(ExecuteRefreshUsersCommand);
            SelectUserCommand = new Command(ExecuteSelectUserCommand);
            NavigateToAddUserCommand = new Command(LaunchAddUserToSitePage);
            UserOptionsCommand = new Command(ExecuteUserOptionsCommand);
            EnterDeleteModeCommand = new Command(ExecuteEnterDeleteModeCommand);
            DeleteAllSelectedCommand = new Command(ExecuteDeleteAllSelectedCommand);

        }

        /// <summary>
        /// The command properties raise a change notification only when a different instance is
        /// assigned. In this class that happens only in the constructor.
        /// </summary>
        public ICommand EnterDeleteModeCommand
        {
            get => _enterDeleteModeCommand;
            set
            {
                if (Equals(_enterDeleteModeCommand, value)) return;
                _enterDeleteModeCommand = value;
                OnPropertyChanged(nameof(EnterDeleteModeCommand));
            }
        }

        public ICommand NavigateBackToSettingsCommand
        {
            get => _navigateBackToSettingsCommand;
            set
            {
                if (Equals(_navigateBackToSettingsCommand, value)) return;
                _navigateBackToSettingsCommand = value;
                OnPropertyChanged(nameof(NavigateBackToSettingsCommand));
            }
        }

        public ICommand RefreshUsersCommand
        {
            get => _refreshUsersCommand;
            set
            {
                if (Equals(_refreshUsersCommand, value)) return;
                _refreshUsersCommand = value;
                OnPropertyChanged(nameof(RefreshUsersCommand));
            }
        }

        public ICommand SelectUserCommand
        {
            get => _selectUserCommand;
            set
            {
                if (Equals(_selectUserCommand, value)) return;
                _selectUserCommand = value;
                OnPropertyChanged(nameof(SelectUserCommand));
            }
        }

        public ICommand NavigateToAddUserCommand
        {
            get => _navigateToAddUserCommand;
            set
            {
                if (Equals(_navigateToAddUserCommand, value)) return;
                _navigateToAddUserCommand = value;
                OnPropertyChanged(nameof(NavigateToAddUserCommand));
            }
        }

        public ICommand UserOptionsCommand
        {
            get => _userOptionsCommand;
            set
            {
                if (Equals(_userOptionsCommand, value)) return;
                _userOptionsCommand = value;
                OnPropertyChanged(nameof(UserOptionsCommand));
            }
        }

        public ICommand DeleteAllSelectedCommand
        {
            get => _deleteAllSelectedCommand;
            set
            {
                if (Equals(_deleteAllSelectedCommand, value)) return;
                _deleteAllSelectedCommand = value;
                OnPropertyChanged(nameof(DeleteAllSelectedCommand));
            }
        }

        /// <summary>
        /// Equals compares collection references, so each new collection from UpdateDisplay counts
        /// as a change and notifies the view even when its contents are the same.
        /// </summary>
        public ObservableCollection<MobileControls.Common.Utils.Grouping<string, DirectSiteUser>> SiteUsers
        {
            get => _siteUsers;
            set
            {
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

        /// <summary>
        /// A null assignment is allowed and means no row is current. The dialog result branches in
        /// OnNavigatedTo then act on null.
        /// </summary>
        public DirectSiteUser SelectedUser
        {
            get => _selectedUser;
            set
            {
                if (Equals(_selectedUser, value)) return;
                SetProperty(ref _selectedUser, value);
            }
        }

        public bool HasPrimarySites
        {
            get => _hasPrimarySites;
            set
            {
                if (_hasPrimarySites == value) return;
                SetProperty(ref _hasPrimarySites, value);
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

        /// <summary>
        /// Switches UpdateDisplay to one site's rows, and makes the add button open a prefilled
        /// invitation instead of the site picker.
        /// </summary>
        private bool _fromEditSite = false;

        public bool FromEditSite
        {
            get => _fromEditSite;
            set
            {
                if (_fromEditSite == value) return;
                SetProperty(ref _fromEditSite, value);
            }
        }

        /// <summary>
        /// Starts as the general empty-state text. It is switched to the single-site or the
        /// no-primary-sites variant depending on mode and HasPrimarySites.
        /// </summary>
        private string _noUserDetail = LanguageResources.NoUserDetail;

        public string NoUserDetail
        {
            get => _noUserDetail;
            set
            {
                // Ordinal comparison, so only an identical string skips the update.
                if (string.Equals(_noUserDetail, value, StringComparison.Ordinal)) return;
                SetProperty(ref _noUserDetail, value);
            }
        }

        /// <summary>
        /// Both start false, so add and delete stay unavailable until OnNavigatedTo or
        /// UpdateDisplay has evaluated the data.
        /// </summary>
        bool _allowAdd = false;
        bool _allowDelete = false;

        public bool AllowAdd
        {
            get => _allowAdd;
            set
            {
                if (_allowAdd == value) return;
                SetProperty(ref _allowAdd, value);
            }
        }

        public bool AllowDelete
        {
            get => _allowDelete;
            set
            {
                if (_allowDelete == value) return;
                SetProperty(ref _allowDelete, value);
            }
        }


        public bool InDeleteMode
        {
            get => _inDeleteMode;
            set
            {
                if (_inDeleteMode == value) return;
                SetProperty(ref _inDeleteMode, value);
            }
        }

        /// <summary>
        /// Doubles as the selection counter in delete mode, where it shows "&lt;count&gt; Selected"
        /// or the select prompt. Outside delete mode it returns to the plain Users text.
        /// </summary>
        private string _title = LanguageResources.Users;

        public string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal)) return;
                SetProperty(ref _title, value);
            }
        }

        /// <summary>
        /// Reads the main page width on every get and has no change notification, so a binding gets
        /// the width at the moment it reads.
        /// </summary>
        public double ScreenWidth
        {
            get => Xamarin.Forms.Application.Current.MainPage.Width;
        }
        /// <summary>
        /// Invoked by GetUsersForSites only when the cache had nothing to show.
        /// </summary>
        public Action StartRefreshingAction
        {
            get => _startRefreshingAction;
            set
            {
                if (Equals(_startRefreshingAction, value)) return;
                _startRefreshingAction = value;
                OnPropertyChanged(nameof(StartRefreshingAction));
            }
        }
        /// <summary>
        /// Invoked in the finally blocks of both load paths, so it also runs after errors and after
        /// a refresh skipped in delete mode.
        /// </summary>
        public Action StopRefreshingAction
        {
            get => _stopRefreshingAction;
            set
            {
                if (Equals(_stopRefreshingAction, value)) return;
                _stopRefreshingAction = value;
                OnPropertyChanged(nameof(StopRefreshingAction));
            }
        }

        /// <summary>
        /// Returns the API list as it is; it can be null. That is why the log uses ?. and why both
        /// callers check for null before carrying selections across.
        /// </summary>
        public async Task<List<DirectSiteUser>> GetSiteUsersFromServer()
        {
            // This fails fast without network. Callers catch the exception and pass it to
            // HandleError, which keeps the cached list on screen.
            if (Xamarin.Essentials.Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
            {
                throw new NoInternetException("No internet");
            }

            Logger.LogEvent("Calling API get users for Site", nameof(GetSiteUsersFromServer), nameof(UsersPageViewModel));
            // One call returns users for every site. Narrowing to a single site happens later in
            // UpdateDisplay.
            var users = await _apiService.GetAllUsersForSites();

            Logger.LogEvent($"Successfully returned from API. Number of users. {users?.Count}.", nameof(GetSiteUsersFromServer), nameof(UsersPageViewModel));

            return users;

        }

        /// <summary>
        /// Each parameter key is checked on its own, in this order: removeUser, transferOwnership,
        /// siteInvitationResult, usersContextResult, message, loadUsers. One navigation that
        /// carries several keys runs them in sequence. An exception in any branch skips the
        /// remaining branches and is only logged.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                if (parameters.ContainsKey("removeUser") && parameters.GetValue<bool>("removeUser"))
                {
                    try
                    {

                        // Navigation stays blocked for the whole delete. The finally restores it
                        // and clears the spinner even when DeleteUser fails.
                        CanNavigate = false;
                        // This runs when a dialog returns with removeUser set. It acts on
                        // SelectedUser, which that earlier tap set before navigating away.
                        await DeleteUser(SelectedUser);

                    }
                    finally
                    {
                        IsRefreshing = false;
                        CanNavigate = true;
                    }
                }

                // Only the presence of the key matters; its value is not read. The transfer
                // targets SelectedUser.
                if (parameters.ContainsKey("transferOwnership"))
                {
                    await TransferOwnership();
                }

                if (parameters.ContainsKey("siteInvitationResult"))
                {
                    // A code of 1 reloads so the new invitee appears, and codes 0, 2, 3 and 4 each
                    // show a message. Any other value does nothing.
                    var result = parameters.GetValue<int>("siteInvitationResult");

                    switch (result)
                    {
                        case 1: //User added
                            await GetUsersForSites();
                            break;
                        case 0: //Error occurred sending
                            await ShowSimpleDialogMessage(_dialogMessages.AddUser_ErrorOccurred);
                            break;
                        case 4: //You already have access
                            await ShowSimpleDialogMessage(_dialogMessages.AddUser_YouAlreadyHaveAccess);
                            break;
                        case 2: //Invite already pending
                            await ShowSimpleDialogMessage(_dialogMessages.AddUser_InviteAlreadyPending);
                            break;
                        case 3: //User already has access
                            await ShowSimpleDialogMessage(_dialogMessages.AddUser_UserAlreadyHasAccess);
                            break;
                    }
                }

                if (parameters.ContainsKey("usersContextResult"))
                {
                    // Select enters delete mode with nothing ticked. With a null argument,
                    // ExecuteEnterDeleteModeCommand reaches no await, so it finishes with
                    // InDeleteMode true before ExecuteSelectAllCommand runs. If CanNavigate is
                    // false at that moment, delete mode is not entered, but select-all still
                    // toggles the ticks.
                    var result = parameters.GetValue<NotificationContextResultCodes>("usersContextResult");

                    switch (result)
                    {
                        case NotificationContextResultCodes.Select:
                            ExecuteEnterDeleteModeCommand(null);
                            break;
                        case NotificationContextResultCodes.SelectAll:
                            ExecuteEnterDeleteModeCommand(null);
                            ExecuteSelectAllCommand(null);
                            break;
                    }
                }

                if (parameters.ContainsKey("message"))
                {
                    // Result is compared with the literal "Button1". Any other value, including a
                    // null Result, falls into the deleting branch.
                    var message = parameters.GetValue<DialogMessage>("message");
                    var result = message.Result;

                    // Button1 means cancel here. It drops out of delete mode through
                    // BackToSettingsPage, which clears selections instead of navigating back while
                    // InDeleteMode is on.
                    if (message.Id == EDialogMessageId.DeleteUser_Single_Confirmation)
                    {
                        if (result == "Button1")
                        {
                            if (InDeleteMode)
                            {
                                BackToSettingsPage(null);
                            }

                        }
                        else
                        {
                            if (InDeleteMode)
                            {
                                // DeleteAllSelected is async void and is not awaited, so the later
                                // branches of this method run while the deletion is still in
                                // progress.
                                DeleteAllSelected();
                            }
                        }

                    }
                    else if (message.Id == EDialogMessageId.DeleteUser_Multi_Confirmation)
                    {

                        if (result == "Button1")
                        {
                            if (InDeleteMode)
                            {
                                BackToSettingsPage(null);
                            }
                        }
                        else
                        {
                            // Unlike the single-user branch, this deletes without first checking
                            // InDeleteMode.
                            DeleteAllSelected();
                        }

                    }
                }


                if (parameters.ContainsKey("loadUsers") && parameters.GetValue<bool>("loadUsers"))
                {
                    // Clearing this means a later removeUser or transferOwnership result cannot
                    // act on a row from an earlier visit.
                    SelectedUser = null;
                    // Missing or unreadable cache entries fall back to empty lists, so the flags
                    // below are computed from empty data instead of failing.
                    var siteUsers = await BlobCache.LocalMachine.GetObject<List<DirectSiteUser>>("SiteUsers").Catch(Observable.Return(new List<DirectSiteUser>()));
                    var sites = await BlobCache.LocalMachine.GetObject<List<DirectSite>>("Sites").Catch(Observable.Return(new List<DirectSite>()));

                    // A "site" parameter narrows the screen to that one site. FromEditSite is only
                    // ever set to true, never back to false, so later updates stay filtered to it.
                    if (parameters.ContainsKey("site"))
                    {
                        FromEditSite = true;
                        SelectedSite = parameters.GetValue<DirectSite>("site");
                        NoUserDetail = LanguageResources.NoUserDetailSingleSite;
                        // For example, an empty cached list makes All return true, so HasNoUsers
                        // is true. If the "site" value is null, SelectedSite.Id throws here and
                        // the outer catch logs it, so GetUsersForSites is not called.
                        HasNoUsers = siteUsers == null || siteUsers.All(x => x.SiteId != SelectedSite.Id);
                        // Only the site's owner may add or remove people, so both flags depend on
                        // the Primary role.
                        AllowAdd = SelectedSite.RoleName == "Primary"; //Can't add or delete users from Secondary Site
                        HasPrimarySites = SelectedSite.RoleName == "Primary"; //Can't add or delete users from Secondary Site
                    }
                    else
                    {
                        // These flags give the empty state from cached data before the load below.
                        // UpdateDisplay sets them again from the data it shows.
                        HasNoUsers = siteUsers == null || siteUsers.Count < 1;
                        HasPrimarySites = sites != null && sites.Any(h => h.RoleName == "Primary");

                        if (HasPrimarySites)
                        {
                            NoUserDetail = LanguageResources.NoUserDetail;
                            AllowAdd = true;
                        }
                        else
                        {
                            NoUserDetail = LanguageResources.NoUserDetailNoSites;
                            AllowAdd = false;
                        }
                    }
                    // GetUsersForSites catches its own exceptions, so a failed load never reaches
                    // the outer catch here.
                    await GetUsersForSites();
                    siteUsers = null;
                    sites = null;
                }


            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedTo), nameof(UsersPageViewModel));
            }
        }

        /// <summary>
        /// Unlike GetUsersForSites, this goes straight to the server. It shows no cached rows first
        /// and does not write the result to the cache.
        /// </summary>
        public async void ExecuteRefreshUsersCommand(object obj)
        {
            Logger.LogEvent("Executing ExecuteRefreshUsersCommand.", nameof(ExecuteRefreshUsersCommand), nameof(UsersPageViewModel));

            try
            {
                // A pull-to-refresh is ignored while in delete mode, so a reload cannot replace
                // the groups the user is selecting from.
                if (!InDeleteMode)
                {
                    IsRefreshing = true;

                    // Offline this throws NoInternetException, which skips the display update. The
                    // finally still stops the spinner.
                    var users = await GetSiteUsersFromServer();

                    //Copy back any users that are already selected
                    if (users != null && SiteUsers != null && SiteUsers.SelectMany(x => x.ToList()).Any(c => c.IsSelected))
                    {
                        foreach (var siteUser in SiteUsers.SelectMany(x => x.ToList()).Where(x => x.IsSelected))
                        {
                            var user = users.FirstOrDefault(x => x.SiteId == siteUser.SiteId && x.UserId == siteUser.UserId);

                            if (user != null)
                            {
                                user.IsSelected = true;
                            }
                        }
                    }

                    UpdateDisplay(users);
                }
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(ExecuteRefreshUsersCommand), nameof(UsersPageViewModel));
            }
            finally
            {
                IsRefreshing = false;
                StopRefreshingAction?.Invoke();
            }

        }


        /// <summary>
        /// Reloads from cache and then from the server each time the app resumes. This also happens
        /// in delete mode, where the carried-over ticks keep the selection.
        /// </summary>
        public override async void OnResume()
        {
            Logger.LogEvent("Executing OnResume.", nameof(OnResume), nameof(UsersPageViewModel));

            base.OnResume();

            try
            {
                await GetUsersForSites();
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(OnResume), nameof(UsersPageViewModel));
            }
        }

        /// <summary>
        /// Example: if the cache has 5 rows, they are shown at once, no spinner starts, and the
        /// server list replaces them. If the cache is empty, IsRefreshing becomes true and
        /// StartRefreshingAction runs until the finally. If the server call fails, HandleError runs
        /// and whatever was last displayed stays on screen.
        /// </summary>
        private async Task GetUsersForSites()
        {
            try
            {
                Logger.LogEvent("Executing GetUsersForSites.", nameof(GetUsersForSites), nameof(UsersPageViewModel));

                // Cached data is shown first for an instant display. The server copy then replaces
                // it. A failed cache read yields an empty list rather than an exception.
                var users = await BlobCache.LocalMachine.GetObject<List<DirectSiteUser>>("SiteUsers").Catch(Observable.Return(new List<DirectSiteUser>()));

                if (users != null && users.Count > 0)
                {
                    Logger.LogEvent($"Cache has {users.Count} user records", nameof(GetUsersForSites), typeof(UsersPageViewModel).ToString());

                    // Cached rows go through the same UpdateDisplay as server rows, so CanDelete,
                    // subtitles and grouping are recomputed from the current "Sites" cache.
                    UpdateDisplay(users);
                }

                // The refresh spinner is shown only when the cache had nothing to display.
                // Otherwise the cached list stays on screen while the server call runs.
                IsRefreshing = users == null || users.Count < 1;

                if (IsRefreshing)
                {
                    StartRefreshingAction?.Invoke();
                }

                Logger.LogEvent("Getting notifications from server", nameof(GetUsersForSites), typeof(UsersPageViewModel).ToString());

                var usersFromServer = await GetSiteUsersFromServer();

                Logger.LogEvent($"Server has {usersFromServer?.Count} user records", nameof(GetUsersForSites), typeof(UsersPageViewModel).ToString());

                // The server result is written to the cache before it is displayed, so the next
                // visit starts from it. A server error skips both the write and the display.
                await BlobCache.LocalMachine.InsertObject("SiteUsers", usersFromServer);

                //Copy back any users that are already selected
                if (usersFromServer != null && SiteUsers != null && SiteUsers.SelectMany(x => x.ToList()).Any(c => c.IsSelected))
                {
                    foreach (var siteUser in SiteUsers.SelectMany(x => x.ToList()).Where(x => x.IsSelected))
                    {
                        var user = usersFromServer.FirstOrDefault(x => x.SiteId == siteUser.SiteId && x.UserId == siteUser.UserId);

                        if (user != null)
                        {
                            user.IsSelected = true;
                        }
                    }
                }


                // UpdateDisplay receives the server list even when it is null, which produces an
                // empty collection.
                UpdateDisplay(usersFromServer);
                users = null;
                usersFromServer = null;

            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(GetUsersForSites), typeof(UsersPageViewModel).ToString());
            }
            finally
            {
                IsRefreshing = false;
                StopRefreshingAction?.Invoke();
            }
        }

        /// <summary>
        /// Acts both as the back button and as the cancel for delete mode. The CanNavigate check
        /// ignores presses while another navigation is in progress. That includes calls from
        /// OnNavigatedTo made while navigation is blocked, which then leave delete mode on.
        /// </summary>
        private async void BackToSettingsPage(object obj)
        {
            if (CanNavigate)
            {
                Logger.LogEvent("User has pressed the back to settings page button. Navigating back from UsersPageViewModel.", nameof(BackToSettingsPage), nameof(UsersPageViewModel));

                CanNavigate = false;

                try
                {
                    if (InDeleteMode)
                    {
                        Logger.LogEvent("User has pressed the back button. Cancelling delete mode.", nameof(BackToSettingsPage), nameof(UsersPageViewModel));

                        Title = LanguageResources.Users;
                        InDeleteMode = false;

                        // Leaving delete mode clears every tick instead of navigating. A later
                        // back press then actually leaves the page.
                        foreach (var user in SiteUsers.SelectMany(x => x))
                        {
                            user.IsSelected = false;
                        }
                    }
                    else
                    {
                        await NavigationService.GoBackAsync();
                    }

                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(BackToSettingsPage), nameof(UsersPageViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Runs synchronously and derives all bound state from one flat list: CanDelete, subtitles,
        /// groups, the empty-state flags, AllowAdd, AllowDelete and Title. A null or empty list
        /// gives an empty collection, and the flags are still evaluated afterwards.
        /// </summary>
        private void UpdateDisplay(List<DirectSiteUser> users)
        {
            try
            {
                Logger.LogEvent($"Executing {nameof(UpdateDisplay)}. Number of users for all sites: {users?.Count}.", nameof(UpdateDisplay), nameof(UsersPageViewModel));

                if (users != null && users.Count > 0)
                {
                    // This blocks on the cache read with Wait so the method can stay synchronous
                    // for its callers. A null result becomes an empty list, so the Contains checks
                    // below are always safe.
                    List<DirectSite> sites = BlobCache.LocalMachine.GetObject<List<DirectSite>>("Sites").Catch(Observable.Return(new List<DirectSite>())).Wait() ?? new List<DirectSite>();
                    // Example: with site A cached as Primary and site B as Secondary, only
                    // invitations and Secondary rows on A become deletable, and B's rows show with
                    // no delete option.
                    List<Guid> primarySites = sites.Where(x => x.RoleName == "Primary").Select(x => x.Id).ToList();

                    // CanDelete is only ever set to true in this loop, never to false.
                    foreach (var user in users)
                    {
                        // Pending invitations and Secondary users are only deletable on sites
                        // where the current user is Primary. Entries with any other role are shown
                        // as owners and never get CanDelete set here.
                        if (user.IsPendingInvitation)
                        {
                            if (primarySites.Contains(user.SiteId))
                            {
                                user.CanDelete = true;
                            }

                            user.Subtitle = LanguageResources.InvitationSent;
                        }
                        else
                        {
                            if (user.RoleName == "Secondary")
                            {
                                if (primarySites.Contains(user.SiteId))
                                {
                                    user.CanDelete = true;
                                }

                                user.Subtitle = user.Email;
                            }
                            else
                            {
                                // Every row that is neither a pending invitation nor Secondary is
                                // shown as an owner, with this colour.
                                user.SubtitleColour = "#4A5AED";

                                // The current user's own owner row gets an extra label. This
                                // relies on Application.Current being App; any other type would
                                // throw here.
                                if (user.UserId == (Xamarin.Forms.Application.Current as App).CurrentUserId)
                                {
                                    user.Subtitle = LanguageResources.Owner + " " + LanguageResources.You;
                                }
                                else
                                {
                                    user.Subtitle = LanguageResources.Owner;
                                }
                            }
                        }
                    }

                    // OrderBy is stable, so the second OrderBy sorts by RoleName and keeps the
                    // LastName order within each role. Groups appear in the order their site is
                    // first seen in that sorted list. Example: a Primary row on site Y ahead of a
                    // Secondary row on site X puts group Y first. Two sites with the same name
                    // form two groups with the same header.
                    var grouped =
                        from user in users.OrderBy(user => user.LastName).OrderBy(user => user.RoleName) //Order primary user first
                        group user by new { user.SiteId, user.SiteName } into userGroup
                        select new MobileControls.Common.Utils.Grouping<string, DirectSiteUser>(userGroup.Key.SiteName, userGroup);

                    // When opened for one site, the grouping is rebuilt from that site's users
                    // only. SelectedSite must be set whenever FromEditSite is true.
                    if (FromEditSite)
                    {
                        // If no row belongs to the site, grouped is empty and SiteUsers becomes an
                        // empty collection.
                        var singleSiteUsers = users.Where(h => h.SiteId == SelectedSite.Id).ToList();

                        grouped =
                       from user in singleSiteUsers.OrderBy(user => user.LastName).OrderBy(user => user.RoleName) //Order primary user first
                       group user by new { user.SiteId, user.SiteName } into userGroup
                       select new MobileControls.Common.Utils.Grouping<string, DirectSiteUser>(userGroup.Key.SiteName, userGroup);
                    }

                    // The first and last rows of each group are flagged, presumably for layout.
                    // The grouping query is re-run when the collection is built below, so the
                    // flags must land on the same user objects it will see again.
                    foreach (var by in grouped)
                    {
                        // In a group with one row, that row receives both IsLast and IsFirst.
                        var last = by.Last();
                        if (last != null)
                        {
                            last.IsLast = true;
                        }

                        var first = by.First();
                        if (first != null)
                        {
                            first.IsFirst = true;
                        }
                    }

                    // Building the collection enumerates the deferred query again over the same
                    // user objects, so the flags set above are present in it.
                    SiteUsers = new ObservableCollection<MobileControls.Common.Utils.Grouping<string, DirectSiteUser>>(grouped);

                }
                else
                {

                    SiteUsers = new ObservableCollection<MobileControls.Common.Utils.Grouping<string, DirectSiteUser>>();
                }


                try
                {
                    if (FromEditSite)
                    {
                        NoUserDetail = LanguageResources.NoUserDetailSingleSite;
                        HasNoUsers = users == null || users.All(x => x.SiteId != SelectedSite.Id);
                        AllowAdd = SelectedSite.RoleName == "Primary"; //Can't add or delete users from Secondary Site
                        HasPrimarySites = SelectedSite.RoleName == "Primary"; //Can't add or delete users from Secondary Site
                        // In single-site mode, delete is offered whenever the site has any rows.
                        // CanDelete is not consulted here.
                        AllowDelete = !HasNoUsers;
                        Logger.LogEvent($"Successfully updated display. Number of users in site: {SiteUsers?.Count}.  Site Id: {SelectedSite?.Id}", nameof(UpdateDisplay), nameof(UsersPageViewModel));
                    }
                    else
                    {
                        HasNoUsers = users == null || users.Count < 1;
                        // HasPrimarySites is not recomputed here. It keeps the value set in
                        // OnNavigatedTo.
                        if (HasPrimarySites)
                        {
                            NoUserDetail = LanguageResources.NoUserDetail;
                            AllowAdd = true;
                        }
                        else
                        {
                            NoUserDetail = LanguageResources.NoUserDetailNoSites;
                            AllowAdd = false;
                        }

                        // Delete is offered only if at least one row was marked deletable above. A
                        // null list would throw here; the inner catch logs that and skips the
                        // title update.
                        AllowDelete = users.Any(x => x.CanDelete);

                        Logger.LogEvent($"Successfully updated display. Number of users: {SiteUsers?.Count}.", nameof(UpdateDisplay), nameof(UsersPageViewModel));
                    }

                    // The count includes ticks that were carried over, so after a reload with 2
                    // ticked rows the title is "2 " followed by the Selected text.
                    if (InDeleteMode)
                    {
                        var selectedCount = SiteUsers.SelectMany(x => x.ToList()).Count(c => c.IsSelected);
                        Title = selectedCount > 0 ? $"{selectedCount} {LanguageResources.Selected}" : LanguageResources.SelectUser;
                    }
                    else
                    {
                        Title = LanguageResources.Users;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(GetUsersForSites), nameof(UsersPageViewModel));
                }

                Console.WriteLine(users);

            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(UpdateDisplay), nameof(UsersPageViewModel));
            }


        }

        /// <summary>
        /// The CanNavigate check stops a quick double tap from opening the user dialog twice. An
        /// argument that is not a DirectSiteUser reaches SelectUser as null.
        /// </summary>
        private async void ExecuteSelectUserCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    await SelectUser(obj as DirectSiteUser);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteSelectUserCommand), nameof(UsersPageViewModel));
                }
                finally
                {
                    CanNavigate = true;

                }
            }
        }

        /// <summary>
        /// In delete mode this only toggles a tick and retitles; outside it, it opens the user
        /// dialog. A null argument toggles nothing in delete mode, and outside it clears
        /// SelectedUser without navigating.
        /// </summary>
        private async Task SelectUser(DirectSiteUser obj)
        {
            if (InDeleteMode)
            {

                var user = obj;

                Logger.LogEvent($"User has {(user != null && user.IsSelected ? "deselected" : "selected")}. a user. User Id: {user?.UserId}. SiteId: {user?.SiteId}", nameof(SelectUser), nameof(UsersPageViewModel));

                // In delete mode, only deletable rows toggle. The title is recounted either way,
                // for example "3 Selected", or the select prompt when the count is zero.
                if (user != null && user.CanDelete)
                {
                    user.IsSelected = !user.IsSelected;
                }

                var selectedCount = SiteUsers.SelectMany(x => x.ToList()).Count(c => c.IsSelected);
                Title = selectedCount > 0 ? $"{selectedCount} {LanguageResources.Selected}" : LanguageResources.SelectUser;
            }
            else
            {
                // SelectedUser stays set after the dialog opens. OnNavigatedTo uses it when the
                // dialog returns with removeUser or transferOwnership.
                SelectedUser = obj;

                if (SelectedUser != null)
                {
                    Logger.LogEvent("User has selected user. User Id: " + SelectedUser?.UserId + ".", nameof(ExecuteSelectUserCommand), nameof(UsersPageViewModel));

                    // isPrimary carries CanDelete. UpdateDisplay sets that to true for invitations
                    // and Secondary rows on sites where the current user is Primary.
                    NavigationParameters param = new NavigationParameters
                    {
                        { "siteUser", SelectedUser },
                        { "isPrimary", SelectedUser.CanDelete }
                    };

                    await NavigationService.NavigateAsync("DialogUser", param);
                }
            }
        }

        /// <summary>
        /// Removes one user on the server, then edits the cached list to match and redisplays from
        /// it, without reloading from the server. A false result from the API is only logged and no
        /// dialog is shown. Exceptions show the DeleteUser_Error message.
        /// </summary>
        private async Task DeleteUser(DirectSiteUser user)
        {
            try
            {
                // Offline, only a toast appears. The cache and the screen are left unchanged.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    Xamarin.Forms.DependencyService.Get<IToast>().ShowToast(LanguageResources.NoInternetTitle, ToastDuration.Long, "#D7324F", ToastLocation.Bottom);

                }
                else
                {
                    // The using block disposes the loading overlay, so it closes after success, a
                    // false result or an exception.
                    using (_dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.None))
                    {
                        Logger.LogEvent($"Calling API to delete user from Site. User Id: {user?.UserId}. Site Id: {user?.SiteId}.", nameof(DeleteUser), nameof(UsersPageViewModel));

                        var result = await _apiService.RemoveUserFromSite(user);

                        if (result)
                        {
                            Logger.LogEvent($"Successfully returned from API. User deleted: {user?.UserId}. Site Id: {user?.SiteId}. Updating cache.", nameof(DeleteUser), nameof(UsersPageViewModel));

                            var users = await BlobCache.LocalMachine.GetObject<List<DirectSiteUser>>("SiteUsers").Catch(Observable.Return(new List<DirectSiteUser>()));

                            var siteCount = users.Count(x => x.SiteId == user.SiteId);

                            // A site whose cached list holds two or fewer entries is dropped from
                            // the cache entirely, not just the removed row. For example, with an
                            // owner and one invitee cached for a site, removing the invitee leaves
                            // no entry for that site.
                            if (siteCount <= 2)
                            {
                                users = users.Where(x => x.SiteId != user.SiteId).ToList();
                            }
                            else
                            {
                                DirectSiteUser remove;

                                // An entry with no UserId is matched by email on its site.
                                if (string.IsNullOrEmpty(user.UserId))
                                {
                                    remove = users.FirstOrDefault(x => x.Email == user.Email && x.SiteId == user.SiteId);
                                    users = users.Where(x => x.Email != user.Email || x.SiteId != user.SiteId).ToList();

                                }
                                else
                                {
                                    // When the entry has a UserId, only the first cached entry
                                    // with that UserId on the site is removed.
                                    remove = users.FirstOrDefault(x => x.UserId == user.UserId && x.SiteId == user.SiteId);
                                }

                                if (remove != null)
                                {
                                    users.Remove(remove);
                                }
                            }


                            // The cache is written before the toast and the redisplay, so a later
                            // load from the cache sees the removal.
                            await BlobCache.LocalMachine.InsertObject("SiteUsers", users);

                            Logger.LogEvent($"Local storage updated successfully. User Id: {user?.UserId}. Site Id: {user?.SiteId}.", nameof(DeleteUser), nameof(UsersPageViewModel));

                            Xamarin.Forms.DependencyService.Get<IToast>().ShowToast(LanguageResources.UserDeleted ?? "", ToastDuration.Long, "#4A5AED", ToastLocation.Bottom);

                            UpdateDisplay(users);
                        }
                        else
                        {
                            Logger.LogEvent($"Site user could not be deleted - API returned false. User Id: {user?.UserId}. Site Id: {user?.SiteId}.", nameof(DeleteUser), nameof(UsersPageViewModel));

                        }
                    }
                }

            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(DeleteUser), nameof(UsersPageViewModel), _dialogMessages.DeleteUser_Error);

            }
        }

        /// <summary>
        /// Transfers ownership of SelectedUser's site to SelectedUser on the server. A success then
        /// mirrors the change into the "Sites" and "SiteUsers" caches. Result codes other than 1
        /// raise errors that end in the ErrorOccurredTransferringOwnership dialog.
        /// </summary>
        private async Task TransferOwnership()
        {
            try
            {
                Logger.LogEvent($"Executing {nameof(TransferOwnership)}. Site Id: {SelectedUser?.SiteId}. User Id: {SelectedUser?.UserId}.", nameof(TransferOwnership), nameof(UsersPageViewModel));

                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    Xamarin.Forms.DependencyService.Get<IToast>().ShowToast(LanguageResources.NoInternetTitle, ToastDuration.Long, "#D7324F", ToastLocation.Bottom);
                }
                else
                {
                    using (_dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.None))
                    {
                        // new Guid throws if UserId is null or not in GUID format. The catch then
                        // shows the transfer error, and no server call is made.
                        var newRequest = new TransferOwnershipRequest
                        {
                            SiteId = SelectedUser.SiteId,
                            ToUserId = new Guid(SelectedUser.UserId)
                        };

                        Logger.LogEvent($"Calling API to transfer ownership of site. Site Id: {SelectedUser?.SiteId}. User Id: {SelectedUser?.UserId}.", nameof(TransferOwnership), nameof(UsersPageViewModel));

                        var result = await _apiService.TransferOwnership(newRequest);

                        switch (result)
                        {
                            case 1: //Success
                                Logger.LogEvent($"Successfully returned from API  Ownership transferred. Site Id: {SelectedUser?.SiteId}. New Primary User Id: {SelectedUser?.UserId}.", nameof(TransferOwnership), nameof(UsersPageViewModel));

                                var sites = await BlobCache.LocalMachine.GetObject<List<DirectSite>>("Sites").Catch(Observable.Return(new List<DirectSite>()));

                                // The site is assumed to be present in the cache. If it is
                                // missing, the next line throws after the server has already
                                // transferred ownership.
                                var selectedSite = sites.FirstOrDefault(h => h.Id == newRequest.SiteId);

                                // After the transfer the current user is no longer the owner, so
                                // the cached site is marked Secondary with the new owner's email.
                                selectedSite.RoleName = "Secondary";
                                selectedSite.PrimaryUserEmail = SelectedUser.Email;

                                await BlobCache.LocalMachine.InsertObject("Sites", sites);

                                var users = await BlobCache.LocalMachine.GetObject<List<DirectSiteUser>>("SiteUsers").Catch(Observable.Return(new List<DirectSiteUser>()));

                                // This is a deferred query, so both FirstOrDefault calls scan the
                                // current users list.
                                var sitePrimaryUser = users.Where(x => x.SiteId == newRequest.SiteId);

                                // Both lookups run against the same cached objects, so changing
                                // their roles changes the list that is written back below.
                                var oldPrimary = sitePrimaryUser.FirstOrDefault(x => x.RoleName == "Primary");
                                // Guid.ToString gives the lowercase hyphenated form, so newPrimary
                                // is found only when the cached UserId is written the same way.
                                // Otherwise only the old owner is demoted in the cache.
                                var newPrimary = sitePrimaryUser.FirstOrDefault(x => x.UserId == newRequest.ToUserId.ToString());

                                if (oldPrimary != null)
                                {
                                    oldPrimary.RoleName = "Secondary";
                                }

                                if (newPrimary != null)
                                {
                                    newPrimary.RoleName = "Primary";
                                }


                                await BlobCache.LocalMachine.InsertObject("SiteUsers", users);

                                Logger.LogEvent("Local storage updated successfully.", nameof(TransferOwnership), nameof(UsersPageViewModel));

                                Xamarin.Forms.DependencyService.Get<IToast>().ShowToast(LanguageResources.SiteOwnershipTransferred ?? "", ToastDuration.Long, "#D7324F", ToastLocation.Bottom);

                                // UpdateDisplay reads "Sites" again and sees the Secondary role
                                // written above.
                                UpdateDisplay(users);

                                break;
                            case 2: //Failed - user does not own site
                                Logger.LogEvent($"Transfer ownership failed - current user is not primary user. Site Id: {SelectedUser?.SiteId}.", nameof(TransferOwnership), nameof(UsersPageViewModel));

                                // Failure codes are turned into exceptions so that the catch shows
                                // the transfer error dialog for each of them.
                                throw new ResultOutOfRangeException($"User requesting transfer ownership is not primary user. Site Id: {SelectedUser?.SiteId}.");

                            case 3: //Failed - new primary user not found
                                Logger.LogEvent($"Transfer ownership failed - user to transfer to does not exist. Site Id: {SelectedUser?.SiteId}. To User Id: {SelectedUser?.UserId}.", nameof(TransferOwnership), nameof(UsersPageViewModel));

                                throw new ResultOutOfRangeException($"User does not exist. Site Id: {SelectedUser?.SiteId}. User Id: {SelectedUser?.UserId}.");
                            default:
                                Logger.LogEvent($"Transfer ownership failed - unknown result code: {result}. Site Id: {SelectedUser?.SiteId}. To User Id: {SelectedUser?.UserId}.", nameof(TransferOwnership), nameof(UsersPageViewModel));

                                throw new ResultOutOfRangeException($"Transfer ownership request failed.  Unknown code returned from API. Code:{result}. Site Id: {SelectedUser?.SiteId}. To User Id: {SelectedUser?.UserId}.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(TransferOwnership), nameof(UsersPageViewModel), _dialogMessages.ErrorOccurredTransferringOwnership);
            }
            finally
            {
                // This clears any refresh spinner left over once the transfer finishes, whether it
                // succeeded or failed.
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// In single-site mode this opens the email dialog directly. Otherwise it opens the site
        /// picker in user mode. The CanNavigate check prevents opening either one twice.
        /// </summary>
        private async void LaunchAddUserToSitePage(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // For a single site, the invitation is prefilled with that site. Otherwise the
                    // user first picks a site on the site picker.
                    if (FromEditSite)
                    {
                        Logger.LogEvent($"User has pressed the add user button.  Site Id: {SelectedSite?.Id}", nameof(LaunchAddUserToSitePage), nameof(UsersPageViewModel));

                        NavigationParameters param = new NavigationParameters
                        {
                            {"siteInvitation", new DirectSiteInvitation {SiteId = SelectedSite.Id}}
                        };
                        await NavigationService.NavigateAsync("DialogEmailAddressInput", param);
                    }
                    else
                    {
                        Logger.LogEvent("User has pressed the add user button.  Loading sites page for user to select site to add user to.", nameof(LaunchAddUserToSitePage), nameof(UsersPageViewModel));

                        NavigationParameters param = new NavigationParameters
                        {
                            {"selectSiteMode", SelectSiteMode.User}
                        };

                        await NavigationService.NavigateAsync("SelectSite", param);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(LaunchAddUserToSitePage), nameof(UsersPageViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }


        }

        /// <summary>
        /// Opens the options menu with the current mode, whether all deletable rows are ticked, and
        /// the tapped element as a Frame (null if it is not one). Example: 3 deletable rows with 3
        /// ticked gives allSelected true. So does 0 deletable with 0 ticked.
        /// </summary>
        private async void ExecuteUserOptionsCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // A null SiteUsers throws here, which the catch logs, and the menu does not
                    // open.
                    var selectedUsers = SiteUsers.SelectMany(x => x.ToList()).Count(c => c.IsSelected);
                    var selectableUsers = SiteUsers.SelectMany(x => x.ToList()).Count(c => c.CanDelete);

                    NavigationParameters param = new NavigationParameters
                    {
                        { "inDeleteMode", InDeleteMode},
                        { "allSelected", selectedUsers == selectableUsers },
                        { "frame", obj as Frame }
                    };

                    await NavigationService.NavigateAsync("DialogUserOptions", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteUserOptionsCommand), nameof(UsersPageViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Entered from a long press with a row, or with null from the options menu result. Unlike
        /// the other handlers there is no catch, only a finally that restores CanNavigate.
        /// </summary>
        private async void ExecuteEnterDeleteModeCommand(object obj)
        {
            Logger.LogEvent("User has pressed the delete button.", nameof(ExecuteEnterDeleteModeCommand), nameof(UsersPageViewModel));

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // A long press on a row that cannot be deleted does not enter delete mode. Any
                    // other argument, including null from the options menu, enters it.
                    if (obj is DirectSiteUser && !(obj as DirectSiteUser).CanDelete)
                    {
                        //Disabled
                    }
                    else
                    {

                        // Clearing SelectedUser means a later single-user dialog result cannot act
                        // on a row tapped before delete mode.
                        SelectedUser = null;
                        InDeleteMode = true;
                        Title = LanguageResources.SelectUser;

                        if (obj is DirectSiteUser)
                        {
                            // The pressed row is toggled right away, so a long press on an
                            // unticked row enters delete mode with that row ticked and the title
                            // "1 Selected".
                            await SelectUser(obj as DirectSiteUser);
                        }

                    }

                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Example: with 4 deletable rows of which 2 are ticked, the counts differ, so all 4 get
        /// ticked and the title becomes "4 Selected". Pressing again clears the ticks on all 4
        /// deletable rows.
        /// </summary>
        private void ExecuteSelectAllCommand(object obj)
        {
            try
            {
                var selectedCount = SiteUsers.SelectMany(x => x.ToList()).Count(c => c.IsSelected);
                var selectableCount = SiteUsers.SelectMany(x => x.ToList()).Count(c => c.CanDelete);

                Logger.LogEvent("User has pressed the " + ((selectedCount == selectableCount) ? "Deselect" : "Select") + " all users button.", nameof(ExecuteSelectAllCommand), nameof(UsersPageViewModel));

                // This works as a toggle. When every deletable row is already selected, it clears
                // them; otherwise it selects all of them. Rows that cannot be deleted are never
                // touched.
                if (selectedCount == selectableCount)
                {
                    foreach (var group in SiteUsers)
                    {
                        foreach (var user in group.Where(x => x.CanDelete))
                        {
                            user.IsSelected = false;
                        }
                    }

                }
                else
                {
                    foreach (var group in SiteUsers)
                    {
                        foreach (var user in group.Where(x => x.CanDelete))
                        {
                            user.IsSelected = true;
                        }
                    }
                }

                selectedCount = SiteUsers.SelectMany(x => x.ToList()).Count(c => c.IsSelected);
                Title = (selectedCount > 0 ? selectedCount + " " + LanguageResources.Selected : LanguageResources.SelectUser);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteSelectAllCommand), nameof(UsersPageViewModel));
            }
            finally
            {
                // CanNavigate is reset here even though this method never clears it. That
                // re-enables navigation after the enter-delete-mode call that precedes it.
                CanNavigate = true;
            }
        }

        /// <summary>
        /// With nothing ticked this shows a message. Otherwise it opens the confirmation dialog.
        /// </summary>
        private async void ExecuteDeleteAllSelectedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                Logger.LogEvent("User has pressed the delete all selected users button", nameof(ExecuteDeleteAllSelectedCommand), nameof(UsersPageViewModel));

                try
                {
                    // A null SiteUsers throws here and is only logged.
                    var usersHaveBeenSelected = SiteUsers.SelectMany(x => x.ToList()).Any(c => c.IsSelected);

                    if (usersHaveBeenSelected)
                    {
                        // This only opens the confirmation. The deletion itself runs later in
                        // OnNavigatedTo when the dialog's "message" result comes back.
                        ShowConfirmationDialog();
                    }
                    else
                    {
                        await ShowSimpleDialogMessage(_dialogMessages.Users_NothingSelectedToDelete);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteDeleteAllSelectedCommand), nameof(UsersPageViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }

            }

        }

        /// <summary>
        /// Async void and not awaited by its caller, so the caller's finally restores CanNavigate
        /// as soon as this reaches its first await.
        /// </summary>
        private async void ShowConfirmationDialog()
        {
            try
            {
                var selectedUserCount = SiteUsers.SelectMany(x => x.ToList()).Count(c => c.IsSelected);

                // The confirmation wording follows the selection count. More than one selected row
                // uses the multi-user dialog; exactly one uses the single-user dialog.
                if (selectedUserCount > 1)
                {

                    Logger.LogEvent($"Executing {nameof(ShowConfirmationDialog)}. Number of users selected to delete: {selectedUserCount}", nameof(ShowConfirmationDialog), nameof(UsersPageViewModel));

                    await ShowBottomDialogMessage(_dialogMessages.DeleteUser_Multi_Confirmation);
                }
                else
                {
                    Logger.LogEvent($"Executing {nameof(ShowConfirmationDialog)}. User selected.  SIteId: {SelectedUser?.SiteId}. UserId: {SelectedUser?.UserId} ", nameof(ShowConfirmationDialog), nameof(UsersPageViewModel));


                    await ShowBottomDialogMessage(_dialogMessages.DeleteUser_Single_Confirmation);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ShowConfirmationDialog), nameof(UsersPageViewModel));
            }
        }

        /// <summary>
        /// Called only from the confirmation result in OnNavigatedTo. It removes every ticked row
        /// on the server, then mirrors the removal in the cache and redisplays from it, or resyncs
        /// from the server on any failure.
        /// </summary>
        private async void DeleteAllSelected()
        {
            Logger.LogEvent($"Executing {nameof(DeleteAllSelected)}.", nameof(DeleteAllSelected), nameof(UsersPageViewModel));

            List<DirectSiteUser> deleteUsers = null;

            try
            {
                // Offline, only a toast appears. Delete mode and the ticks stay as they were, so
                // the user can retry.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    Xamarin.Forms.DependencyService.Get<IToast>().ShowToast(LanguageResources.NoInternetTitle, ToastDuration.Long, "#D7324F", ToastLocation.Bottom);
                }
                else
                {
                    // A snapshot of the ticked rows taken before the awaits. The same list is sent
                    // to the API, drives the cache edits and picks the error message.
                    deleteUsers = SiteUsers.SelectMany(x => x.ToList()).Where(c => c.IsSelected).ToList();

                    using (_dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.None))
                    {
                        Logger.LogEvent($"Calling API to delete users from Sites. Number of users to delete: {deleteUsers.Count}.", nameof(DeleteAllSelected), nameof(UsersPageViewModel));

                        var deleted = await _apiService.RemoveUsersFromSites(deleteUsers);

                        // The cache is only updated when the server reports exactly as many
                        // deletions as were requested. Any other count, including a partial
                        // success, is thrown and reported as a failure.
                        if (deleted == deleteUsers.Count)
                        {
                            Logger.LogEvent($"Successfully returned from API. {deleted} users deleted. Updating cache.", nameof(DeleteAllSelected), nameof(UsersPageViewModel));

                            var users = await BlobCache.LocalMachine.GetObject<List<DirectSiteUser>>("SiteUsers").Catch(Observable.Return(new List<DirectSiteUser>()));

                            foreach (var user in deleteUsers)
                            {
                                // Example: on a site with 3 cached entries, deleting 2 works like
                                // this. The first pass counts 3 and removes one, leaving 2. The
                                // second pass counts 2, so every entry for that site is dropped.
                                // With 4 entries, two passes each remove one row, and 2 rows
                                // remain.
                                var siteCount = users.Count(x => x.SiteId == user.SiteId);

                                // The same rule as in DeleteUser applies here. Any site left with
                                // two or fewer cached entries loses them all. The count is taken
                                // again on each pass, so earlier removals in this loop change the
                                // outcome for later users on the same site.
                                if (siteCount <= 2)
                                {
                                    users = users.Where(x => x.SiteId != user.SiteId).ToList();
                                }
                                else
                                {
                                    DirectSiteUser remove;

                                    // With no UserId the match falls back to email on this
                                    // user's site.
                                    if (string.IsNullOrEmpty(user.UserId))
                                    {
                                        remove = users.FirstOrDefault(x => x.Email == user.Email && x.SiteId == user.SiteId);
                                        users = users.Where(x => x.Email != user.Email || x.SiteId != user.SiteId).ToList();

                                    }
                                    else
                                    {
                                        remove = users.FirstOrDefault(x => x.UserId == user.UserId && x.SiteId == user.SiteId);
                                    }

                                    if (remove != null)
                                    {
                                        users.Remove(remove);
                                    }
                                }
                            }
                            await BlobCache.LocalMachine.InsertObject("SiteUsers", users);

                            Logger.LogEvent("Local storage updated successfully after deleting users", nameof(DeleteAllSelected), nameof(UsersPageViewModel));

                            // Delete mode is cleared before UpdateDisplay runs, so UpdateDisplay
                            // sets the plain Users title instead of a count.
                            Title = LanguageResources.Users;
                            InDeleteMode = false;
                            SelectedUser = null;

                            // Example: 1 deletion uses the UserDeleted text. 3 deletions produce
                            // "3 " followed by the UsersDeleted text.
                            var userstring = deleted > 1 ? LanguageResources.UsersDeleted : LanguageResources.UserDeleted;

                            Xamarin.Forms.DependencyService.Get<IToast>().ShowToast((deleted + " " + userstring), ToastDuration.Long, "#4A5AED", ToastLocation.Bottom);

                            UpdateDisplay(users);
                            users = null;
                            userstring = null;

                        }
                        else
                        {
                            // The thrown exception reaches the catch below. That catch leaves
                            // delete mode and reloads from the server, so the screen reflects what
                            // was actually removed.
                            throw new ResultOutOfRangeException($"Site users could not be deleted - API returned a different number of deleted users than expected.  Expected {deleteUsers.Count}.  Actual: {deleted}.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // If deleteUsers is null, deleteUsers?.Count > 1 evaluates to false. So a failure
                // before the snapshot, such as a null SiteUsers, uses the single-user error
                // message.
                HandleError(ex, nameof(DeleteAllSelected), nameof(UsersPageViewModel), deleteUsers?.Count > 1 ? _dialogMessages.DeleteUsers_Error : _dialogMessages.DeleteUser_Error);

                Title = LanguageResources.Users;
                InDeleteMode = false;
                SelectedUser = null;

                // This refresh is only run after a failure, to resync the list with the server. It
                // runs after InDeleteMode is cleared above, because the refresh command does
                // nothing while delete mode is on.
                ExecuteRefreshUsersCommand(null);
            }
        }
    }
}
