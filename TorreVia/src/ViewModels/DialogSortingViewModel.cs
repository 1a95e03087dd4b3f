/*
 * Runs a sort-order picker dialog. Initialize receives the current order under
 * "currentSortingOption" and derives the Newest and Oldest flags from it. Tapping an option
 * converts the tap's parameter to an ESortOrder and navigates back with it under the different key
 * "sortingOption", while closing navigates back with no parameters. Both handlers lower the
 * inherited CanNavigate flag while going back and raise it again in finally, so a failed
 * navigation does not leave the dialog's commands blocked.
 */
using TorreVia.Common.Constants;
using MobileControls.Common.Utils;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    public class DialogSortingViewModel : BaseViewModel
    {
        private bool _isNewest = false;
        private bool _isOldest = false;
        ICommand _closeCommand;
        ICommand _buttonTappedCommand;
        ESortOrder _currentSortingOption;


        /// <summary>
        /// The tap command is a Prism DelegateCommand whose CanExecute observes CanNavigate, so the
        /// option buttons are disabled while it is false. The close command is a plain
        /// Xamarin.Forms Command with no CanExecute, so its handler checks CanNavigate itself.
        /// </summary>
        public DialogSortingViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            //Relay Commands
            ButtonTappedCommand = new DelegateCommand<object>(ExecuteButtonTappedCommand).ObservesCanExecute(() => CanNavigate);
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

        public ICommand ButtonTappedCommand
        {
            get => _buttonTappedCommand;
            set
            {
                if (object.Equals(this._buttonTappedCommand, value))
                    return;

                this._buttonTappedCommand = value;
                this.OnPropertyChanged(nameof(ButtonTappedCommand));
            }
        }
        #endregion

        #region Public Properties
        public ESortOrder CurrentSortingOption
        {
            get => _currentSortingOption;
            set
            {
                if (_currentSortingOption == value)
                    return;

                _currentSortingOption = value;
                OnPropertyChanged(nameof(CurrentSortingOption));
            }
        }

        public bool IsNewest
        {
            get
            {
                return _isNewest;
            }
            set
            {
                if (_isNewest == value)
                    return;

                SetProperty(ref _isNewest, value);
            }
        }

        public bool IsOldest
        {
            get
            {
                return _isOldest;
            }
            set
            {
                if (_isOldest == value)
                    return;

                SetProperty(ref _isOldest, value);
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

            try
            {
                // Without this key nothing is set: CurrentSortingOption keeps the enum's zero
                // value and both flags stay false.
                if (parameters.ContainsKey("currentSortingOption"))
                {
                    CurrentSortingOption = parameters.GetValue<ESortOrder>("currentSortingOption");

                    // At most one flag is true; Newest gives IsNewest true and IsOldest false, and
                    // any other order leaves both false.
                    IsNewest = CurrentSortingOption == ESortOrder.Newest;
                    IsOldest = CurrentSortingOption == ESortOrder.Oldest;
                }
            }
            catch (Exception e)
            {
                // A GetValue that fails, for instance on a value not convertible to ESortOrder, is
                // logged and the dialog opens with whatever was set before the failure.
                Logger.LogException(e);
            }
        }

        /// <summary>
        /// Method to execute when the close button is pressed.
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteCloseCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await NavigationService.GoBackAsync();
                }
                finally
                {
                    // Runs even when GoBackAsync throws, so the commands stay usable.
                    CanNavigate = true;
                }
            }

            return;
        }

        /// <summary>
        /// Event to execute when the users presses a sorting option.
        /// </summary>
        /// <param name="obj">an object containing the different  ESortOrder value.</param>
        private async void ExecuteButtonTappedCommand(object obj)
        {
            // There is no CanNavigate check here because the command's CanExecute already observes
            // it; lowering the flag first disables the option buttons at once.
            CanNavigate = false;

            try
            {
                // The parameter is turned into text and parsed as a 16-bit number before the cast,
                // so "1" becomes the ESortOrder with value 1. A non-numeric string throws
                // FormatException and a null parameter throws on ToString; both are logged below
                // and the dialog stays open.
                ESortOrder itemSelected = (ESortOrder)Convert.ToInt16(obj.ToString());

                // Only this property changes; IsNewest and IsOldest keep the values Initialize
                // gave them.
                CurrentSortingOption = itemSelected;

                Logger.LogEvent($"User has pressed {itemSelected}.");
                // The result goes back under "sortingOption", not the "currentSortingOption" key
                // Initialize reads, so the calling page must look for this key.
                NavigationParameters param = new NavigationParameters {
                    { "sortingOption", itemSelected }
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
        #endregion
    }
}
