/*
 * Drives a page where the user picks which weekdays should receive a copy of one day's plan.
 * Initialize reads the source day from the navigation parameters and builds a fixed
 * Monday-to-Sunday list, with that day flagged as the copy source. DaySelectedCommand toggles the
 * other days. CopyPlanCommand navigates back either with no result or with a CopyToDaysPopupResult
 * holding the source day and the toggled days as short values. Both navigating commands share the
 * CanNavigate flag, so only one back-navigation runs at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using TorreVia.Common.Constants;
using TorreVia.Model;
using TorreVia.Resx;
using MobileControls.Common.Utils;
using Prism.Navigation;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    public class SelectDayPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Source day of the copy; set only in Initialize and read both when building the list and
        /// when forming the result.
        /// </summary>
        private Days _selectedDay;
        private ICommand closeCommand;
        private ICommand copyPlanCommand;
        private ICommand daySelectedCommand;

        #region -- Public commands --

        /// <summary>
        /// The setter skips the change notification when the same command instance is assigned
        /// again; the other two command properties follow the same pattern.
        /// </summary>
        public ICommand CloseCommand
        {
            get => closeCommand;
            set
            {
                if (Equals(closeCommand, value))
                {
                    return;
                }

                closeCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand CopyPlanCommand
        {
            get => copyPlanCommand;
            set
            {
                if (Equals(copyPlanCommand, value))
                {
                    return;
                }

                copyPlanCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand DaySelectedCommand
        {
            get => daySelectedCommand;
            set
            {
                if (Equals(daySelectedCommand, value))
                {
                    return;
                }

                daySelectedCommand = value;
                OnPropertyChanged();
            }
        }

        #endregion
        #region -- Public properties --

        private List<ListDayItem> _listOfDays = new List<ListDayItem>();
        /// <summary>
        /// Holds seven items, one per weekday, in Monday-to-Sunday order. Initialize replaces the
        /// whole list, while selection changes mutate the items in place.
        /// </summary>
        public List<ListDayItem> ListOfDays
        {
            get
            {
                return _listOfDays;
            }
            set
            {
                if (Equals(ListOfDays, value))
                {
                    return;
                }

                SetProperty(ref _listOfDays, value);
            }
        }

        #endregion
        #region -- Overrides --

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            // Without this key, _selectedDay keeps its default enum value, and the item matching
            // that value becomes the flagged source.
            if (parameters.ContainsKey("selectedDay"))
            {
                _selectedDay = parameters.GetValue<Days>("selectedDay");
            }

            // Every item starts unselected. Only the item equal to the source day gets
            // IsCopyToDay, which later blocks it from being toggled.
            ListOfDays = new List<ListDayItem>
                         {
                             new ListDayItem
                             {
                                 Day = Days.Monday,
                                 DayString = LanguageResources.Monday,
                                 IsCopyToDay = _selectedDay == Days.Monday,
                                 IsSelected = false
                             },
                             new ListDayItem
                             {
                                 Day = Days.Tuesday,
                                 DayString = LanguageResources.Tuesday,
                                 IsCopyToDay = _selectedDay == Days.Tuesday,
                                 IsSelected = false
                             },
                             new ListDayItem
                             {
                                 Day = Days.Wednesday,
                                 DayString = LanguageResources.Wednesday,
                                 IsCopyToDay = _selectedDay == Days.Wednesday,
                                 IsSelected = false
                             },
                             new ListDayItem
                             {
                                 Day = Days.Thursday,
                                 DayString = LanguageResources.Thursday,
                                 IsCopyToDay = _selectedDay == Days.Thursday,
                                 IsSelected = false
                             },
                             new ListDayItem
                             {
                                 Day = Days.Friday,
                                 DayString = LanguageResources.Friday,
                                 IsCopyToDay = _selectedDay == Days.Friday,
                                 IsSelected = false
                             },
                             new ListDayItem
                             {
                                 Day = Days.Saturday,
                                 DayString = LanguageResources.Saturday,
                                 IsCopyToDay = _selectedDay == Days.Saturday,
                                 IsSelected = false
                             },

                             new ListDayItem
                             {
                                 Day = Days.Sunday,
                                 DayString = LanguageResources.Sunday,
                                 IsCopyToDay = _selectedDay == Days.Sunday,
                                 IsSelected = false
                             },
                         };
        }
        #endregion

        #region -- Command execute methods --

        /// <summary>
        /// This is async void, so failures from GoBackAsync are caught and logged here rather than
        /// reaching the caller.
        /// </summary>
        private async void ExecuteCloseCommand(object obj)
        {
            // Stops repeated taps from starting a second navigation while one is running; the
            // finally block restores the flag even when navigation throws.
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    await NavigationService.GoBackAsync();
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Receives the tapped ListDayItem as the command parameter and flips IsSelected on the
        /// list item with the same Day. Tapping the source day does nothing, so it can never end up
        /// in the result.
        /// </summary>
        private void ExecuteDaySelectedCommand(object obj)
        {
            var selectedDay = (ListDayItem)obj;
            if (!selectedDay.IsCopyToDay)
            {
                ListOfDays.FirstOrDefault(x => x.Day == selectedDay.Day).IsSelected = !ListOfDays.FirstOrDefault(x => x.Day == selectedDay.Day).IsSelected;
            }
        }

        private async void ExecuteCopyPlanCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // The command parameter is compared as text: "0" leaves the page with no
                    // parameters, and any other value returns the selection.
                    if (obj.ToString() == "0")
                    {
                        await NavigationService.GoBackAsync();
                    }
                    else
                    {
                        // Where keeps list order, so the result lists days Monday first regardless
                        // of tap order. For example, source Wednesday with Friday then Monday
                        // tapped gives ToDays of Monday, Friday. With nothing selected, ToDays is
                        // empty but the result is still sent.
                        var daysToCopyTo = ListOfDays.Where(x => x.IsSelected);

                        var copyToDaysPopupResult = new CopyToDaysPopupResult
                        {
                            FromDay = (short)_selectedDay,
                            ToDays = daysToCopyTo.Select(x => (short)x.Day).ToList()
                        };

                        // nameof yields the literal key "copyToDaysPopupResult", so the receiving
                        // page must read that exact key.
                        var param = new NavigationParameters
                        {
                            { nameof (copyToDaysPopupResult), copyToDaysPopupResult }
                        };

                        await NavigationService.GoBackAsync(param);
                    }
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        #endregion

        #region -- Constructors --

        /// <summary>
        /// Each command is created once here with no CanExecute, so its handler decides for itself
        /// whether to act.
        /// </summary>
        public SelectDayPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            CloseCommand = new Command(ExecuteCloseCommand);
            CopyPlanCommand = new Command(ExecuteCopyPlanCommand);
            DaySelectedCommand = new Command(ExecuteDaySelectedCommand);
        }
        #endregion
    }
}
