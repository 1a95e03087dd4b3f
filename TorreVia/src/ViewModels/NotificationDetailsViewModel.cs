/*
 * Backs a popup that shows one notification received through navigation and returns the user's
 * choice to the page beneath it. Initialize reads the "notification" parameter and turns on the
 * invitation buttons only for site invitations. Each command goes back through the navigation
 * service. Close returns without parameters, while close-and-delete, accept and reject send a
 * "notificationPopupResult" value back with the navigation. All three commands share the base
 * class CanNavigate flag, which is cleared before navigating and restored in finally, so a second
 * tap during a navigation is ignored.
 */
using TorreVia.Common.Constants;
using TorreVia.Model;
using MobileControls.Common.Utils;
using Prism.Navigation;
using System;
using System.Windows.Input;
using Prism.AppModel;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    /// <summary>
    /// Notification popup view model.
    /// </summary>
    public class NotificationDetailsViewModel : BaseViewModel
    {
        private Notification _notification;
        private bool _showInvitationButtons;
        private ICommand _cancelCommand;
        private ICommand _invitationButtonTappedCommand;
        private ICommand _closeAndDeleteCommand;

        /// <summary>
        /// Gets or sets the cancel command.
        /// </summary>
        public ICommand CancelCommand
        {
            get => _cancelCommand;
            set
            {
                // The equality check skips reassignment and change notification when the same
                // command instance is set again; the other command setters follow the same
                // pattern.
                if (Equals(_cancelCommand, value)) return;
                _cancelCommand = value;
                OnPropertyChanged(nameof(CancelCommand));
            }
        }

        /// <summary>
        /// Gets or sets the invitation button tapped command.
        /// </summary>
        public ICommand InvitationButtonTappedCommand
        {
            get => _invitationButtonTappedCommand;
            set
            {
                if (Equals(_invitationButtonTappedCommand, value)) return;
                _invitationButtonTappedCommand = value;
                OnPropertyChanged(nameof(InvitationButtonTappedCommand));
            }
        }

        /// <summary>
        /// Gets or sets the close and delete command.
        /// </summary>
        public ICommand CloseAndDeleteCommand
        {
            get => _closeAndDeleteCommand;
            set
            {
                if (Equals(_closeAndDeleteCommand, value)) return;
                _closeAndDeleteCommand = value;
                OnPropertyChanged(nameof(CloseAndDeleteCommand));
            }
        }

        /// <summary>
        /// Gets or sets the notification.
        /// </summary>
        public Notification Notification
        {
            get => _notification;
            set
            {
                if (Equals(_notification, value)) return;
                SetProperty(ref _notification, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="NotificationDetailsViewModel"/> show invitation buttons.
        /// </summary>
        public bool ShowInvitationButtons
        {
            get => _showInvitationButtons;
            set
            {
                if (_showInvitationButtons == value) return;
                SetProperty(ref _showInvitationButtons, value);
            }
        }

        /// <summary>
        /// The three commands are created once here and stay fixed unless a setter replaces them,
        /// which raises a property change so bindings pick up the new instance.
        /// </summary>
        public NotificationDetailsViewModel(INavigationService navigationService) : base(navigationService)
        {
            CancelCommand = new Command(ExecuteCancelCommand);
            InvitationButtonTappedCommand = new Command(ExecuteInvitationButtonTappedCommand);
            CloseAndDeleteCommand = new Command(ExecuteCloseAndDeleteCommand);
        }

        #region InitializeMethod

        /// <summary>
        /// Initialize the specified parameters.
        /// </summary>
        /// <param name="parameters">Parameters.</param>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                // Without a "notification" parameter, Notification stays null and
                // ShowInvitationButtons stays false, so the commands log an empty Id.
                if (parameters.ContainsKey("notification"))
                {
                    Notification = parameters.GetValue<Notification>("notification");
                    // Only SiteInvitation notifications show the accept and reject buttons; every
                    // other type hides them.
                    ShowInvitationButtons = Notification.NotificationType == NotificationType.SiteInvitation;
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged rather than rethrown, so the popup stays open with
                // whatever state was set before the failure.
                Logger.LogException(e);
            }
        }

        #endregion InitializeMethod

        #region CommandExecutes

        /// <summary>
        /// Closes the notification popup.
        /// </summary>
        private async void ExecuteCancelCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the close button. Notification Id: {Notification?.Id}.",
                            nameof(ExecuteCancelCommand), nameof(NotificationDetailsViewModel));

            // A tap while another navigation is running is only logged above and otherwise
            // ignored.
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    await NavigationService.GoBackAsync();
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                }
                finally
                {
                    // Restoring the flag in finally keeps a failed GoBackAsync from leaving every
                    // command permanently disabled.
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Closes and deletes the notification.
        /// </summary>
        private async void ExecuteCloseAndDeleteCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the close and delete button. Notification Id: {Notification?.Id}.",
                            nameof(ExecuteCloseAndDeleteCommand), nameof(NotificationDetailsViewModel));

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // This second log entry is written only when the guard passes, unlike the one
                    // above, which is written on every tap.
                    Logger.LogEvent("Executing ExecuteCloseAndDeleteCommand. Notification selected " + Notification?.Id, nameof(ExecuteCloseAndDeleteCommand), nameof(NotificationDetailsViewModel));
                    // The result goes back to the previous page as a navigation parameter under
                    // the key "notificationPopupResult", with the value Delete.
                    NavigationParameters param = new NavigationParameters
                    {
                        { "notificationPopupResult", NotificationPopupResult.Delete }
                    };

                    // Go back with the delete result
                    await NavigationService.GoBackAsync(param);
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
        /// Invitations accepted or rejected.
        /// </summary>
        /// <param name="obj">Object.</param>
        private async void ExecuteInvitationButtonTappedCommand(object obj)
        {
            // Unlike the other two commands, this one logs inside the guard, so taps ignored by
            // CanNavigate leave no log entry.
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // The command parameter from the view is compared as a string,
                    // case-sensitively. For example, "Accept" maps to AcceptInvite and "Reject"
                    // maps to RejectInvite.
                    string result = obj.ToString();
                    Logger.LogEvent($"User has pressed the {obj} invite button. Notification Id: {Notification?.Id}.",
                                    nameof(ExecuteInvitationButtonTappedCommand), nameof(NotificationDetailsViewModel));

                    // Any other string matches no case, so nothing happens beyond the log, and the
                    // finally block re-enables navigation.
                    switch (result)
                    {
                        case "Accept":
                            NavigationParameters param = new NavigationParameters
                            {
                                { "notificationPopupResult", NotificationPopupResult.AcceptInvite }
                            };

                            await NavigationService.GoBackAsync(param);
                            break;
                        case "Reject":
                            // This needs a separate variable name because both switch cases share
                            // one scope, so a second declaration of param would not compile.
                            NavigationParameters rejectparam = new NavigationParameters
                            {
                                { "notificationPopupResult", NotificationPopupResult.RejectInvite }
                            };

                            await NavigationService.GoBackAsync(rejectparam);
                            break;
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

        #endregion CommandExecutes
    }
}
