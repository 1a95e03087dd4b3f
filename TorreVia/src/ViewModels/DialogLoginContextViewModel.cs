/*
 * Backs a dialog listing context items the user can pick from, plus a cancel button. Picking an
 * item returns its command parameter, converted to a string, to the calling page as
 * "contextItemSelected". Cancel closes the dialog with no parameters, so the caller can tell the
 * two apart by whether that key is present. IsSocialOnly is seeded from the running App's
 * SocialLoginOnly value when the view model is built and is exposed as a bindable property. Both
 * handlers share the inherited CanNavigate guard.
 */
using System.Windows.Input;
using MobileControls.Common.Utils;
using Prism.Navigation;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    public class DialogLoginContextViewModel : BaseViewModel
    {
        #region private members

        private ICommand _contextItemTappedCommand;
        private ICommand _cancelCommand;

        #endregion

        #region constructor

        public DialogLoginContextViewModel(INavigationService navigationService) : base(navigationService)
        {
            ContextItemTappedCommand = new Command(ExecuteContextItemTappedCommand);
            CancelCommand = new Command(ExecuteCancelCommand);
        }

        #endregion
        #region command related

        public ICommand ContextItemTappedCommand
        {
            get => _contextItemTappedCommand;
            set
            {
                if (Equals(_contextItemTappedCommand, value))
                {
                    return;
                }

                _contextItemTappedCommand = value;
                OnPropertyChanged(nameof(ContextItemTappedCommand));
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

        /// <summary>
        /// The field initializer runs before the constructor body and reads the App value once.
        /// Later changes to SocialLoginOnly are not reflected unless IsSocialOnly is set.
        /// </summary>
        private bool _isSocialOnly = (Application.Current as App).SocialLoginOnly;
        public bool IsSocialOnly
        {
            get => _isSocialOnly;
            set
            {
                if (_isSocialOnly == value)
                {
                    return;
                }
                SetProperty(ref _isSocialOnly, value);
            }
        }
        #endregion

        #region Override method
        /// <summary>
        /// Exceptions from the base Initialize are logged rather than rethrown.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            try
            {
                base.Initialize(parameters);
            }
            catch (System.Exception exception)
            {
                Logger.LogException(exception);
            }
        }
        #endregion

        #region command handling

        /// <summary>
        /// Example: a parameter "Item1" is logged and passed back as the "contextItemSelected"
        /// value "Item1".
        /// </summary>
        private async void ExecuteContextItemTappedCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the {obj} button.");

            if (CanNavigate)
            {
                // Cleared before the await, so rapid double taps send only one result back.
                CanNavigate = false;

                try
                {
                    var param = new NavigationParameters
                    {
                        { "contextItemSelected", obj.ToString() }
                    };

                    Logger.LogEvent($"Navigating back from {nameof(DialogLoginContextViewModel)}. Context Item Selected: {obj}");

                    await NavigationService.GoBackAsync(param);
                }
                finally
                {
                    // Restored whether GoBackAsync completes or throws.
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteCancelCommand(object obj)
        {
            Logger.LogEvent("User has pressed the cancel button.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    Logger.LogEvent($"Navigating back from {nameof(DialogLoginContextViewModel)}");

                    await NavigationService.GoBackAsync();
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
