/*
 * Backs a context-options dialog for a notifications list. The caller passes in whether the list
 * is in delete mode and whether everything is selected, and the dialog sends the chosen action
 * back to the previous page. The tapped item supplies an integer code, which is matched against
 * NotificationContextResultCodes and returned under "notificationContextResult". Closing goes back
 * with no parameters. Both handlers clear the inherited CanNavigate flag before navigating and
 * restore it in a finally block, so repeated taps during navigation are ignored.
 */
using TorreVia.Common;
using Constants = TorreVia.Common.Constants;
using TorreVia.Model;
using MobileControls.Common.Utils;
using Prism.Common;
using Prism.Navigation;
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    /// <summary>
    /// This ViewModel is used for the notifications context options dialog
    /// </summary>
    public class DialogNotificationOptionsViewModel : BaseViewModel
    {
        #region Private Variables
        /// <summary>
        /// Both flags come only from the navigation parameters in Initialize. The view can use them
        /// to choose which options to show.
        /// </summary>
        bool _allSelected;
        bool _inDeleteMode;
        ICommand _closeCommand;
        ICommand _contextItemTappedCommand;
        #endregion

        /// <summary>
        /// Commands are created once here for the view to bind to.
        /// </summary>
        public DialogNotificationOptionsViewModel(INavigationService navigationService) : base(navigationService)
        {
            ContextItemTappedCommand = new Command(ExecuteContextItemTappedCommand);
            CloseCommand = new Command(ExecuteCloseCommand);
        }

        #region Public Properties and Commands

        /// <summary>
        /// Command to be executed when dialog is closing
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                return _closeCommand;
            }
            set
            {
                // Returns early when the same command is assigned again, so no change notification
                // is raised.
                if (Equals(_closeCommand, value))
                    return;

                _closeCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Command to be executed when one of the context items is pressed.
        /// </summary>
        public ICommand ContextItemTappedCommand
        {
            get { return _contextItemTappedCommand; }
            set
            {
                if (Equals(_contextItemTappedCommand, value))
                    return;

                _contextItemTappedCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True if we are in delete mode
        /// </summary>
        public bool InDeleteMode
        {
            get
            {
                return _inDeleteMode;
            }
            set
            {
                // Returns early when the value is unchanged, before SetProperty runs.
                if (_inDeleteMode == value)
                    return;

                SetProperty(ref _inDeleteMode, value);
            }
        }

        /// <summary>
        /// The currently displayed list is all selected
        /// </summary>
        public bool AllSelected
        {
            get
            {
                return _allSelected;
            }
            set
            {
                if (_allSelected == value)
                    return;

                SetProperty(ref _allSelected, value);
            }
        }
        #endregion


        /// <summary>
        /// Each key is optional. When a key is missing, its flag keeps its current value, which is
        /// false for a new instance.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            // Load the current mode we are in
            if (parameters.ContainsKey("inDeleteMode"))
            {
                // Reading inside the ContainsKey check avoids relying on GetValue's behaviour for
                // a missing key.
                InDeleteMode = parameters.GetValue<bool>("inDeleteMode");
            }
            if (parameters.ContainsKey("allSelected"))
            {
                AllSelected = parameters.GetValue<bool>("allSelected");
            }
        }

        /// <summary>
        /// Turns the tapped item's parameter into a result code and goes back with it. Only one tap
        /// is handled at a time because of the CanNavigate guard.
        /// </summary>
        private async void ExecuteContextItemTappedCommand(object obj)
        {
            if (CanNavigate == true)
            {
                CanNavigate = false;

                try
                {

                    // Get the result code from the tapped button
                    int result = Convert.ToInt32(obj);

                    // Casting the int to the enum gives the member name in the log. A code with no
                    // matching member prints as its number.
                    Logger.LogEvent($@"User has pressed the {(Constants.NotificationContextResultCodes)result} button.");

                    // Stays null when the code matches none of the four cases, because the switch
                    // has no default.
                    NavigationParameters param = null;
                    switch (result)
                    {
                        // Each case sends the enum value itself, not the int, so the receiving
                        // page reads a NotificationContextResultCodes from the
                        // "notificationContextResult" key.
                        case (int)Constants.NotificationContextResultCodes.Select:
                            param = new NavigationParameters
                            {
                                { "notificationContextResult", Constants.NotificationContextResultCodes.Select }
                            };
                            break;
                        case (int)Constants.NotificationContextResultCodes.SelectAll:
                            param = new NavigationParameters
                            {
                                { "notificationContextResult", Constants.NotificationContextResultCodes.SelectAll }
                            };
                            break;
                        case (int)Constants.NotificationContextResultCodes.MarkAsRead:
                            param = new NavigationParameters
                            {
                                { "notificationContextResult", Constants.NotificationContextResultCodes.MarkAsRead }
                            };
                            break;
                        case (int)Constants.NotificationContextResultCodes.ClearNotifications:
                            param = new NavigationParameters
                            {
                                { "notificationContextResult", Constants.NotificationContextResultCodes.ClearNotifications }
                            };
                            break;
                    }


                    // Navigate away with the result
                    await NavigationService.GoBackAsync(param);
                }
                finally
                {
                    // Restored even if GoBackAsync throws, so the options can still be tapped
                    // afterwards.
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Dismisses the dialog without sending "notificationContextResult", so the previous page
        /// receives no action.
        /// </summary>
        private async void ExecuteCloseCommand(object obj)
        {
            if (CanNavigate == true)
            {
                CanNavigate = false;

                try
                {
                    // Navigate away with no result
                    await NavigationService.GoBackAsync();
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
