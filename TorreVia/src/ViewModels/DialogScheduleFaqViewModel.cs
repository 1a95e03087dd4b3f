/*
 * Shows a help dialog explaining the schedule periods: after navigation it fills bindable label
 * strings with time ranges and localized period names, and builds a list of gauge bar pointers for
 * the view. Initialize adds a "setupHelpCard" flag to the navigation parameters and OnNavigatedTo
 * builds the card only when that flag is present, so the two calls work as a pair. Each property
 * raises a change notification only when its value actually differs. The close command navigates
 * back and logs any failure.
 */
using TorreVia.Common.Constants;
using TorreVia.Common.Utils;
using TorreVia.Resx;
using MobileControls.Common.Utils;
using Prism.Navigation;
using Syncfusion.SfGauge.XForms;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    public class DialogScheduleFaqViewModel : BaseViewModel
    {
        /// <summary>
        /// The DialogMessages argument is accepted but not stored; only the close command is wired
        /// here.
        /// </summary>
        public DialogScheduleFaqViewModel(INavigationService navigationService, DialogMessages dialogMessages) : base(navigationService)
        {
            this.CloseHelpCommand = new Command(this.ExecuteCloseHelpCommand);
        }

        /// <summary>
        /// Bar pointers for the help gauge; SetupHelpCard replaces the whole list rather than
        /// editing it.
        /// </summary>
        public List<LinearPointer> HelpPeriodPointers
        {
            get { return _helpPeriodPointers; }
            set
            {
                // List<T> does not override Equals, so this is a reference check: assigning a
                // newly built list always notifies, even if its contents match.
                if (object.Equals(HelpPeriodPointers, value))
                    return;

                SetProperty(ref _helpPeriodPointers, value);
            }
        }

        List<LinearPointer> _helpPeriodPointers = new List<LinearPointer>();

        /// <summary>
        /// Each string property compares ordinally and raises OnPropertyChanged only on a real
        /// change; SetupHelpCard assigns them all at once.
        /// </summary>
        public string EcoString { get { return _ecoString; } set { if (String.Equals(_ecoString, value, StringComparison.Ordinal)) { return; } _ecoString = value; OnPropertyChanged(nameof(TorreVia.ViewModels.DialogScheduleFaqViewModel.EcoString)); } }
        public string ExampleString { get { return _exampleString; } set { if (String.Equals(_exampleString, value, StringComparison.Ordinal)) { return; } _exampleString = value; OnPropertyChanged(nameof(TorreVia.ViewModels.DialogScheduleFaqViewModel.ExampleString)); } }
        public string ComfortString { get { return _comfortString; } set { if (String.Equals(_comfortString, value, StringComparison.Ordinal)) { return; } _comfortString = value; OnPropertyChanged(nameof(TorreVia.ViewModels.DialogScheduleFaqViewModel.ComfortString)); } }
        public string AwayString { get { return _awayString; } set { if (String.Equals(_awayString, value, StringComparison.Ordinal)) { return; } _awayString = value; OnPropertyChanged(nameof(TorreVia.ViewModels.DialogScheduleFaqViewModel.AwayString)); } }
        public string OffString { get { return _offString; } set { if (String.Equals(_offString, value, StringComparison.Ordinal)) { return; } _offString = value; OnPropertyChanged(nameof(TorreVia.ViewModels.DialogScheduleFaqViewModel.OffString)); } }

        /// <summary>
        /// Hold the five formatted time-range labels, e.g. "00:00 - 07:00" when
        /// ToDeviceFormatString yields 24-hour text.
        /// </summary>
        public string HelpTimeString1 { get { return _helpTimeString1; } set { if (String.Equals(_helpTimeString1, value, StringComparison.Ordinal)) { return; } _helpTimeString1 = value; OnPropertyChanged(nameof(TorreVia.ViewModels.DialogScheduleFaqViewModel.HelpTimeString1)); } }
        public string HelpTimeString2 { get { return _helpTimeString2; } set { if (String.Equals(_helpTimeString2, value, StringComparison.Ordinal)) { return; } _helpTimeString2 = value; OnPropertyChanged(nameof(TorreVia.ViewModels.DialogScheduleFaqViewModel.HelpTimeString2)); } }
        public string HelpTimeString3 { get { return _helpTimeString3; } set { if (String.Equals(_helpTimeString3, value, StringComparison.Ordinal)) { return; } _helpTimeString3 = value; OnPropertyChanged(nameof(TorreVia.ViewModels.DialogScheduleFaqViewModel.HelpTimeString3)); } }
        public string HelpTimeString4 { get { return _helpTimeString4; } set { if (String.Equals(_helpTimeString4, value, StringComparison.Ordinal)) { return; } _helpTimeString4 = value; OnPropertyChanged(nameof(TorreVia.ViewModels.DialogScheduleFaqViewModel.HelpTimeString4)); } }
        public string HelpTimeString5 { get { return _helpTimeString5; } set { if (String.Equals(_helpTimeString5, value, StringComparison.Ordinal)) { return; } _helpTimeString5 = value; OnPropertyChanged(nameof(TorreVia.ViewModels.DialogScheduleFaqViewModel.HelpTimeString5)); } }

        public ICommand CloseHelpCommand { get { return _closeHelpCommand; } set { if (object.Equals(_closeHelpCommand, value)) { return; } _closeHelpCommand = value; OnPropertyChanged(nameof(TorreVia.ViewModels.DialogScheduleFaqViewModel.CloseHelpCommand)); } }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            try
            {
                // Marks the parameters so OnNavigatedTo knows to build the card; if this add
                // throws, the exception is only logged and the card is not built.
                parameters.Add("setupHelpCard", true);
            }
            catch (Exception ex) { Logger.LogException(ex); }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                // Without the flag the labels stay null and the pointer list stays empty.
                if (parameters.ContainsKey("setupHelpCard"))
                {
                    this.SetupHelpCard();
                }
            }
            catch (Exception ex) { Logger.LogException(ex); }
        }

        /// <summary>
        /// Fills the labels first, then publishes the pointer list in a single assignment so the
        /// view gets one change notification for the gauge.
        /// </summary>
        private void SetupHelpCard()
        {
            HelpTimeString1 = TimeSpan.FromHours(00).ToDeviceFormatString() + " - " + TimeSpan.FromHours(07).ToDeviceFormatString();
            HelpTimeString2 = TimeSpan.FromHours(07).ToDeviceFormatString() + " - " + TimeSpan.FromHours(09).ToDeviceFormatString();
            HelpTimeString3 = TimeSpan.FromHours(09).ToDeviceFormatString() + " - " + TimeSpan.FromHours(15).ToDeviceFormatString();
            HelpTimeString4 = TimeSpan.FromHours(15).ToDeviceFormatString() + " - " + TimeSpan.FromHours(21).ToDeviceFormatString();
            // The last range wraps to midnight, so both its ends come from FromHours(21) and
            // FromHours(00).
            HelpTimeString5 = TimeSpan.FromHours(21).ToDeviceFormatString() + " - " + TimeSpan.FromHours(00).ToDeviceFormatString();

            EcoString = LanguageResources.EcoUppercase;
            ComfortString = LanguageResources.ComfortUppercaseC;
            AwayString = LanguageResources.AwayUppercaseA;
            OffString = LanguageResources.OffUppercaseO;
            ExampleString = LanguageResources.Example;

            var pointers = new List<LinearPointer>();
            // Bars are added in ascending Value order (360, 600, 1080, 1440). All bars share the
            // same thickness and radius; only the last has right-side rounding.
            pointers.Add(new BarPointer() { Value = 360, Color = Color.FromHex("9B9B9B"), CornerRadiusType = CornerRadiusType.OnlyLeft, CornerRadius = 6, Thickness = 27 });
            pointers.Add(new BarPointer() { Value = 600, Color = Color.FromHex("D7324F"), CornerRadiusType = CornerRadiusType.OnlyLeft, CornerRadius = 6, Thickness = 27 });
            pointers.Add(new BarPointer() { Value = 1080, Color = Color.FromHex("4A5AED"), CornerRadiusType = CornerRadiusType.OnlyLeft, CornerRadius = 6, Thickness = 27 });
            pointers.Add(new BarPointer() { Value = 1440, Color = Color.FromHex("0E7D0C"), CornerRadiusType = CornerRadiusType.OnlyRight, CornerRadius = 6, Thickness = 27 });

            // After reversing, the list runs from the 1440 bar down to the 360 bar, so the longest
            // bar is first.
            pointers.Reverse();
            this.HelpPeriodPointers = pointers;
        }

        # region helpCard
        private string _ecoString;
        private string _comfortString;
        private string _awayString;
        private string _offString;
        private string _exampleString;

        private string _helpTimeString1;
        private string _helpTimeString2;
        private string _helpTimeString3;
        private string _helpTimeString4;
        private string _helpTimeString5;

        private ICommand _closeHelpCommand;
        # endregion
        /// <summary>
        /// async void cannot hand exceptions back to the command, so navigation failures are caught
        /// and logged here.
        /// </summary>
        private async void ExecuteCloseHelpCommand()
        {
            try
            {
                await NavigationService.GoBackAsync();
            }
            catch (Exception ex) { Logger.LogException(ex); }
        }
    }
}
