/*
 * Drives a screen confirming that a schedule was copied. When the page is navigated to, Initialize
 * builds DetailedMessage from the "scheduleName" parameter and the optional "scheduleNames" list.
 * The close command then navigates back with "UpdateSchedules" set to true, guarded by the base
 * class's CanNavigate flag.
 */
using TorreVia.Resx;
using MobileControls.Common.Utils;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    public class CopyScheduleSuccessViewModel : BaseViewModel
    {
        private string _detailedMessage;

        public CopyScheduleSuccessViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            CloseCommand = new Command(ExecuteCloseCommand);
        }

        private ICommand closeCommand;
        public ICommand CloseCommand
        {
            get => closeCommand;
            set
            {
                // An equal command returns early, so no change notification is raised.
                if (object.Equals(closeCommand, value))
                {
                    return;
                }

                closeCommand = value;
                OnPropertyChanged(nameof(CloseCommand));
            }
        }

        public string DetailedMessage
        {
            get { return _detailedMessage; }
            set
            {
                // An ordinally equal string returns early, so bindings get no notification.
                if (string.Equals(_detailedMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.SetProperty(ref _detailedMessage, value);
            }
        }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            // Any failure here is logged and leaves DetailedMessage as it was.
            try
            {
                if (parameters.ContainsKey("scheduleName"))
                {
                    // The primary name is wrapped in single quotes before formatting.
                    var scheduleName = $"'{parameters.GetValue<string>("scheduleName")}'";
                    var otherSchedules = string.Empty;
                    if (parameters.ContainsKey("scheduleNames"))
                    {
                        var schedules = parameters.GetValue<List<string>>("scheduleNames");
                        // For ["A", "B", "C"], the first Count - 1 items are joined as "A, B",
                        // then " & C" is appended, giving "A, B & C".
                        if (schedules.Count > 1)
                        {
                            otherSchedules = $"{string.Join(", ", schedules.ToArray(), 0, schedules.Count - 1)} & {schedules.LastOrDefault()}";
                        }
                        else
                        {
                            // One item yields that item; an empty list yields null.
                            otherSchedules = schedules.FirstOrDefault();
                        }
                    }
                    // The quoted name and the joined list are the two format arguments.
                    DetailedMessage = string.Format(LanguageResources.ScheduleCopiedDetail, scheduleName, otherSchedules);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// The method is async void, so its own catch must log failures; otherwise they would
        /// escape the caller.
        /// </summary>
        private async void ExecuteCloseCommand(object obj)
        {
            Logger.LogEvent("User has pressed the close button. Navigating back from CopyScheduleSuccessViewModel.");
            // Clearing CanNavigate stops repeated taps from starting a second back navigation
            // while one is awaited, and the finally block restores it even if navigation fails.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    NavigationParameters param = new NavigationParameters { { "UpdateSchedules", true } };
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
    }
}
