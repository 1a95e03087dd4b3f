using Acr.UserDialogs;
using TorreVia.Common;
using TorreVia.Common.Constants;
using TorreVia.Configuration;
using TorreVia.Resx;
using MobileControls.Common.Utils;
using Prism.Navigation;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    /// <summary>
    /// Page to view connect settings info
    /// </summary>
    public class InfoPageViewModel : BaseViewModel
    {
        #region Fields
        private const int NumberOfTapsRequired = 5;
        /// <summary>
        /// The gap in milliseconds that must not be reached between one tap and the next for both
        /// to count in the same run.
        /// </summary>
        private const int ToleranceInMs = 1000;
        private readonly IConfiguration _configuration;
        private string _versionNumber;
        /// <summary>
        /// Time of the previous counted tap. It is null before the first tap and after a completed
        /// toggle, and numberOfTaps counts the taps in the current run.
        /// </summary>
        private DateTime? lastTap = null;
        private byte numberOfTaps = 0;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor with the services to pass through
        /// </summary>
        public InfoPageViewModel(INavigationService navigationService, IConfiguration configuration) : base(
            navigationService)
        {
            _configuration = configuration;
            NavigateBackToSettingsCommand = new Command(BackToSettingsPage);
            HideShowEnvironmentOverlayCommand = new Command(ExecuteHideShowEnvironmentOverlayCommand);
        }
        #endregion

        #region Properties
        public ICommand NavigateBackToSettingsCommand { get; set; }
        public ICommand HideShowEnvironmentOverlayCommand { get; set; }

        public string VersionNumber
        {
            get
            {
                return _versionNumber;
            }
            set
            {
                if (string.Equals(_versionNumber, value, StringComparison.Ordinal)) return;
                SetProperty(ref _versionNumber, value);
            }
        }

        public string CopyrightInfo
        {
            get
            {
                // Recomputed on every read, so the year comes from the device clock at the moment
                // the binding reads it.
                return string.Format("©{0} {1}", DateTime.Now.ToString("yyyy"), LanguageResources.CopyrightInfo);
            }
        }

        public string CompanyAddressText
        {
            get
            {
                // Joins the screen reader address label and the four address line resources into
                // one comma-separated string.
                return $"{ScreenReaderLanguageResources.CompanyAddress}, {LanguageResources.CompanyAddressLine1}, {LanguageResources.CompanyAddressLine2}, {LanguageResources.CompanyAddressLine3}, {LanguageResources.CompanyAddressLine4}";
            }
        }
        #endregion

        #region Methods
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            UpdateVersionNumber();
        }

        protected void ShowToast(string message, int duration = 5000)
        {
            Logger.LogEvent("Executing ShowToast. Message: " + message, nameof(ShowToast), nameof(InfoPageViewModel));

            // The toast is built and shown on the main thread at the bottom of the screen for 5000
            // ms. Any exception inside the lambda is swallowed, so a failed toast never reaches
            // the caller.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    ToastConfig toastConfig = new ToastConfig(message);
                    toastConfig.SetDuration(5000);
                    toastConfig.SetPosition(ToastPosition.Bottom);
                    toastConfig.Icon = "ic_small_danger_white";
                    _dialogs.Toast(toastConfig);
                    await Task.Delay(2000);
                }
                catch
                {
                }
            });
        }

        private void UpdateVersionNumber()
        {
            Logger.LogEvent("Execute UpdateVersionNumber. Version: v:" + AppInfo.VersionString + ".", nameof(UpdateVersionNumber), nameof(InfoPageViewModel));
            try
            {
                // The preference defaults to true when it has never been set, so the label becomes
                // "v " + version + " " + overlay text unless the overlay has been switched off.
                if (Preferences.Get("ShowEnvironmentOverlay", true))
                {
                    VersionNumber = "v " + AppInfo.VersionString + " " + _configuration.EnvironmentOverlay;
                }
                else
                {
                    VersionNumber = "v " + AppInfo.VersionString;
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, nameof(UpdateVersionNumber), nameof(InfoPageViewModel));
            }
        }

        [SuppressMessage("Usage", "VSTHRD100:Avoid async void methods", Justification = "Not Waiting for Task to finish on command click, display and close popup arrow etc..")]
        private async void BackToSettingsPage(object obj)
        {
            Logger.LogEvent("User has pressed the back to settings button. Navigating back from InfoPageViewModel.", nameof(BackToSettingsPage), nameof(InfoPageViewModel));
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await NavigationService.GoBackAsync();
                }
                catch (Exception e)
                {
                    Logger.LogException(e, nameof(BackToSettingsPage), nameof(InfoPageViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private void ExecuteHideShowEnvironmentOverlayCommand(object obj)
        {
            // A tap counts toward the run if it is the first tap or comes less than ToleranceInMs
            // after the previous one. For example, taps one to four, each under a second apart,
            // raise numberOfTaps from 0 to 4, and the fifth tap finds 4 and toggles. A gap of a
            // second or more restarts the run, with that tap counted as 1.
            if (lastTap == null || (DateTime.Now - lastTap.Value).TotalMilliseconds < ToleranceInMs)
            {
                if (numberOfTaps == 4)
                {
                    try
                    {
                        Logger.LogEvent($"User has pressed the hide show environment overlay button. Changing shown status to: {!Preferences.Get("ShowEnvironmentOverlay", true)}.", nameof(BackToSettingsPage), nameof(InfoPageViewModel));
                        // Flips the stored flag, tells the user through a toast and notifies
                        // MessagingCenter subscribers of the new state under the
                        // ShowHideEnvironmentMessage key.
                        if (Preferences.Get("ShowEnvironmentOverlay", true))
                        {
                            Preferences.Set("ShowEnvironmentOverlay", false);
                            ShowToast(LanguageResources.EnvironmentOverlayWillBeHiddenIfApplicable);
                            MessagingCenter.Send(new ShowHideEnvironmentMessage { ShowEnvironmentOverlay = false }, "ShowHideEnvironmentMessage");
                        }
                        else
                        {
                            Preferences.Set("ShowEnvironmentOverlay", true);
                            ShowToast(LanguageResources.EnvironmentOverlayWillShowIfApplicable);
                            MessagingCenter.Send(new ShowHideEnvironmentMessage { ShowEnvironmentOverlay = true }, "ShowHideEnvironmentMessage");
                        }

                        // Rebuilds the version label so the overlay text appears or disappears on
                        // this page right away.
                        UpdateVersionNumber();
                    }
                    catch (Exception e)
                    {
                        Logger.LogException(e, nameof(ExecuteHideShowEnvironmentOverlayCommand), nameof(InfoPageViewModel));
                    }
                    finally
                    {
                        CanNavigate = true;
                    }
                    // Clearing both fields makes the next tap start a new run through the lastTap
                    // == null branch.
                    numberOfTaps = 0;
                    lastTap = null;
                }
                else
                {
                    numberOfTaps++;
                    lastTap = DateTime.Now;
                }
            }
            else
            {
                numberOfTaps = 1;
                lastTap = DateTime.Now;
            }
        }
        #endregion
    }
}
