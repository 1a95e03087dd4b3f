/*
 * Backs an error dialog with three bound commands. Two of them close the dialog through the
 * navigation service, and one opens a help web page in the device browser. Each handler checks the
 * inherited CanNavigate flag, clears it while it works and restores it in a finally block, so taps
 * made during a running action are ignored. Neither closing command passes navigation parameters,
 * so the page underneath gets nothing that shows which of the two was pressed.
 */
using System.Windows.Input;
using MobileControls.Common.Utils;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    public class DialogApplianceBleConnectionErrorViewModel : BaseViewModel
    {
        #region private members
        private ICommand _tryAgainCommand;
        private ICommand _cancelCommand;
        private ICommand _needHelpCommand;
        #endregion
        #region constructor
        public DialogApplianceBleConnectionErrorViewModel(INavigationService navigationService) : base(navigationService)
        {
            // Assigning through the property setters raises PropertyChanged for each command as it
            // is created.
            TryAgainCommand = new Command(ExecuteTryAgainCommand);
            CancelCommand = new Command(ExecuteCancelCommand);
            NeedHelpCommand = new Command(ExecuteNeedHelpCommand);
        }
        #endregion
        #region command related
        public ICommand TryAgainCommand
        {
            get => _tryAgainCommand;
            set
            {
                // Equals on the same reference is true, so reassigning the current command raises
                // no change notification.
                if (Equals(_tryAgainCommand, value))
                {
                    return;
                }

                _tryAgainCommand = value;
                OnPropertyChanged(nameof(TryAgainCommand));
            }
        }

        public ICommand CancelCommand
        {
            get => _cancelCommand;
            set
            {
                if (Equals(_cancelCommand, value))
                {
                    return;
                }

                _cancelCommand = value;
                OnPropertyChanged(nameof(CancelCommand));
            }
        }

        public ICommand NeedHelpCommand
        {
            get => _needHelpCommand;
            set
            {
                if (Equals(_needHelpCommand, value))
                {
                    return;
                }

                _needHelpCommand = value;
                OnPropertyChanged(nameof(NeedHelpCommand));
            }
        }

        /// <summary>
        /// Closes the dialog with no parameters. ExecuteCancelCommand does exactly the same, so the
        /// caller receives no sign of which button was used.
        /// </summary>
        private async void ExecuteTryAgainCommand(object obj)
        {
            Logger.LogEvent("User has pressed the try again button");

            if (CanNavigate)
            {
                // Cleared before the await, so a second tap that arrives while GoBackAsync runs
                // fails the check above and does nothing.
                CanNavigate = false;

                try
                {
                    await NavigationService.GoBackAsync();
                }
                catch (System.Exception ex)
                {
                    // A failed navigation is only logged. The dialog then stays open, and the
                    // finally block re-enables the buttons.
                    Logger.LogException(ex);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private void ExecuteNeedHelpCommand(object obj)
        {
            Logger.LogEvent("User has pressed the need help button. Launching HelpUrl in browser.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // The task is discarded rather than awaited. The catch therefore sees only
                    // exceptions thrown before OpenAsync returns its task, such as a failure
                    // building the Uri, and CanNavigate is restored straight away.
                    _ = Browser.OpenAsync(new System.Uri("https://www.app-portal.example"));
                }
                catch (System.Exception exception)
                {
                    Logger.LogException(exception);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteCancelCommand(object obj)
        {
            Logger.LogEvent("User has pressed the cancel button");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    await NavigationService.GoBackAsync();
                }
                catch (System.Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
        #endregion
    }
}
