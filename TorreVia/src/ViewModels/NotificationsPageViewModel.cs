/*
 * Drives the notifications page. It loads the list from the Akavache cache and then from the API,
 * keeps it sorted and counted, and handles reading, deleting and answering site invitations.
 * Popups and dialogs opened through Prism navigation return their answers as navigation
 * parameters, so OnNavigatedTo is where sort choices, menu choices, details-popup results and
 * confirmation answers are acted on. When the list changes or all items are marked read, the
 * unread count goes to the subtitle and the App badges, and the cache is rewritten newest-first.
 * In delete mode, taps select items and the title shows how many are selected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Akavache;
using TorreVia.Common.Constants;
using TorreVia.Interfaces;
using TorreVia.Model;
using TorreVia.Resx;
using MobileControls.Common.Utils;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    /// <summary>
    /// The user's notifications: sorted newest or oldest first, opened one at a time (site
    /// invitations are answered from the details popup), marked read, and deleted by selection.
    /// </summary>
    public class NotificationsPageViewModel : BaseViewModel
    {
        private readonly IApiService _apiService;
        private readonly DialogMessages _dialogMessages;

        private ObservableCollection<Notification> _notifications = new ObservableCollection<Notification>();
        private bool _hasNoNotifications;
        private bool _inDeleteMode;
        private string _title = LanguageResources.Notifications;
        private string _subtitle;
        /// <summary>
        /// Starts newest-first and is changed only by the sorting popup's answer.
        /// </summary>
        private ESortOrder _sortOrder = ESortOrder.Newest;
        /// <summary>
        /// The notification last opened. The details popup's result and the SiteAccess_Granted
        /// answer refer back to it, because they arrive later through OnNavigatedTo.
        /// </summary>
        private Notification _selectedNotification;
        /// <summary>
        /// Supplied through the public property and invoked with ?., so an unset action is skipped.
        /// </summary>
        private Action _startRefreshingAction;
        private Action _stopRefreshingAction;

        public NotificationsPageViewModel(INavigationService navigationService, IApiService apiService,
            DialogMessages dialogMessages) : base(navigationService)
        {
            _apiService = apiService;
            _dialogMessages = dialogMessages;

            BackCommand = new Command(ExecuteBackCommand);
            RefreshNotificationsCommand = new Command(ExecuteRefreshNotificationsCommand);
            NotificationOptionsCommand = new Command(ExecuteNotificationOptionsCommand);
            SelectSortingCommand = new Command(ExecuteSelectSortingCommand);
            DeleteAllSelectedCommand = new Command(ExecuteDeleteAllSelectedCommand);
            NotificationSelectedCommand = new Command<Notification>(ExecuteNotificationSelectedCommand);
            DeleteNotificationCommand = new Command<Notification>(ExecuteDeleteNotificationCommand);
        }

        #region Public Properties and Commands

        public ICommand BackCommand { get; }
        public ICommand RefreshNotificationsCommand { get; }
        public ICommand NotificationOptionsCommand { get; }
        public ICommand SelectSortingCommand { get; }
        public ICommand DeleteAllSelectedCommand { get; }

        /// <summary>
        /// A tap on a notification: opens it, or in delete mode selects or unselects it.
        /// </summary>
        public ICommand NotificationSelectedCommand { get; }

        /// <summary>
        /// A swipe on a notification: asks to delete that one.
        /// </summary>
        public ICommand DeleteNotificationCommand { get; }

        public ObservableCollection<Notification> Notifications
        {
            get => _notifications;
            set
            {
                // UpdateDisplay always passes a new collection, so this reference check never
                // blocks its updates; the bound list is replaced, not edited in place.
                if (Equals(_notifications, value)) return;
                SetProperty(ref _notifications, value);
            }
        }

        public bool HasNoNotifications
        {
            get => _hasNoNotifications;
            set
            {
                if (_hasNoNotifications == value) return;
                SetProperty(ref _hasNoNotifications, value);
                // ShowTitles is computed, so its change has to be raised here by hand.
                OnPropertyChanged(nameof(ShowTitles));
            }
        }

        /// <summary>
        /// The unread count and the sorting choice are shown only over a list.
        /// </summary>
        public bool ShowTitles => !HasNoNotifications;

        public bool InDeleteMode
        {
            get => _inDeleteMode;
            set
            {
                if (_inDeleteMode == value) return;
                SetProperty(ref _inDeleteMode, value);
                // InSelectMode is computed from this value, so its change is raised alongside it.
                OnPropertyChanged(nameof(InSelectMode));
            }
        }

        /// <summary>
        /// While notifications are being selected (for deletion) the unread count is hidden.
        /// </summary>
        public bool InSelectMode => InDeleteMode;

        public string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal)) return;
                SetProperty(ref _title, value);
            }
        }

        public string Subtitle
        {
            get => _subtitle;
            set
            {
                if (string.Equals(_subtitle, value, StringComparison.Ordinal)) return;
                SetProperty(ref _subtitle, value);
            }
        }

        /// <summary>
        /// Has no setter; OnNavigatedTo raises its change after updating _sortOrder.
        /// </summary>
        public string SortingText => _sortOrder == ESortOrder.Newest ? LanguageResources.Newest : LanguageResources.Oldest;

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

        #endregion

        /// <summary>
        /// async void, so exceptions cannot reach the caller and are caught below. Several keys can
        /// arrive together and are handled in this order: load, sort, menu choice, popup result,
        /// dialog answer.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                // A missing or unreadable cache entry shows as an empty list instead of failing
                // the load.
                if (parameters.ContainsKey("loadNotifications"))
                {
                    // The cached list shows straight away; the server's replaces it when it comes.
                    UpdateDisplay(await BlobCache.LocalMachine.GetObject<List<Notification>>(CacheKeys.Notifications)
                        .Catch(Observable.Return(new List<Notification>())));
                    // The refresh indicator starts before the server call;
                    // LoadNotificationsFromServer stops it in its finally block, even on failure.
                    StartRefreshingAction?.Invoke();
                    await LoadNotificationsFromServer();
                }

                if (parameters.ContainsKey("sortingOption"))
                {
                    // The new order is applied to the items already shown, with no server call.
                    _sortOrder = parameters.GetValue<ESortOrder>("sortingOption");
                    OnPropertyChanged(nameof(SortingText));
                    UpdateDisplay(Notifications.ToList());
                }

                if (parameters.ContainsKey("notificationContextResult"))
                {
                    switch (parameters.GetValue<NotificationContextResultCodes>("notificationContextResult"))
                    {
                        case NotificationContextResultCodes.Select:
                            EnterDeleteMode();
                            break;
                        case NotificationContextResultCodes.SelectAll:
                            EnterDeleteMode();
                            // Acts as a toggle: if every item is already selected it clears them
                            // all, otherwise it selects all. On an empty list All is true, so
                            // nothing changes.
                            SelectAll(!Notifications.All(x => x.IsSelected));
                            break;
                        case NotificationContextResultCodes.MarkAsRead:
                            await MarkAllAsRead();
                            break;
                        case NotificationContextResultCodes.ClearNotifications:
                            // Clearing reuses the multi-select path: everything is selected, then
                            // the usual confirmation is asked.
                            EnterDeleteMode();
                            SelectAll(true);
                            await ConfirmDelete();
                            break;
                    }
                }

                // Ignored when no notification has been opened from this page, since every popup
                // result acts on _selectedNotification.
                if (parameters.ContainsKey("notificationPopupResult") && _selectedNotification != null)
                {
                    switch (parameters.GetValue<NotificationPopupResult>("notificationPopupResult"))
                    {
                        case NotificationPopupResult.Delete:
                            await DeleteNotifications(new List<Notification> { _selectedNotification });
                            break;
                        case NotificationPopupResult.AcceptInvite:
                            await RespondToInvitation(_selectedNotification, true);
                            break;
                        case NotificationPopupResult.RejectInvite:
                            await RespondToInvitation(_selectedNotification, false);
                            break;
                    }
                }

                if (parameters.ContainsKey("message"))
                {
                    var message = parameters.GetValue<DialogMessage>("message");

                    // Both confirmations act on whatever is selected when the answer arrives,
                    // whether it came from a swipe, a manual selection or Clear.
                    if (message.Id == EDialogMessageId.DeleteNotification_Single_Confirmation ||
                        message.Id == EDialogMessageId.DeleteNotification_Multi_Confirmation)
                    {
                        // Button2 confirms; Button1 keeps the notifications and ends the selection.
                        if (message.Result == "Button2")
                            await DeleteNotifications(Notifications.Where(x => x.IsSelected).ToList());
                        else
                            ExitDeleteMode();
                    }
                    else if (message.Id == EDialogMessageId.SiteAccess_Granted && message.Result == "Button2")
                    {
                        // Falls back to Guid.Empty when no notification is remembered.
                        await GoBackToRootOrOverview(_selectedNotification?.SiteId ?? Guid.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(OnNavigatedTo), nameof(NotificationsPageViewModel));
            }
        }

        private async Task LoadNotificationsFromServer()
        {
            try
            {
                // Offline goes straight to the catch for HandleError; the list already on screen
                // stays as it is.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    throw new NoInternetException("No internet");
                }

                // Reset in finally whatever the outcome, together with the StopRefreshingAction
                // call.
                IsRefreshing = true;
                Logger.LogEvent("Calling API to get notifications.", nameof(LoadNotificationsFromServer), nameof(NotificationsPageViewModel));
                // A null reply counts as no notifications, which empties both the shown list and
                // the cache.
                var notifications = await _apiService.GetNotifications() ?? new List<Notification>();
                Logger.LogEvent($"Successfully returned from API. Number of notifications: {notifications.Count}.", nameof(LoadNotificationsFromServer), nameof(NotificationsPageViewModel));

                // The cache is written newest-first in this file whatever sort is chosen;
                // UpdateDisplay re-sorts on every read.
                await BlobCache.LocalMachine.InsertObject(CacheKeys.Notifications, notifications.OrderByDescending(x => x.CreatedOn).ToList());
                UpdateDisplay(notifications);
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(LoadNotificationsFromServer), nameof(NotificationsPageViewModel));
            }
            finally
            {
                IsRefreshing = false;
                StopRefreshingAction?.Invoke();
            }
        }

        /// <summary>
        /// Shows the list in the chosen order and brings the unread count (here and on the badges)
        /// up to date.
        /// </summary>
        private void UpdateDisplay(List<Notification> notifications)
        {
            // LINQ ordering is stable, so notifications with equal CreatedOn keep their input
            // order.
            var sorted = _sortOrder == ESortOrder.Newest
                ? notifications.OrderByDescending(x => x.CreatedOn)
                : notifications.OrderBy(x => x.CreatedOn);
            Notifications = new ObservableCollection<Notification>(sorted);
            HasNoNotifications = Notifications.Count == 0;

            var unread = Notifications.Count(x => !x.IsRead);
            // With 3 unread out of 5, the subtitle reads 3 followed by the NewNotifications text,
            // and the badges get 3.
            Subtitle = $"{unread} {LanguageResources.NewNotifications}";
            ((App)Application.Current).UpdateUnreadNotificationBadges(unread);

            // An empty list leaves nothing to select, so delete mode is ended.
            if (HasNoNotifications)
                ExitDeleteMode();
        }

        /// <summary>
        /// async void command; LoadNotificationsFromServer catches its own errors.
        /// </summary>
        private async void ExecuteRefreshNotificationsCommand(object obj)
        {
            Logger.LogEvent("User has pulled to refresh the notifications.", nameof(ExecuteRefreshNotificationsCommand), nameof(NotificationsPageViewModel));

            // A reload during a selection would drop what the user has selected.
            if (InDeleteMode)
            {
                // The indicator may already be running from the pull, so it is stopped even though
                // nothing loads.
                IsRefreshing = false;
                StopRefreshingAction?.Invoke();
                return;
            }

            await LoadNotificationsFromServer();
        }

        private async void ExecuteBackCommand(object obj)
        {
            // CanNavigate is shared by the commands and stops a double tap from starting two
            // navigations; finally always releases it.
            if (!CanNavigate) return;

            CanNavigate = false;
            try
            {
                // In delete mode the back button ends the selection instead of leaving the page.
                if (InDeleteMode)
                    ExitDeleteMode();
                else
                    await NavigationService.GoBackAsync();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteBackCommand), nameof(NotificationsPageViewModel));
            }
            finally
            {
                CanNavigate = true;
            }
        }

        private async void ExecuteNotificationOptionsCommand(object obj)
        {
            // allSelected is false for an empty list, because All alone would be true there.
            await NavigateToPopup("DialogNotificationOptions", new NavigationParameters
            {
                { "inDeleteMode", InDeleteMode },
                { "allSelected", Notifications.Count > 0 && Notifications.All(x => x.IsSelected) },
                { "frame", obj as Frame }
            });
        }

        private async void ExecuteSelectSortingCommand(object obj)
        {
            await NavigateToPopup("DialogSorting", new NavigationParameters
            {
                { "currentSortingOption", _sortOrder },
                { "frame", obj as Frame }
            });
        }

        private async Task NavigateToPopup(string name, NavigationParameters parameters)
        {
            // Returns silently while another navigation holds CanNavigate.
            if (!CanNavigate) return;

            CanNavigate = false;
            try
            {
                await NavigationService.NavigateAsync(name, parameters);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(NavigateToPopup), nameof(NotificationsPageViewModel));
            }
            finally
            {
                CanNavigate = true;
            }
        }

        private async void ExecuteNotificationSelectedCommand(Notification notification)
        {
            // A null item, or a tap while a navigation is running, is ignored, even in delete
            // mode.
            if (notification == null || !CanNavigate) return;

            if (InDeleteMode)
            {
                // In delete mode a tap only flips the selection and updates the title count;
                // nothing is opened.
                notification.IsSelected = !notification.IsSelected;
                UpdateSelectionTitle();
                return;
            }

            CanNavigate = false;
            try
            {
                // Remembered before navigating, so a later popup answer can find it.
                _selectedNotification = notification;
                Logger.LogEvent($"User has opened a notification. Notification Id: {notification.Id}.", nameof(ExecuteNotificationSelectedCommand), nameof(NotificationsPageViewModel));

                // Marked read only when online; offline the notification opens still unread. The
                // local flag is set after the API call succeeds, so a failed call leaves it unread
                // and skips opening the details.
                if (!notification.IsRead && Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    await _apiService.MarkNotificationRead(notification.Id);
                    notification.IsRead = true;
                    await UpdateCacheAndCount();
                }

                await NavigationService.NavigateAsync("NotificationDetails", new NavigationParameters { { "notification", notification } });
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(ExecuteNotificationSelectedCommand), nameof(NotificationsPageViewModel));
            }
            finally
            {
                CanNavigate = true;
            }
        }

        private async void ExecuteDeleteNotificationCommand(Notification notification)
        {
            // A swipe resets the selection to just this notification, so the confirmation's answer
            // deletes exactly it. Delete mode is not entered, so outside it the title stays
            // unchanged.
            if (notification == null) return;

            SelectAll(false);
            notification.IsSelected = true;
            await ShowBottomDialogMessage(_dialogMessages.DeleteNotification_Single_Confirmation);
        }

        private async void ExecuteDeleteAllSelectedCommand(object obj)
        {
            if (!CanNavigate) return;

            CanNavigate = false;
            try
            {
                // Asks for confirmation only when something is selected; otherwise it shows a
                // message that nothing is selected.
                if (Notifications.Any(x => x.IsSelected))
                    await ConfirmDelete();
                else
                    await ShowSimpleDialogMessage(_dialogMessages.Notifications_NothingSelectedToDelete);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteDeleteAllSelectedCommand), nameof(NotificationsPageViewModel));
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Asks before deleting; the deletion runs in OnNavigatedTo when the dialog's answer
        /// comes back.
        /// </summary>
        private async Task ConfirmDelete()
        {
            // More than one selected picks the plural dialog; one or none picks the single one.
            await ShowBottomDialogMessage(Notifications.Count(x => x.IsSelected) > 1
                ? _dialogMessages.DeleteNotification_Multi_Confirmation
                : _dialogMessages.DeleteNotification_Single_Confirmation);
        }

        private async Task DeleteNotifications(List<Notification> toDelete)
        {
            // An empty list makes no API call and leaves delete mode as it is.
            if (toDelete.Count == 0) return;

            try
            {
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    throw new NoInternetException("No internet");
                }

                Logger.LogEvent($"Calling API to delete notifications. Number of notifications: {toDelete.Count}.", nameof(DeleteNotifications), nameof(NotificationsPageViewModel));
                // One id uses the single-delete endpoint; more ids use the batch endpoint.
                if (toDelete.Count == 1)
                    await _apiService.DeleteNotification(toDelete[0].Id);
                else
                    await _apiService.DeleteMultipleNotifications(toDelete.Select(x => x.Id).ToList());

                // The list changes only after the server call returns, so a failure keeps every
                // item and the selection. Except removes the same Notification objects and leaves
                // the rest in order.
                UpdateDisplay(Notifications.Except(toDelete).ToList());
                // Runs after UpdateDisplay, so the cache is written from the shortened list.
                await UpdateCacheAndCount();
                ExitDeleteMode();
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(DeleteNotifications), nameof(NotificationsPageViewModel), _dialogMessages.CouldNotDeleteNotifications);
            }
        }

        private async Task MarkAllAsRead()
        {
            try
            {
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    throw new NoInternetException("No internet");
                }

                Logger.LogEvent("Calling API to mark all notifications as read.", nameof(MarkAllAsRead), nameof(NotificationsPageViewModel));
                await _apiService.MarkAllNotificationsAsRead();

                // Local flags are set only after the server call has succeeded.
                foreach (var notification in Notifications)
                {
                    notification.IsRead = true;
                }

                await UpdateCacheAndCount();
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(MarkAllAsRead), nameof(NotificationsPageViewModel));
            }
        }

        /// <summary>
        /// Answers the site invitation of the notification. An accepted invitation adds the site
        /// to the user's sites, so the cached sites are reloaded.
        /// </summary>
        private async Task RespondToInvitation(Notification notification, bool accept)
        {
            try
            {
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    throw new NoInternetException("No internet");
                }

                Logger.LogEvent($"Calling API to {(accept ? "accept" : "reject")} the site invitation. Notification Id: {notification.Id}. Site Id: {notification.SiteId}.", nameof(RespondToInvitation), nameof(NotificationsPageViewModel));
                var actioned = await _apiService.RespondToSiteInvite(new DirectSiteInvitationResponse
                {
                    NotificationId = notification.Id,
                    SiteId = notification.SiteId,
                    Accepted = accept
                });

                // Any count other than exactly 1 is reported as an invitation that no longer
                // exists.
                if (actioned != 1)
                {
                    await ShowSimpleDialogMessage(_dialogMessages.InviteNoLongerExists);
                }
                else if (accept)
                {
                    // The sites are refetched and cached before the success dialog, so screens
                    // reading the Sites cache see the new site.
                    await BlobCache.LocalMachine.InsertObject(CacheKeys.Sites, await _apiService.GetSites());
                    await ShowBottomDialogMessage(_dialogMessages.SiteAccess_Granted);
                }

                // Reloads after every outcome, rejected and stale ones included, so the list
                // matches the server.
                await LoadNotificationsFromServer();
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(RespondToInvitation), nameof(NotificationsPageViewModel), _dialogMessages.CouldNotSendInviteResponse);
            }
        }

        /// <summary>
        /// Repeats UpdateDisplay's count step without rebuilding the list, for changes made to
        /// items in place, then writes the cache newest-first.
        /// </summary>
        private async Task UpdateCacheAndCount()
        {
            var unread = Notifications.Count(x => !x.IsRead);
            Subtitle = $"{unread} {LanguageResources.NewNotifications}";
            ((App)Application.Current).UpdateUnreadNotificationBadges(unread);
            await BlobCache.LocalMachine.InsertObject(CacheKeys.Notifications, Notifications.OrderByDescending(x => x.CreatedOn).ToList());
        }

        private void EnterDeleteMode()
        {
            InDeleteMode = true;
            UpdateSelectionTitle();
        }

        private void ExitDeleteMode()
        {
            InDeleteMode = false;
            // Selections are cleared while InDeleteMode is already false, so SelectAll does not
            // rewrite the selection title before it is reset below.
            SelectAll(false);
            Title = LanguageResources.Notifications;
        }

        private void SelectAll(bool selected)
        {
            foreach (var notification in Notifications)
            {
                notification.IsSelected = selected;
            }

            // Outside delete mode the title is left alone.
            if (InDeleteMode)
                UpdateSelectionTitle();
        }

        private void UpdateSelectionTitle()
        {
            var selectedCount = Notifications.Count(x => x.IsSelected);
            // With 2 selected the title reads 2 followed by the Selected text; with none it asks
            // the user to select a notification.
            Title = selectedCount > 0 ? $"{selectedCount} {LanguageResources.Selected}" : LanguageResources.SelectNotification;
        }
    }
}
