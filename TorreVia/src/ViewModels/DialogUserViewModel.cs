/*
 * Runs a dialog about one site user with three modes. Info, the default, shows no detail text and
 * hides the action buttons; Delete and Transfer show a formatted confirmation and a right-hand
 * button. Initialize reads the user, mode and flags from navigation parameters, then calls
 * UpdateDisplay, which turns the private _mode and SiteUser into DetailText, RightButtonText and
 * ActionButtonsVisible. The delete and transfer commands switch _mode in place and redraw without
 * navigating. The right-hand button navigates back with "removeUser" or "transferOwnership" set to
 * true according to the mode, and cancel either closes the dialog or returns it to Info depending
 * on "closeOnCancel". Every handler is guarded by the inherited CanNavigate flag, which is lowered
 * during the work and restored in finally.
 */
using TorreVia.Common.Constants;
using TorreVia.Model;
using TorreVia.Resx;
using MobileControls.Common.Utils;
using Prism.Navigation;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    public class DialogUserViewModel : BaseViewModel
    {
        private DirectSiteUser _siteUser;
        private string _detailText;
        private string _rightButtonText;
        private bool _isPrimary;
        /// <summary>
        /// When false, the default, cancel keeps the dialog open and switches it back to Info mode;
        /// only a "closeOnCancel" parameter of true makes cancel navigate back.
        /// </summary>
        bool _closeOnCancel = false;
        /// <summary>
        /// A plain field with no change notification. The view learns of a mode change only through
        /// the properties UpdateDisplay sets, so each write to _mode here is followed by a call to
        /// UpdateDisplay.
        /// </summary>
        EUserDialogMode _mode = EUserDialogMode.Info;
        ICommand _cancelCommand;
        ICommand _rightButtonCommand;
        ICommand _transferOwnershipCommand;
        ICommand _deleteCommand;
        ICommand _closeCommand;

        /// <summary>
        /// All five are plain Xamarin.Forms Commands without CanExecute, so every handler checks
        /// CanNavigate itself rather than relying on the button being disabled.
        /// </summary>
        public DialogUserViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            CancelCommand = new Command(ExecuteCancelCommand);
            RightButtonCommand = new Command(ExecuteRightButtonCommand);
            TransferOwnershipCommand = new Command(ExecuteTransferOwnershipCommand);
            DeleteCommand = new Command(ExecuteDeleteCommand);
            CloseCommand = new Command(ExecuteCloseCommand);
        }

        #region Commands
        /// <summary>
        /// Handles the OnCancel event of the control.
        /// </summary>
        public ICommand CancelCommand
        {
            get => this._cancelCommand;
            set
            {
                if (object.Equals(this._cancelCommand, value))
                    return;

                this._cancelCommand = value;
                this.OnPropertyChanged(nameof(CancelCommand));
            }
        }

        /// <summary>
        /// Handles the OnApprove/Remove event of the control.
        /// </summary>
        public ICommand RightButtonCommand
        {
            get => this._rightButtonCommand;
            set
            {
                if (object.Equals(this._rightButtonCommand, value))
                    return;

                this._rightButtonCommand = value;
                this.OnPropertyChanged(nameof(RightButtonCommand));
            }
        }

        /// <summary>
        /// Handles the OnTransferOwnership event of the control.
        /// </summary>
        public ICommand TransferOwnershipCommand
        {
            get => this._transferOwnershipCommand;
            set
            {
                if (object.Equals(this._transferOwnershipCommand, value))
                    return;

                this._transferOwnershipCommand = value;
                this.OnPropertyChanged(nameof(TransferOwnershipCommand));
            }
        }

        /// <summary>
        /// Handles the OnDelete event of the control.
        /// </summary>
        public ICommand DeleteCommand
        {
            get => this._deleteCommand;
            set
            {
                if (object.Equals(this._deleteCommand, value))
                    return;

                this._deleteCommand = value;
                this.OnPropertyChanged(nameof(DeleteCommand));
            }
        }

        /// <summary>
        /// Handles the OnClose event of the control.
        /// </summary>
        public ICommand CloseCommand
        {
            get => this._closeCommand;
            set
            {
                if (object.Equals(this._closeCommand, value))
                    return;

                this._closeCommand = value;
                this.OnPropertyChanged(nameof(CloseCommand));
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// The SiteUser we are setting
        /// </summary>
        public DirectSiteUser SiteUser
        {
            get
            {
                return _siteUser;
            }
            set
            {
                if (Equals(_siteUser, value))
                    return;

                SetProperty(ref _siteUser, value);
            }
        }

        /// <summary>
        /// The detail text we are showing
        /// </summary>
        public string DetailText
        {
            get
            {
                return _detailText;
            }
            set
            {
                if (string.Equals(_detailText, value, StringComparison.Ordinal))
                    return;

                SetProperty(ref _detailText, value);
            }
        }

        /// <summary>
        /// The text for the right hand button
        /// </summary>
        public string RightButtonText
        {
            get
            {
                return _rightButtonText;
            }
            set
            {
                if (string.Equals(_rightButtonText, value, StringComparison.Ordinal))
                    return;

                SetProperty(ref _rightButtonText, value);
            }
        }

        /// <summary>
        /// Set only from the "isPrimary" parameter; nothing in this class reads it.
        /// </summary>
        public bool IsPrimary
        {
            get
            {
                return _isPrimary;
            }
            set
            {
                if (_isPrimary == value)
                    return;

                SetProperty(ref _isPrimary, value);
            }
        }

        bool _isActionButtonsVisible;

        /// <summary>
        /// UpdateDisplay sets this true in Delete and Transfer modes and false in every other mode.
        /// </summary>
        public bool ActionButtonsVisible
        {
            get
            {
                return _isActionButtonsVisible;
            }
            set
            {
                if (_isActionButtonsVisible == value)
                    return;

                SetProperty(ref _isActionButtonsVisible, value);
            }
        }

        bool _canTransfer;
        /// <summary>
        /// False for a user whose invitation is still pending and true otherwise. It is set only
        /// when a "siteUser" parameter arrives and stays false without one.
        /// </summary>
        public bool CanTransfer
        {
            get
            {
                return _canTransfer;
            }
            set
            {
                if (_canTransfer == value)
                    return;

                SetProperty(ref _canTransfer, value);
            }
        }

        #endregion

        /// <summary>
        /// Reads the optional parameters and calls UpdateDisplay last, because UpdateDisplay
        /// depends on SiteUser and _mode already being in place. Any exception is logged, and the
        /// dialog keeps whatever was set before it.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                if (parameters.ContainsKey("isPrimary"))
                {
                    this.IsPrimary = parameters.GetValue<bool>("isPrimary");
                }

                if (parameters.ContainsKey("siteUser"))
                {
                    this.SiteUser = parameters.GetValue<DirectSiteUser>("siteUser");

                    // Dereferences SiteUser, so a null "siteUser" value throws here. The catch
                    // below then skips the remaining keys and UpdateDisplay, leaving the mode at
                    // Info and closeOnCancel false.
                    CanTransfer = !SiteUser.IsPendingInvitation;
                }

                if (parameters.ContainsKey("mode"))
                {
                    _mode = parameters.GetValue<EUserDialogMode>("mode");
                }

                if (parameters.ContainsKey("closeOnCancel"))
                {
                    _closeOnCancel = parameters.GetValue<bool>("closeOnCancel");
                }

                // With no "siteUser" parameter and a Delete or Transfer mode, UpdateDisplay throws
                // on the null SiteUser and the exception is logged. In Info mode SiteUser is not
                // read, so a dialog without a user can still open.
                UpdateDisplay();
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        /// <summary>
        /// Delete and Transfer modes read SiteUser and need it to be non-null. Every other mode
        /// clears DetailText and hides the buttons but leaves RightButtonText at its last value, so
        /// a later switch to Delete or Transfer overwrites it.
        /// </summary>
        private void UpdateDisplay()
        {
            switch (_mode)
            {
                case EUserDialogMode.Delete:
                    // A pending invitation gets the invitation-removal text and any other user
                    // gets the access-removal text. Both are formatted with SiteUser.SiteName as
                    // placeholder {0}.
                    if (SiteUser.IsPendingInvitation)
                    {
                        DetailText = string.Format(LanguageResources.TheUserInvitationWillBeRemoved, SiteUser.SiteName);
                    }
                    else
                    {
                        DetailText = string.Format(LanguageResources.UserWillBeRemovedConfirmation, SiteUser.SiteName);
                    }

                    RightButtonText = LanguageResources.Remove;
                    ActionButtonsVisible = true;
                    break;
                case EUserDialogMode.Transfer:
                    // FullName fills placeholder {0} and SiteName fills {1}; swapping the
                    // arguments would swap them in the shown text.
                    DetailText = string.Format(LanguageResources.PromoteUserConfirmation, SiteUser.FullName, SiteUser.SiteName);
                    RightButtonText = LanguageResources.Promote;
                    ActionButtonsVisible = true;
                    break;
                default:
                    DetailText = string.Empty;
                    ActionButtonsVisible = false;
                    break;
            }
        }


        /// <summary>
        /// Handles what to do when the cancel button is pressed.
        /// The default is to close the dialog.
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteCancelCommand(object obj)
        {
            // The null-conditional access keeps the log call from throwing when no user was
            // passed; the ids then print as empty.
            Logger.LogEvent($"User has pressed the cancel button. User Id: {SiteUser?.UserId}. Site Id: {SiteUser?.SiteId}.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (_closeOnCancel)
                    {
                        await NavigationService.GoBackAsync();
                    }
                    else
                    {
                        // Returning to Info clears DetailText and hides the action buttons instead
                        // of leaving the dialog. For a dialog opened in Delete mode this drops the
                        // confirmation rather than going back to it.
                        _mode = EUserDialogMode.Info;
                        UpdateDisplay();
                    }
                }
                catch (Exception ex)
                {
                    // Covers a failed GoBackAsync; the dialog stays open and finally re-enables
                    // the handlers.
                    Logger.LogException(ex);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Handles what to do when the close button is pressed.
        /// The default is to close the dialog.
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteCloseCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the close button. User Id: {SiteUser?.UserId}. Site Id: {SiteUser?.SiteId}.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Always leaves without parameters, whatever the mode, so the previous page
                    // receives neither "removeUser" nor "transferOwnership".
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
        }

        /// <summary>
        /// Handles what to do when the right-hand button is pressed.
        /// This can be an Remove or Promote based on the mode.
        /// The default is to do nothing.
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteRightButtonCommand(object obj)
        {
            // The same text is logged in every mode, including Transfer.
            Logger.LogEvent($"User has pressed the remove access button. User Id: {SiteUser?.UserId}. Site Id: {SiteUser?.SiteId}.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    NavigationParameters param = new NavigationParameters();
                    // In Info, or any mode other than Delete and Transfer, no key is added and the
                    // dialog still navigates back with an empty parameter set.
                    switch (_mode)
                    {
                        case EUserDialogMode.Delete:
                            param.Add("removeUser", true);
                            break;
                        case EUserDialogMode.Transfer:
                            param.Add("transferOwnership", true);
                            break;
                    }

                    // Only the key for the current mode is present, so the calling page can tell a
                    // removal from a promotion by which key exists.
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
        /// Switches the dialog to Transfer mode. Transfer mode
        /// shows transfer ownership buttons.
        /// </summary>
        /// <param name="obj"></param>
        private void ExecuteTransferOwnershipCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the transfer ownership button. User Id: {SiteUser?.UserId}. Site Id: {SiteUser?.SiteId}.");
            if(CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Changes the dialog in place without navigating. Because this runs
                    // synchronously, the guard only stops it while another handler's navigation is
                    // still awaiting.
                    _mode = EUserDialogMode.Transfer;
                    UpdateDisplay();
                }
                catch (Exception e)
                {
                    // Catches UpdateDisplay failing on a null SiteUser; _mode has already been set
                    // to Transfer by then, and the displayed text keeps its previous values.
                    Logger.LogException(e);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Switches the dialog to Delete mode. Delete mode
        /// shows remove buttons.
        /// </summary>
        /// <param name="obj"></param>
        private void ExecuteDeleteCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the delete button. User Id: {SiteUser?.UserId}. Site Id: {SiteUser?.SiteId}.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Switches to the remove confirmation built from SiteUser. Without a user,
                    // UpdateDisplay throws and the exception is logged, leaving _mode already set
                    // to Delete, so a later right-button tap sends "removeUser".
                    _mode = EUserDialogMode.Delete;
                    UpdateDisplay();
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
    }
}
