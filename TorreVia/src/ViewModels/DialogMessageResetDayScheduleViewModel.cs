/*
 * Backs a confirmation dialog for resetting one day's schedule. Initialize reads the short
 * "selectedDay" parameter, maps it through the Days constants to a localized day name and formats
 * that name into MessageText. The single button command parses its parameter as a bool. It returns
 * the bool as "resetDaySchedule" together with the same day as "selectedDay", so the caller knows
 * which day the answer applies to.
 */
using System.Windows.Input;
using DayOfTheWeek = TorreVia.Common.Constants.Days;
using TorreVia.Resx;
using MobileControls.Common.Utils;
using Prism.Navigation;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    public class DialogMessageResetDayScheduleViewModel : BaseViewModel
    {
        #region private members

        private ICommand _buttonTappedCommand;

        #endregion

        #region constructor

        public DialogMessageResetDayScheduleViewModel(INavigationService navigationService) : base(navigationService)
        {
            ButtonTappedCommand = new Command(ExecuteButtonTappedCommand);
        }

        #endregion
        #region command related

        public ICommand ButtonTappedCommand
        {
            get => _buttonTappedCommand;
            set
            {
                if (Equals(_buttonTappedCommand, value))
                {
                    return;
                }

                _buttonTappedCommand = value;
                OnPropertyChanged(nameof(ButtonTappedCommand));
            }
        }

        private string _messageText;
        public string MessageText
        {
            get => _messageText;
            set
            {
                if (_messageText == value)
                {
                    return;
                }
                SetProperty(ref _messageText, value);
            }
        }

        /// <summary>
        /// Kept between Initialize and the button handler so the answer can be sent back with its
        /// day. Stays 0 if no "selectedDay" was passed.
        /// </summary>
        private int _day;

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            if (parameters.ContainsKey("selectedDay"))
            {
                // Read as a short and widened to int. It goes back to the caller as an int, not a
                // short.
                _day = (short)parameters.GetValue<short>("selectedDay");

                var dayName = string.Empty;

                // A value matching none of the seven Days members leaves dayName empty, and the
                // message is then formatted with an empty name.
                switch (_day)
                {
                    case ((int)DayOfTheWeek.Monday):
                        dayName = LanguageResources.Monday;
                        break;
                    case ((int)DayOfTheWeek.Tuesday):
                        dayName = LanguageResources.Tuesday;
                        break;
                    case ((int)DayOfTheWeek.Wednesday):
                        dayName = LanguageResources.Wednesday;
                        break;
                    case ((int)DayOfTheWeek.Thursday):
                        dayName = LanguageResources.Thursday;
                        break;
                    case ((int)DayOfTheWeek.Friday):
                        dayName = LanguageResources.Friday;
                        break;
                    case ((int)DayOfTheWeek.Saturday):
                        dayName = LanguageResources.Saturday;
                        break;
                    case ((int)DayOfTheWeek.Sunday):
                        dayName = LanguageResources.Sunday;
                        break;
                }

                // Only set when "selectedDay" was passed. Example: a value equal to
                // (int)Days.Friday formats the message with the Friday resource text.
                MessageText = string.Format(LanguageResources.AreYourSureYouWantToResetTheDaySchedule, dayName);
            }
        }

        private async void ExecuteButtonTappedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // TryParse ignores case, so "True" and "true" both give true. Any unparsable
                    // value, such as "Cancel", leaves false and counts as the cancel choice.
                    bool.TryParse(obj.ToString(), out bool resultParameter);

                    Logger.LogEvent($"User has pressed the {(resultParameter ? "reset day" : "cancel reset")} button. Day: {_day}.");

                    var param = new NavigationParameters
                    {
                        { "resetDaySchedule", resultParameter },
                        { "selectedDay", _day }
                    };

                    // Both keys go back whatever the choice, so the caller reads resetDaySchedule
                    // to know whether to reset.
                    await NavigationService.GoBackAsync(param);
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
