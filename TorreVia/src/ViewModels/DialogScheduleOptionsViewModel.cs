/*
 * Backs a schedule options dialog that reports the user's choice back to the page that opened it.
 * Initialize reads an optional "inDefaultMode" flag for the view. A tap passes a numeric tile
 * code; the handler maps it to a ScheduleOptionsContextResultCodes value and returns it to the
 * previous page under the "scheduleOptionsContextResultCodes" key. Both commands check CanNavigate
 * first and clear it while navigating, so a second tap during navigation is ignored.
 */
using TorreVia.Common.Constants;
using TorreVia.Common.Utils;
using TorreVia.Resx;
using MobileControls.Common.Utils;
using Prism.Navigation;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    public class DialogScheduleOptionsViewModel : BaseViewModel
    {
        public DialogScheduleOptionsViewModel(INavigationService navigationService) : base(navigationService)
        {
            this.ContextItemTappedCommand = new Command(this.ExecuteContextItemTappedCommand);
            this.CloseCommand = new Command(this.ExecuteCloseCommand);
        }

        public ICommand CloseCommand { get { return _closeCommand; } set { if (object.Equals(_closeCommand, value)) { return; } _closeCommand = value; OnPropertyChanged(nameof(TorreVia.ViewModels.DialogScheduleOptionsViewModel.CloseCommand)); } }
        public ICommand ContextItemTappedCommand { get { return _contextItemTappedCommand; } set { if (object.Equals(_contextItemTappedCommand, value)) { return; } _contextItemTappedCommand = value; OnPropertyChanged(nameof(TorreVia.ViewModels.DialogScheduleOptionsViewModel.ContextItemTappedCommand)); } }

        public bool InDefaultMode
        {
            get { return _inDefaultMode; }
            set
            {
                if (_inDefaultMode == value)
                    return;

                SetProperty(ref _inDefaultMode, value);
            }
        }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            // If the key is absent, InDefaultMode keeps its default of false.
            if (parameters.ContainsKey("inDefaultMode"))
            {
                this.InDefaultMode = parameters.GetValue<bool>("inDefaultMode");
            }
        }

        private bool _inDefaultMode;
        private ICommand _closeCommand;
        private ICommand _contextItemTappedCommand;


        /// <summary>
        /// CanNavigate stays false while GoBackAsync runs. The finally block restores it even if
        /// navigation throws, but the exception is still not caught.
        /// </summary>
        private async void ExecuteCloseCommand(Object obj)
        {
            if (this.CanNavigate)
            {
                this.CanNavigate = false;
                try
                {
                    await NavigationService.GoBackAsync();
                }
                finally
                {
                    this.CanNavigate = true;
                }
            }
        }

        private async void ExecuteContextItemTappedCommand(Object obj)
        {
            if (this.CanNavigate)
            {
                this.CanNavigate = false;

                try
                {
                    // The command parameter may be a boxed number or numeric text, e.g. "2"
                    // becomes 2. A null parameter converts to 0, and non-numeric text throws
                    // FormatException before any navigation.
                    int tile = Convert.ToInt32(obj);

                    // Casting to the enum logs the member name, or just the number when the code
                    // matches no member.
                    Logger.LogEvent(string.Format("User has pressed the {0} button.", (ScheduleOptionsContextResultCodes)tile), nameof(ExecuteContextItemTappedCommand), nameof(DialogScheduleOptionsViewModel));

                    NavigationParameters param = null;
                    // Every case sends exactly one result code back and closes the dialog. An
                    // unmatched code does nothing, so the dialog stays open and the finally block
                    // re-enables taps.
                    switch (tile)
                    {
                        case (int)TorreVia.Common.Constants.ScheduleOptionsContextResultCodes.ResetDailyPlan:
                            param = new NavigationParameters();
                            param.Add("scheduleOptionsContextResultCodes", TorreVia.Common.Constants.ScheduleOptionsContextResultCodes.ResetDailyPlan);

                            await NavigationService.GoBackAsync(param);
                            break;
                        case (int)TorreVia.Common.Constants.ScheduleOptionsContextResultCodes.CopyDailyPlan:
                            param = new NavigationParameters();
                            param.Add("scheduleOptionsContextResultCodes", TorreVia.Common.Constants.ScheduleOptionsContextResultCodes.CopyDailyPlan);

                            await NavigationService.GoBackAsync(param);
                            break;
                        case (int)TorreVia.Common.Constants.ScheduleOptionsContextResultCodes.CopyScheduleTo:
                            param = new NavigationParameters();
                            param.Add("scheduleOptionsContextResultCodes", TorreVia.Common.Constants.ScheduleOptionsContextResultCodes.CopyScheduleTo);

                            await NavigationService.GoBackAsync(param);
                            break;
                        case (int)TorreVia.Common.Constants.ScheduleOptionsContextResultCodes.ImportScheduleFrom:
                            param = new NavigationParameters();
                            param.Add("scheduleOptionsContextResultCodes", TorreVia.Common.Constants.ScheduleOptionsContextResultCodes.ImportScheduleFrom);

                            await NavigationService.GoBackAsync(param);
                            break;
                        case (int)TorreVia.Common.Constants.ScheduleOptionsContextResultCodes.SetScheduleForZones:
                            param = new NavigationParameters();
                            param.Add("scheduleOptionsContextResultCodes", TorreVia.Common.Constants.ScheduleOptionsContextResultCodes.SetScheduleForZones);

                            await NavigationService.GoBackAsync(param);

                            break;
                    }
                }
                finally
                {
                    // Runs after a switch case, an unmatched code, or a conversion or navigation
                    // exception, so the dialog never stays locked against further taps.
                    this.CanNavigate = true;
                }
            }
        }
    }
}
