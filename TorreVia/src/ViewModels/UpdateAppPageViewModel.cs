/*
 * Page logic whose one command logs the press, then calls Launch on the IOpenAppStoreHelper
 * resolved from the Xamarin.Forms DependencyService, using the inherited CanNavigate flag to
 * ignore further presses until that call finishes.
 */
using System;
using System.Resources;
using System.Windows.Input;
using TorreVia.Common.DependancyService;
using MobileControls.Common.Utils;
using Prism.Navigation;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    public class UpdateAppPageViewModel : BaseViewModel
    {
        ICommand buttonCommand;
        public UpdateAppPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            ButtonCommand = new Command(ExecuteButtonCommand);
        }

        public ICommand ButtonCommand
        {
            get => buttonCommand;
            set
            {
                // Assigning the same command again raises no PropertyChanged.
                if (Equals(buttonCommand, value)) return;
                buttonCommand = value;
                OnPropertyChanged();
            }
        }

        private async void ExecuteButtonCommand(object obj)
        {
            Logger.LogEvent("User has pressed the update app button.");
            // A press that arrives while Launch is still being awaited finds CanNavigate false and
            // is only logged.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var openAppStoreHelper = DependencyService.Get<IOpenAppStoreHelper>();
                    await openAppStoreHelper.Launch();
                }
                catch (Exception ex)
                {
                    // Catching here keeps a failed Launch from escaping this async void handler,
                    // where no caller could observe it.
                    Logger.LogException(ex);
                }
                finally
                {
                    // Runs whether Launch completes or throws, so the button works again
                    // afterwards.
                    CanNavigate = true;
                }
            }
        }
    }
}
