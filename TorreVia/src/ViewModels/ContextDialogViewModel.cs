/*
 * Backs a context menu dialog whose items and options arrive as a "config" navigation parameter.
 * Choosing an item and cancelling both close the dialog by going back with fromContext set to
 * true. An item's action runs only after that back navigation completes.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using TorreVia.Model;
using Prism.Navigation;
using Xamarin.Forms;
using Logger = MobileControls.Common.Utils.Logger;

namespace TorreVia.ViewModels
{
    public class ContextDialogViewModel : BaseViewModel
    {
        private ContextDialogConfig _contextDialogConfig;
        public ContextDialogConfig ContextDialogConfig
        {
            get { return _contextDialogConfig; }
            set
            {
                if (object.Equals(_contextDialogConfig, value)) return;
                SetProperty(ref _contextDialogConfig, value);
            }
        }

        public ICommand ActionSelectedCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }
        
        public ContextDialogViewModel(INavigationService navigationService) : base(navigationService)
        {
            this.NavigationService = navigationService;

            // The selected item can be null; ExecuteActionSelected then just closes the dialog.
            ActionSelectedCommand = new Command<ContextDialogItem>(async selected => await ExecuteActionSelected(selected));
            CancelCommand = new Command(async () => await ExecuteCancel());

        }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            if (parameters.ContainsKey("config"))
            {
                try
                {
                    var nearby = parameters.GetValue<ContextDialogConfig>("config");
                    // When accessibility is on, cancelling is always allowed, whatever the caller
                    // set.
                    if (this.IsAccessbilityEnabled)
                    {
                        nearby.CanCancel = true;
                    }
                    ContextDialogConfig = nearby;
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            }
        }

        private async Task ExecuteActionSelected(ContextDialogItem selected)
        {
            try
            {
                // The dialog closes first, so the item's action runs after returning to the page
                // beneath; an item without an action only closes the dialog.
                var param = new NavigationParameters();
                param.Add("fromContext", true);
                await NavigationService.GoBackAsync(param);
                if (selected?.ItemAction != null)
                {
                    await selected.ItemAction.Invoke();
                }
            }
            catch (Exception ex)
            {
                // selected may be null here, for example when the list selection is cleared.
                Logger.LogException(ex, "ExecuteActionSelected", nameof(ContextDialogViewModel), $"Option Selected: {selected?.Text} ");
            }
        }

        private async Task ExecuteCancel()
        {
            try
            {
                // Passes the same fromContext flag as a selection, so the page beneath gets the
                // same parameters either way.
                var param = new NavigationParameters();
                param.Add("fromContext", true);
                await NavigationService.GoBackAsync(param);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "ExecuteActionSelected", nameof(ContextDialogViewModel), $"Leaving context dialog." );
            }
        }
    }
}
