/*
 * Runs a context-options dialog for a user list. Initialize copies two optional bool flags,
 * "inDeleteMode" and "allSelected", from the navigation parameters. A tapped option number is
 * mapped to a UserContextResultCodes value and returned to the previous page under
 * "usersContextResult", and the close command navigates back with no parameters. Both handlers
 * check and lower the inherited CanNavigate flag around the back navigation and restore it in
 * finally, so taps made while a navigation is pending are ignored.
 */
using TorreVia.Common.Constants;
using TorreVia.Model;
using MobileControls.Common.Utils;
using Prism.Navigation;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    public class DialogUserOptionsViewModel : BaseViewModel
    {
        /// <summary>
        /// Both flags are set only from navigation parameters; nothing in this class reads them
        /// afterwards.
        /// </summary>
        bool _allSelected;
        bool _inDeleteMode;
        ICommand _closeCommand;
        ICommand _contextItemTappedCommand;

        /// <summary>
        /// Both commands are plain Xamarin.Forms Commands with no CanExecute, which is why each
        /// handler checks CanNavigate itself.
        /// </summary>
        public DialogUserOptionsViewModel(INavigationService navigationService)
           : base(navigationService)
        {
            //Relay Commands
            ContextItemTappedCommand = new Command(ExecuteContextItemTappedCommand);
            CloseCommand = new Command(ExecuteCloseCommand);
        }

        #region Commands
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

        public ICommand ContextItemTappedCommand
        {
            get => this._contextItemTappedCommand;
            set
            {
                if (object.Equals(this._contextItemTappedCommand, value))
                    return;

                this._contextItemTappedCommand = value;
                this.OnPropertyChanged(nameof(ContextItemTappedCommand));
            }
        }
        #endregion

        #region Public Properties
        public bool InDeleteMode
        {
            get
            {
                return _inDeleteMode;
            }
            set
            {
                if (_inDeleteMode == value)
                    return;

                SetProperty(ref _inDeleteMode, value);
            }
        }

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

        #region methods
        /// <summary>
        /// Method called after the view is loaded...
        /// </summary>
        /// <param name="parameters"></param>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            // Each key is optional and a missing key leaves its flag false. There is no try/catch
            // here, so a GetValue that fails propagates out of Initialize.
            if (parameters.ContainsKey("inDeleteMode"))
            {
                 InDeleteMode = parameters.GetValue<bool>("inDeleteMode");
            }

            if (parameters.ContainsKey("allSelected"))
            {
                AllSelected = parameters.GetValue<bool>("allSelected");
            }
        }

        /// <summary>
        /// Executes when an item is tapped
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteContextItemTappedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Accepts a boxed integer or a numeric string such as "1". A null parameter
                    // converts to 0 and is treated as Select, while a non-numeric string throws
                    // FormatException, which is not caught here and leaves only after finally has
                    // restored CanNavigate.
                    int result = Convert.ToInt32(obj);

                    // The cast prints the member name when result matches a defined
                    // UserContextResultCodes value, and the plain number otherwise.
                    Logger.LogEvent($"User has pressed the {(UserContextResultCodes)result} button.");
                    NavigationParameters param = null;

                    // Only 0 and 1 are mapped. For example, 2 leaves param null, and the dialog
                    // still navigates back with that null parameter set.
                    switch (result)
                    {
                        case 0:
                            param = new NavigationParameters
                            {
                                { "usersContextResult", UserContextResultCodes.Select }
                            };
                            break;
                        case 1:
                            param = new NavigationParameters
                            {
                                { "usersContextResult", UserContextResultCodes.SelectAll }
                            };
                            break;
                    };
                    await NavigationService.GoBackAsync(param);
                }
                finally
                {
                    // Restored whether the conversion or the navigation succeeded or threw, so a
                    // failed tap does not lock both commands.
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Method to execute when the close button is pressed.
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteCloseCommand(object obj)
        {
            // The same guard as the tap handler, so a close during a pending tap navigation is
            // ignored.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await NavigationService.GoBackAsync();
                }
                finally
                {
                    CanNavigate = true;
                }
            }

            return;
        }
        #endregion
    }
}
