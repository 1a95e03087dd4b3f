/*
 * Runs the welcome page's single action: the NextCommand built in the constructor logs the tap and
 * navigates back, with CanNavigate held false during the await so repeated taps are ignored, then
 * restored in the finally block even if navigation throws.
 */
using System.Windows.Input;
using TorreVia.Common.Constants;
using MobileControls.Common.Utils;
using Prism.Navigation;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    public class WelcomePageViewModel : BaseViewModel
    {
        private ICommand _nextCommand;

        public WelcomePageViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            NextCommand = new Command(ExecuteNextCommand);
        }

        public ICommand NextCommand
        {
            get => _nextCommand;
            set
            {
                if (Equals(_nextCommand, value))
                    return;
                _nextCommand = value;
                OnPropertyChanged(nameof(NextCommand));
            }
        }

        private async void ExecuteNextCommand(object obj)
        {
            if (CanNavigate)
            {
                // Cleared before the await so a second tap arriving while GoBackAsync is still
                // running fails the check above and does nothing.
                CanNavigate = false;

                try
                {
                    Logger.LogEvent("User selected get started button");
                    await NavigationService.GoBackAsync();
                }
                finally
                {
                    // Restored in finally so that a failed GoBackAsync cannot leave the button
                    // permanently disabled.
                    CanNavigate = true;
                }
            }
        }
    }
}
