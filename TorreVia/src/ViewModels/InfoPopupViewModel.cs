/*
 * Shows a text message in a popup. Initialize takes the text from the infoText navigation
 * parameter and, when accessibility is on, hands it to the platform accessibility service so it is
 * announced. The close command navigates back.
 */
using TorreVia.Common.DependancyService;
using MobileControls.Common.Utils;
using Prism.Navigation;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    /// <summary>
    /// Info Popup View Model
    /// </summary>
    public class InfoPopupViewModel : BaseViewModel
    {
        #region Fields
        private string _infoText;
        #endregion

        #region Constructors
        public InfoPopupViewModel(INavigationService navigationService) : base(navigationService)
        {
            CloseCommand = new Command(ExecuteCloseCommand);
        }
        #endregion

        #region Properties
        public string InfoText
        {
            get => _infoText;
            set
            {
                if (string.Equals(_infoText, value, StringComparison.Ordinal)) return;

                SetProperty(ref _infoText, value);
            }
        }
        public ICommand CloseCommand { get; private set; }
        #endregion

        #region Methods
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            if (parameters.ContainsKey("infoText"))
            {
                InfoText = parameters.GetValue<string>("infoText");
                // Raised again even after the setter, because the setter skips notification when
                // the same text is passed; this forces the view to refresh in that case too.
                RaisePropertyChanged("InfoText");
                if (IsAccessbilityEnabled)
                {
                    // Needs a platform implementation of IAccessibilityExtensions registered with
                    // DependencyService; it is resolved on each call.
                    DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText(InfoText);
                }
            }
        }

        [SuppressMessage("Usage", "VSTHRD100:Avoid async void methods", Justification = "Not Waiting for Task to finish on command click, display and close popup arrow etc..")]
        private async void ExecuteCloseCommand()
        {
            // Returns to the previous page without passing any parameters.
            await NavigationService.GoBackAsync();
        }
        #endregion
    }
}
