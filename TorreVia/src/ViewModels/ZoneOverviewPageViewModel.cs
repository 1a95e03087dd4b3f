/*
 * Runs one zone's screen. A zone arrives through navigation parameters, and UpdateDisplay turns
 * its current mode into the shown set point, subtitle, flags and background colour. Commands let
 * the user step, type or pick a set point, apply an override, open schedules and settings, or
 * toggle the key lock. Each change edits the site's zone list in the Akavache cache, reassigns
 * SelectedZone and redraws, then starts the API call with Task.Factory.StartNew. Server refreshes
 * and overrides share one CancellationTokenSource, so starting one cancels the other's pending
 * result, while commands that navigate or save check the CanNavigate flag so that only one of them
 * runs at a time.
 */
using Prism.Services;
using System.Linq;
using System;
using System.Threading.Tasks;
using TorreVia.Model;
using System.Collections.ObjectModel;
using Prism.Navigation;
using TorreVia.Common.DependancyService;
using System.Collections.Generic;
using System.Timers;
using FFImageLoading.Helpers.Exif;
using TorreVia.Common.Constants;
using System.Reactive.Linq;
using TorreVia.Interfaces;
using TorreVia.Resx;
using Xamarin.Forms;
using System.Threading;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Services;
using MobileControls.Common.DependancyService;
using MobileControls.Common.Utils;
using System.Windows.Input;
using Prism.Commands;
using Acr.UserDialogs;
using Syncfusion.SfPullToRefresh.XForms;
using Akavache;

namespace TorreVia.ViewModels
{
    /// <summary>
    /// View model for one zone's overview screen. It keeps the zone's eco or comfort set
    /// temperature, overrides and key lock in step between the screen, the local Akavache cache
    /// under "Zones{SiteId}" and the server. The cache and the screen are updated first. The API
    /// call then runs in a background task.
    /// </summary>
    public class ZoneOverviewPageViewModel : BaseViewModel
    {
        /// <summary>
        /// One-shot debounce for the plus and minus buttons. Every tap restarts the 1 s countdown,
        /// so a burst of taps sends only one update, 1 s after the last tap.
        /// </summary>
        private readonly System.Timers.Timer setTemperatureTimer = new System.Timers.Timer(1000);
        /// <summary>
        /// One-shot timer that checks typed digits after a pause. The pause is 1 s, or 5 s when
        /// accessibility is on, so a screen-reader user has time to enter the second digit.
        /// </summary>
        private readonly System.Timers.Timer inputTemperatureTimer = new System.Timers.Timer(1000);
        private readonly IApiService _apiService;
        private int _applianceListHeight;
        private short _selectedTemperatureValue;
        private ObservableCollection<DirectAppliance> _appliances;
        private int _currentModeTemp;
        private bool _displayModeImage, _displayOverrideDetails, _displayScheduleDetails, _inComfortMode, _inEcoMode, _inEditTempMode, _lockToggleValue;
        private string _nextModeChangeString;
        private string _pageTitle, _pageSubtitle;
        /// <summary>
        /// All three colours start at the same neutral value that
        /// UpdateBackgroundColourBasedOnTempIndex uses outside eco and comfort. The page therefore
        /// shows that colour until the first UpdateDisplay callback runs on the main thread.
        /// </summary>
        private Color _backgroundColor = Color.FromHex("#FF2F3F51"),
            _endColor = Color.FromHex("#FF2F3F51"), _startColor = Color.FromHex("#FF2F3F51");
        private DirectAppliance _selectedAppliance;
        private List<int> _temperatureList = new List<int>();
        /// <summary>
        /// Position of the shown set point in _temperatureList. Because the list starts at 7 and
        /// goes up by one, temperature t sits at index t − 7. For example, 21 is at index 14, 7 is
        /// at index 0 and 30 is at index 23.
        /// </summary>
        private int _selectedTemperatureIndex;
        private DirectZone _selectedZone;
        private string _untilNextModeChangeString;
        /// <summary>
        /// Token for the newest background server task. CancelRunningTaskAndCreateNewToken replaces
        /// it, so older tasks see their token cancelled.
        /// </summary>
        private CancellationToken token;
        /// <summary>
        /// Text edited by the keypad. It holds at most two digits, or the "__" placeholder after a
        /// delete or a failed check. UpdateDisplay and each plus or minus step set it to the shown
        /// set point, so a new edit starts from the current value.
        /// </summary>
        private string _tempTemperature;
        /// <summary>
        /// Owner of token. Each replacement in CancelRunningTaskAndCreateNewToken leaves the old
        /// source cancelled, and Destroy cancels whichever source is current when the page is torn
        /// down.
        /// </summary>
        private CancellationTokenSource tokenSource;

        /// <summary>
        /// Wires every command to its handler, sets up both one-shot timers and creates the first
        /// cancellation token. No zone is read here. SelectedZone stays null until Initialize or
        /// OnNavigatedTo receives a selectedZone parameter, and most handlers read it without a
        /// null check.
        /// </summary>
        public ZoneOverviewPageViewModel(INavigationService navigationService, IApiService apiService)
            : base(navigationService)
        {
            _apiService = apiService;
            BackCommand = new Command(ExecuteBackCommand);
            RefreshZoneCommand = new Command(ExecuteRefreshZoneCommand);
            EnterEditTempModeCommand = new Command(ExecuteEnterEditModeCommand);
            TemperatureChangedCommand = new Command(ExecuteTemperatureChangedCommand);
            // The view passes the text to speak as the command parameter.
            // ExecuteSetTemperatureCommand also calls this command with CurrentModeTemp as a
            // string, so both paths add the same Selected suffix.
            SpeakTemperatureCommand = new Command<string>((string temp) =>
                ExecuteSpeakTemperatureCommand(temp));
            OpenOverridePopupCommand = new Command(ExecuteOpenOverridePopupCommand);
            // The confirm action and the debounce timer both end in ExecuteSetTemperatureCommand.
            // This command wraps it in an async lambda because that method returns a Task.
            SetTemperatureCommand = new Command(async () => await ExecuteSetTemperatureCommand());
            ZoneSettingsCommand = new Command(ExecuteZoneSettingsCommand);
            ChangeScheduleCommand = new Command(ExecuteChangeScheduleCommand);
            OpenApplianceSettingsCommand = new Command(ExecuteOpenApplianceSettingsCommand);
            OpenCurrentScheduleCommand = new Command(ExecuteOpenCurrentScheduleCommand);
            OpenOverridePopupFromCurrentOverrideCommand = new Command(ExecuteOpenOverridePopupFromCurrentOverrideCommand);
            ToggleLockCommand = new Command(ExecuteToggleLockCommand);
            IncreaseTemperatureCommand = new Command(ExecuteIncreaseTemperatureCommand);
            DecreaseTemperatureCommand = new Command(ExecuteDecreaseTemperatureCommand);
            setTemperatureTimer.Elapsed += SetTemperatureTimer_Elapsed;
            // One-shot, so each restart fires only once.
            setTemperatureTimer.AutoReset = false;
            TemperatureInputCommand = new Command(ExecuteSetTemperatureInputCommand);
            // The view passes each digit key's value as an int. One handler serves all ten keys
            // and appends the digit to TempTemperature.
            NumberInputCommand = new Command<int>((int value) => ExecuteNumberInputCommand(value));
            NumberDeleteCommand = new Command(ExecuteNumberDeleteCommand);
            inputTemperatureTimer.AutoReset = false;
            // IsAccessbilityEnabled is read only once, here. The 5 s interval applies only if
            // accessibility was on when the page was built, and switching it on later leaves the 1
            // s interval in place.
            if (IsAccessbilityEnabled)
            {
                inputTemperatureTimer.Interval = 5000;
            }                
            inputTemperatureTimer.Elapsed += InputTemperatureTimer_Elapsed;
            LearnMoreCommand = new Command(ExecuteLearnMoreCommand);

            // Selectable set points run from 7 to 30 inclusive, which gives 24 entries. The index
            // into this list is also used as the colour index. The 7 and 30 written out elsewhere
            // in this class must match these bounds.
            for (int index = 7; index <= 30; index++)
            {
                _temperatureList.Add(index);
            }
            // Gives Destroy, RefreshZoneFromServer and ApplyZoneOverride a live source to cancel,
            // even before any background task has started.
            tokenSource = new CancellationTokenSource();
            token = tokenSource.Token;
        }

        /// <summary>
        /// Runs 1 s after the last plus or minus tap. System.Timers.Timer raises Elapsed on a
        /// thread-pool thread when no SynchronizingObject is set. The save then stores
        /// CurrentModeTemp as it stands at that moment, so it covers all the steps of a burst at
        /// once.
        /// </summary>
        private async void SetTemperatureTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            await ExecuteSetTemperatureCommand();           
        }

        /// <summary>
        /// Raised on a thread-pool thread once typing pauses, so the check is posted to the main
        /// thread. An out-of-range or non-numeric entry is reset to the "__" placeholder and the
        /// user gets a toast. A valid entry is left for TemperatureInputCommand to apply.
        /// </summary>
        private void InputTemperatureTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (short.TryParse(TempTemperature, out short test))
                {
                    // For example, "5" or "35" is reset to "__" and the range toast is shown,
                    // while "21" is left in place for the confirm action to apply.
                    if (test < 7 || test > 30)
                    {
                        TempTemperature = "__";
                        DependencyService.Get<MobileControls.Common.DependancyService.IToast>().ShowToast(String.Format(Resx.LanguageResources.TemperatureRangeMessage, 7, 30), 
                            MobileControls.Common.ToastDuration.Short, "#4A5AED", MobileControls.Common.ToastLocation.Bottom);
                    }
                }
                else
                {
                    // Non-numeric text, such as the "__" placeholder, an empty field or a null
                    // value, gets the same reset and toast as an out-of-range number.
                    TempTemperature = "__";
                    DependencyService.Get<MobileControls.Common.DependancyService.IToast>().ShowToast(String.Format(Resx.LanguageResources.TemperatureRangeMessage, 7, 30),
                        MobileControls.Common.ToastDuration.Short, "#4A5AED", MobileControls.Common.ToastLocation.Bottom);
                }
            });
        }

        public ICommand TemperatureChangedCommand { get; set; }
        public ICommand OpenOverridePopupCommand { get; set; }
        public ICommand OpenOverridePopupFromCurrentOverrideCommand { get; set; }
        public ICommand SetTemperatureCommand { get; set; }
        public ICommand TemperatureInputCommand { get; set; }
        public ICommand NumberInputCommand { get; set; }
        public ICommand NumberDeleteCommand { get; set; }
        public ICommand IncreaseTemperatureCommand { get; set; }
        public ICommand DecreaseTemperatureCommand { get; set; }
        public ICommand ChangeScheduleCommand { get; set; }
        public ICommand OpenApplianceSettingsCommand { get; set; }
        public ICommand OpenCurrentScheduleCommand { get; set; }
        public ICommand SpeakTemperatureCommand { get; set; }
        public ICommand ToggleLockCommand { get; set; }

        /// <summary>
        /// Reassigned after every cache write and server refresh. The setter only stores the value
        /// and raises change notification. The derived display properties change only when
        /// UpdateDisplay runs afterwards.
        /// </summary>
        public DirectZone SelectedZone
        {
            get
            {
                return _selectedZone;
            }
            set
            {
                if (Equals(_selectedZone, value)) return;
                SetProperty(ref _selectedZone, value);
            }
        }

        /// <summary>
        /// Short copy of the committed set point. UpdateDisplay and typed entry write it, but plus
        /// and minus steps change only CurrentModeTemp, so the two can differ until the next
        /// redraw.
        /// </summary>
        public short SelectedTemperatureValue
        {
            get
            {
                return _selectedTemperatureValue;
            }
            set
            {
                if (_selectedTemperatureValue == value) return;
                SetProperty(ref _selectedTemperatureValue, value);
            }
        }

        /// <summary>
        /// Height for each on-screen keypad button. The screen height in device-independent units,
        /// less 225 for the rest of the layout, is split over 6 rows. The result is capped at 75 on
        /// tall screens. For example, 640 gives 640/225 ≈ 2.84, which is below 3, so the height is
        /// (640−225)/6 ≈ 69. 800 gives ≈ 3.56, so 75 is used. The switch happens at 675, where both
        /// branches give 75.
        /// </summary>
        public int KeyboardButtonHeight 
        {
            get
            {
                var heightDP = DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density;
                var actualButtonHeight = (heightDP - 225) / 6;

                if((heightDP / 225) < 3)
                {
                    return (int)actualButtonHeight;
                }
                else
                {
                    return 75;
                }                
            }
        }

        /// <summary>
        /// Replacing the whole collection is what updates ApplianceListHeight. Adding to or
        /// removing from the current collection leaves the height at its old value. UpdateDisplay
        /// and RefreshAppliancesFromCache both assign a new collection.
        /// </summary>
        public ObservableCollection<DirectAppliance> Appliances
        {
            get
            {
                return _appliances;
            }
            set
            {
                if (Equals(Appliances, value)) return;
                SetProperty(ref _appliances, value);
                if (value != null)
                {
                    // Each appliance row is 68 units high. For example, 3 appliances give a list
                    // height of 204.
                    ApplianceListHeight = value.Count * 68;
                }
                else
                {
                    ApplianceListHeight = 0;
                }
            }
        }

        /// <summary>
        /// Set just before the appliance settings page opens. It is cleared to null each time a
        /// selectedZone parameter arrives, so a return to this page does not keep an old selection.
        /// </summary>
        public DirectAppliance SelectedAppliance
        {
            get
            {
                return _selectedAppliance;
            }
            set
            {
                if (Equals(_selectedAppliance, value)) return;
                SetProperty(ref _selectedAppliance, value);
            }
        }

        /// <summary>
        /// FirstOrDefault returns 0 for a value that is not in the list, and IndexOf(0) then gives
        /// −1. For this reason, every caller in this class clamps or checks the value before it
        /// looks up this index.
        /// </summary>
        public int SelectedTemperatureIndex
        {
            get
            {
                return _selectedTemperatureIndex;
            }
            set
            {
                if (_selectedTemperatureIndex == value) return;
                SetProperty(ref _selectedTemperatureIndex, value);
            }
        }

        public string TempTemperature
        {
            get
            {
                return _tempTemperature;
            }
            set
            {
                if (string.Equals(_tempTemperature, value, StringComparison.Ordinal)) return;
                SetProperty(ref _tempTemperature, value);
            }
        }

        /// <summary>
        /// Bound to the lock switch. The only write here flips it back when saving the lock throws
        /// before the background call starts.
        /// </summary>
        public bool LockToggleValue
        {
            get
            {
                return _lockToggleValue;
            }
            set
            {
                if (_lockToggleValue == value) return;
                SetProperty(ref _lockToggleValue, value);
            }
        }

        public ICommand RefreshZoneCommand { get; set; }
        public ICommand LearnMoreCommand { get; set; }
        public ICommand BackCommand { get; set; }
        public ICommand EnterEditTempModeCommand { get; set; }
        public ICommand ZoneSettingsCommand { get; set; }

        /// <summary>
        /// Solid page colour. In eco and comfort it is an entry of Constants.TemperatureColourList
        /// chosen by temperature index, and in every other mode it is the neutral default.
        /// </summary>
        public Color BackgroundColor
        {
            get
            {
                return _backgroundColor;
            }
            set
            {
                if (_backgroundColor == value) return;
                SetProperty(ref _backgroundColor, value);
            }
        }

        /// <summary>
        /// StartColor and EndColor form a gradient pair. UpdateBackgroundColourBasedOnTempIndex
        /// switches both of them together between two fixed pairs, one for eco and comfort and one
        /// for every other mode.
        /// </summary>
        public Color StartColor
        {
            get
            {
                return _startColor;
            }
            set
            {
                if (_startColor == value) return;
                SetProperty(ref _startColor, value);
            }
        }

        /// <summary>
        /// Localized screen-reader phrase exposed for binding. DoVoiceOver uses the same resource
        /// when it announces a refreshed zone.
        /// </summary>
        public string CurrentlyInText
        {
            get
            {
                return Resx.ScreenReaderLanguageResources.CurrentlyIn;
            }
        }

        /// <summary>
        /// Spoken text made of two localized strings joined by one space. It is rebuilt on every
        /// read, so it follows a change of UI language.
        /// </summary>
        public string KeyLockAudio
        {
            get
            {
                return $"{LanguageResources.ActivateKeyLock} {Resx.LanguageResources.OnAllHeatersInTheZone}";
            }
        }

        public Color EndColor
        {
            get
            {
                return _endColor;
            }
            set
            {
                if (_endColor == value) return;
                SetProperty(ref _endColor, value);
            }
        }

        public List<int> TemperatureList
        {
            get
            {
                return _temperatureList;
            }
            set
            {
                if (Equals(TemperatureList, value)) return;
                SetProperty(ref _temperatureList, value);
            }
        }

        /// <summary>
        /// True while the keypad is shown. It decides which path plus and minus take, whether the
        /// wheel tints the background, what Back does, and which title UpdateDisplay sets.
        /// </summary>
        public bool InEditTempMode
        {
            get
            {
                return _inEditTempMode;
            }
            set
            {
                if (_inEditTempMode == value) return;
                SetProperty(ref _inEditTempMode, value);
            }
        }

        /// <summary>
        /// True for away and off modes, both in Program periods and in overrides. In those modes
        /// the page shows a mode picture instead of the number.
        /// </summary>
        public bool DisplayModeImage
        {
            get
            {
                return _displayModeImage;
            }
            set
            {
                if (_displayModeImage == value) return;

                SetProperty(ref _displayModeImage, value);
            }
        }

        /// <summary>
        /// Set only when the current mode is Program, whatever the schedule's current period is.
        /// </summary>
        public bool DisplayScheduleDetails
        {
            get
            {
                return _displayScheduleDetails;
            }
            set
            {
                if (_displayScheduleDetails == value) return;
                SetProperty(ref _displayScheduleDetails, value);
            }
        }

        /// <summary>
        /// Written by UpdateDisplay, and also directly by ApplyZoneOverride right after its cache
        /// write. UpdateDisplay's main-thread callback then assigns it again from the same zone
        /// data.
        /// </summary>
        public bool DisplayOverrideDetails
        {
            get
            {
                return _displayOverrideDetails;
            }
            set
            {
                if (_displayOverrideDetails == value) return;
                SetProperty(ref _displayOverrideDetails, value);
            }
        }

        public string PageSubtitle
        {
            get
            {
                return _pageSubtitle;
            }
            set
            {
                if (string.Equals(_pageSubtitle, value, StringComparison.Ordinal)) return;
                SetProperty(ref _pageSubtitle, value);
            }
        }

        /// <summary>
        /// Either the zone name or the edit-mode heading. Initialize, Back, EnterEditMode and each
        /// UpdateDisplay callback write it, and the callback chooses by reading InEditTempMode at
        /// the moment it runs.
        /// </summary>
        public string PageTitle
        {
            get
            {
                return _pageTitle;
            }
            set
            {
                if (string.Equals(_pageTitle, value, StringComparison.Ordinal)) return;
                SetProperty(ref _pageTitle, value);
            }
        }

        /// <summary>
        /// Next-period text from the zone setting, or the localized Continuous text for a permanent
        /// override. DoVoiceOver parses it as a date to build the spoken end time.
        /// </summary>
        public string NextModeChangeString
        {
            get
            {
                return _nextModeChangeString;
            }
            set
            {
                if (string.Equals(_nextModeChangeString, value, StringComparison.Ordinal)) return;
                SetProperty(ref _nextModeChangeString, value);
            }
        }

        /// <summary>
        /// The Until resource, a space and NextModeChangeString. For a permanent override it is
        /// replaced by Continuous alone, with no prefix.
        /// </summary>
        public string UntilNextModeChangeString
        {
            get
            {
                return _untilNextModeChangeString;
            }
            set
            {
                if (string.Equals(_untilNextModeChangeString, value, StringComparison.Ordinal)) return;
                SetProperty(ref _untilNextModeChangeString, value);
            }
        }

        /// <summary>
        /// Written only by the Appliances setter, as the appliance count times 68, or 0 for a null
        /// collection.
        /// </summary>
        public int ApplianceListHeight
        {
            get
            {
                return _applianceListHeight;
            }
            set
            {
                if (_applianceListHeight == value) return;
                SetProperty(ref _applianceListHeight, value);
            }
        }

        /// <summary>
        /// At most one of InEcoMode and InComfortMode is true, because UpdateDisplay sets both on
        /// each pass and no branch sets both. Together they choose which set point is saved and
        /// whether the temperature colour list is used.
        /// </summary>
        public bool InEcoMode
        {
            get
            {
                return _inEcoMode;
            }
            set
            {
                if (_inEcoMode == value) return;
                SetProperty(ref _inEcoMode, value);
            }
        }

        public bool InComfortMode
        {
            get
            {
                return _inComfortMode;
            }
            set
            {
                if (_inComfortMode == value) return;
                SetProperty(ref _inComfortMode, value);
            }
        }

        /// <summary>
        /// Set point of the active mode as shown. UpdateDisplay clamps it to 7 to 30. Plus and
        /// minus change it with ++ and --, which read and write it through this property, so each
        /// step raises change notification.
        /// </summary>
        public int CurrentModeTemp
        {
            get
            {
                return _currentModeTemp;
            }
            set
            {
                if (_currentModeTemp == value) return;
                SetProperty(ref _currentModeTemp, value);
            }
        }               

        /// <summary>
        /// First entry to the page. The passed zone is shown at once from the navigation data. A
        /// server refresh then runs in the background and replaces it when the response arrives.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            try
            {
                // Without this key nothing is loaded. The page then keeps its constructor
                // defaults, and IsRefreshing is still cleared below.
                if (parameters.ContainsKey("selectedZone"))
                {
                    SelectedAppliance = null;
                    SelectedZone = parameters.GetValue<DirectZone>("selectedZone");
                    // ZoneName is read before any null check. A null zone value throws here, the
                    // exception is only logged, and no refresh starts.
                    PageTitle = SelectedZone.ZoneName;
                    Logger.CurrentSelectedZoneId = SelectedZone?.Id.ToString();
                    UpdateDisplay();
                    // Returns at once, because the server call runs on a pool thread. The response
                    // later replaces SelectedZone on the main thread and runs UpdateDisplay again
                    // with voice-over.
                    RefreshZoneFromServer();
                }
            }
            catch (Exception exception)
            {
                Logger.LogException(exception);
            }
            finally
            {
                // Cleared on every path. The background refresh started above never sets
                // IsRefreshing, so the flag does not wait for the server.
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Runs on first arrival and on every return to the page. Prism calls Initialize first, so
        /// on first arrival the zone is drawn twice but fetched from the server only once. The
        /// other keys carry results from pages opened here.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                if (parameters.ContainsKey("selectedZone"))
                {
                    SelectedAppliance = null;
                    SelectedZone = parameters.GetValue<DirectZone>("selectedZone");
                    UpdateDisplay();
                }
                // Result returned from DialogOverride. The override is applied only when the popup
                // was opened with the mode preselected.
                if (parameters.ContainsKey("overridePopupResult"))
                {
                    var overridePopupResult = parameters.GetValue<OverridePopupResult>("overridePopupResult");
                    if (overridePopupResult.OverridePopupMode == OverridePopupMode.ZoneOverrrideModePreselected)
                    {
                        // Applies the popup's chosen mode together with its end time, if any.
                        // ApplyZoneOverride then writes the cache, redraws and starts the API
                        // call.
                        await ApplyZoneOverride(overridePopupResult.Mode, overridePopupResult.OverrideDateTo);
                    }
                }
                // Other pages write their changes to the cache, so on return the zone or its
                // appliances are reloaded from there rather than from the server.
                if (parameters.ContainsKey("returningFromSchedulePeriods") &&
                    parameters.GetValue<bool>("returningFromSchedulePeriods") == true)
                {
                    await RefreshZoneFromCache();
                }
                if (parameters.ContainsKey("refreshAppliances") &&
                    parameters.GetValue<bool>("refreshAppliances") == true)
                {
                    await RefreshAppliancesFromCache();
                }
            }
            catch (Exception exception)
            {
                // The main-thread post and the finally block both clear IsRefreshing. The flag
                // therefore ends up false whether or not this async void method is still on the
                // main thread after an await.
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsRefreshing = false;
                });
                Logger.LogException(exception);
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Cancels any background server task so that a late response does not update a page that
        /// has been torn down.
        /// </summary>
        public override void Destroy()
        {
            try
            {
                tokenSource?.Cancel();
            }
            catch (Exception exception)
            {
                Logger.LogEvent($"Could not cancel token source. {exception.Message}");
            }
            base.Destroy();
        }
        /// <summary>
        /// Refresh handler. IsRefreshing is set and then cleared by finally straight away, because
        /// RefreshZoneFromServer only queues the task. Only an exception thrown before the task is
        /// queued reaches the catch block.
        /// </summary>
        public void ExecuteRefreshZoneCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the refresh zone button. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}.");

            try
            {
                IsRefreshing = true;
                RefreshZoneFromServer();
            }
            catch (Exception exception)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsRefreshing = false;
                });
                Logger.LogException(exception);
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Each time the app resumes while this page is live, any pending background task is
        /// cancelled and the zone is fetched again. Only errors thrown before the task is queued
        /// reach HandleError here, because the task handles its own errors.
        /// </summary>
        public override void OnResume()
        {
            Logger.LogEvent($"Executing {nameof(OnResume)}. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}.");

            base.OnResume();

            try
            {
                RefreshZoneFromServer();
            }
            catch (Exception exception)
            {
                HandleError(exception);
            }
        }

        /// <summary>
        /// The CanNavigate flag blocks a second tap while a navigation or call is still in
        /// progress. It is always restored in finally.
        /// </summary>
        private async void ExecuteOpenOverridePopupCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The view passes the button number as a string. "1" applies the timer mode
                    // directly with no popup. "2" to "5" open the override popup with eco,
                    // comfort, away or shutdown preselected. Any other value throws and is only
                    // logged.
                    string button = (string)obj;

                    // Timer mode is applied straight away with overrideEndDate left null, and
                    // CanNavigate stays false until the cache write and redraw have finished.
                    if (button == "1")
                    {
                        Logger.LogEvent(
                            $"User has selected the {ApplianceMode.Timer} button. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone.Id}.");
                        await ApplyZoneOverride(ApplianceMode.Timer);
                    }
                    else
                    {
                        OverrideMode overrideMode;
                        switch (button)
                        {
                            case "2":
                                Logger.LogEvent(
                                    $"User has selected the {OverrideMode.Eco} button. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone.Id}.");
                                overrideMode = OverrideMode.Eco;
                                break;
                            case "3":
                                Logger.LogEvent(
                                    $"User has selected the {OverrideMode.Comfort} button. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone.Id}.");
                                overrideMode = OverrideMode.Comfort;
                                break;
                            case "4":
                                Logger.LogEvent(
                                    $"User has selected the {OverrideMode.Away} button. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone.Id}.");
                                overrideMode = OverrideMode.Away;
                                break;
                            case "5":
                                Logger.LogEvent(
                                    $"User has selected the {OverrideMode.Shutdown} button. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone.Id}.");
                                overrideMode = OverrideMode.Shutdown;
                                break;
                            default:
                                throw new ResultOutOfRangeException(
                                    $"Invalid button selected: {button}. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone.Id}.");
                        }

                        // OnNavigatedTo applies an overridePopupResult only when its popup mode is
                        // this preselected mode. A popup opened this way therefore leads to
                        // ApplyZoneOverride when it returns.
                        var param = new NavigationParameters
                        {
                            { "overrideMode", overrideMode },
                            { "zoneId", SelectedZone.Id },
                            { "overridePopupMode", OverridePopupMode.ZoneOverrrideModePreselected  },
                            { "currentZoneSetting", SelectedZone.DirectZoneSetting },
                        };

                        // CanNavigate stays false until NavigateAsync completes, so a second tap
                        // during the popup transition is ignored.
                        await NavigationService.NavigateAsync("DialogOverride", param);
                    }
                }
                catch (Exception exception)
                {
                    Logger.LogException(exception);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Opens the override popup on the kind of override currently active. Timer, permanent and
        /// boost variants of one kind all map to the same popup mode. A mode not listed here leaves
        /// the default, eco.
        /// </summary>
        private async void ExecuteOpenOverridePopupFromCurrentOverrideCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // A null DirectZoneSetting throws here. The exception is only logged and no
                    // popup opens.
                    short mode = SelectedZone.DirectZoneSetting.CurrentMode;
                    OverrideMode modeToOverrideTo = OverrideMode.Eco;

                    switch (mode)
                    {
                        case (short)ApplianceMode.EcoPermanentOverride:
                        case (short)ApplianceMode.EcoTimerOverride:
                        case (short)ApplianceMode.EcoPermanentBoost:
                            Logger.LogEvent(
                            $"User has selected the current override option.  Opening override popup in {OverrideMode.Eco.ToString().ToLower()} mode. Zone Id: {SelectedZone?.Id}. Site Id: {SelectedZone?.SiteId}.");
                            modeToOverrideTo = OverrideMode.Eco;
                            break;
                        case (short)ApplianceMode.ComfortPermanentOverride:
                        case (short)ApplianceMode.ComfortTimerOverride:
                        case (short)ApplianceMode.ComfortPermanentBoost:
                            Logger.LogEvent(
                            $"User has selected the current override option.  Opening override popup in {OverrideMode.Comfort.ToString().ToLower()} mode. Zone Id: {SelectedZone?.Id}. Site Id: {SelectedZone?.SiteId}.");
                            modeToOverrideTo = OverrideMode.Comfort;
                            break;
                        case (short)ApplianceMode.AwayPermanentOverride:
                        case (short)ApplianceMode.AwayTimerOverride:
                        case (short)ApplianceMode.AwayPermanentBoost:
                            Logger.LogEvent(
                            $"User has selected the current override option.  Opening override popup in {OverrideMode.Away.ToString().ToLower()} mode. Zone Id: {SelectedZone?.Id}. Site Id: {SelectedZone?.SiteId}.");
                            modeToOverrideTo = OverrideMode.Away;
                            break;
                        case (short)ApplianceMode.ShutdownPermanentOverride:
                        case (short)ApplianceMode.ShutdownTimerOverride:
                        case (short)ApplianceMode.ShutdownPermanentBoost:
                            Logger.LogEvent(
                            $"User has selected the current override option.  Opening override popup in {OverrideMode.Shutdown.ToString().ToLower()} mode. Zone Id: {SelectedZone?.Id}. Site Id: {SelectedZone?.SiteId}.");
                            modeToOverrideTo = OverrideMode.Shutdown;
                            break;
                    }

                    var param = new NavigationParameters
                        {
                            { "overrideMode", modeToOverrideTo },
                            { "zoneId", SelectedZone.Id },
                            { "overridePopupMode", OverridePopupMode.ZoneOverrrideModePreselected  },
                            { "currentZoneSetting", SelectedZone.DirectZoneSetting },
                        };

                    await NavigationService.NavigateAsync("DialogOverride", param);
                }
                catch (Exception exception)
                {
                    Logger.LogException(exception);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Once the temperature is typed
        /// </summary>
        private async void ExecuteSetTemperatureInputCommand()
        {
            try
            {
                // short.Parse throws on "__", on empty text and on non-numeric text. A confirm
                // with no valid entry is then only logged, and nothing is saved or redrawn.
                var newTemp = short.Parse(TempTemperature);
                if (newTemp >= TemperatureList[0] &&             // between min and max
                    newTemp <= TemperatureList.Last())
                {
                    SelectedTemperatureValue = newTemp;
                    CurrentModeTemp = SelectedTemperatureValue;
                    InEditTempMode = false;  // leave edit mode
                    await ExecuteSetTemperatureCommand();
                }
                else
                {
                    // Out-of-range values are clamped to the nearest end and saved. For example,
                    // 35 saves 30 and 5 saves 7. At most one of the two branches below can run.
                    if (newTemp < TemperatureList[0])
                    {
                        SelectedTemperatureValue = (short)TemperatureList[0];
                        CurrentModeTemp = SelectedTemperatureValue;
                        InEditTempMode = false;  // leave edit mode
                        await ExecuteSetTemperatureCommand();
                    }
                    if (newTemp > TemperatureList.Last())
                    {
                        SelectedTemperatureValue = (short)TemperatureList.Last();
                        CurrentModeTemp = SelectedTemperatureValue;
                        InEditTempMode = false;  // leave edit mode
                        await ExecuteSetTemperatureCommand();
                    }
                }
                // After the clamps above, SelectedTemperatureValue lies in the list, so this index
                // is valid. It is set even when ExecuteSetTemperatureCommand returned early
                // because CanNavigate was false.
                SelectedTemperatureIndex = TemperatureList.IndexOf(
                   TemperatureList.FirstOrDefault(x => x == SelectedTemperatureValue));
                // The colour uses InEcoMode and InComfortMode as they stand now. The redraw queued
                // by the save may run later and reset all of these values from the cache.
                UpdateBackgroundColourBasedOnTempIndex(SelectedTemperatureIndex);
            }
            catch (Exception exception)
            {
                Logger.LogException(exception);
            }
        }

        /// <summary>
        /// Appends one typed digit. After two digits, or when the field shows the "__" placeholder,
        /// the next digit starts a new entry. For example, 2 then 1 gives "21", and a further 5
        /// gives "5". Each digit restarts the validation timer.
        /// </summary>
        private void ExecuteNumberInputCommand(int value)
        {
            try
            {
                // Together with AutoReset set to false, Start begins the countdown after which
                // InputTemperatureTimer_Elapsed checks the entry.
                inputTemperatureTimer.Start();
                if (TempTemperature.Length < 2 && TempTemperature != "__") //not use & allow more than 2 digits if didnt validate correctly
                {
                    TempTemperature += value.ToString();
                }
                else
                {
                    TempTemperature = value.ToString();
                }

                // set button on view if value is valid
                if (short.TryParse(TempTemperature, out short test))
                {
                    // TemperatureList holds ints and test is a short, so Contains and the lambda
                    // below compare after widening to int. For example, "21" matches and gives
                    // index 14.
                    if (TemperatureList.Contains(test))
                    {
                        SelectedTemperatureIndex = TemperatureList.IndexOf(
                            TemperatureList.FirstOrDefault(x => x == test));
                        UpdateBackgroundColourBasedOnTempIndex(SelectedTemperatureIndex);
                    }
                    else
                    {
                        // An out-of-range partial entry still tints the screen with the colour of
                        // the nearest end of the list.
                        if (test < 7)
                        {
                            UpdateBackgroundColourBasedOnTempIndex(0);
                        }
                        if (test > 30)
                        {
                            UpdateBackgroundColourBasedOnTempIndex(Constants.TemperatureColourList.Count - 1);
                        }               
                    }
                    // Every parsed entry is spoken, partial ones such as "2" included. The
                    // announcement is sent whether or not accessibility is enabled.
                    ExecuteSpeakTemperatureCommand(TempTemperature.ToString());
                }

            }
            catch (Exception exception)
            {
                Logger.LogException(exception);
            }
        }

        /// <summary>
        /// Clears the whole entry rather than one digit. Because of the placeholder check in
        /// ExecuteNumberInputCommand, the next digit then starts a fresh entry.
        /// </summary>
        private void ExecuteNumberDeleteCommand()
        {
            TempTemperature = "__";
        }

        /// <summary>
        /// Applies an override optimistically. The cached zone's mode, and the end time if given,
        /// are written first and the display is refreshed with a voice-over. The server call then
        /// runs in the background. With no internet, nothing changes and a toast is shown.
        /// </summary>
        private async Task ApplyZoneOverride(ApplianceMode mode, DateTime? overrideEndDate = null)
        {
            try
            {
                Logger.LogEvent(
                    $"Executing {nameof(ApplyZoneOverride)}. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}. Mode: {mode}. {(overrideEndDate.HasValue ? $"Until: {overrideEndDate}." : string.Empty)}");
                if (Xamarin.Essentials.Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    // Cancels any pending server refresh so that its older zone data cannot
                    // overwrite this override on the screen.
                    CancelRunningTaskAndCreateNewToken();

                    // A failed or missing cache read becomes an empty list, so the zone is then
                    // not found and only the display and API steps run.
                    var zonesList = await Akavache.BlobCache.LocalMachine.GetObject<List<DirectZone>>(
                        $"Zones{SelectedZone.SiteId}").Catch(Observable.Return(new List<DirectZone>()));

                    if (zonesList != null)
                    {
                        var zoneToUpdate = zonesList.FirstOrDefault(x => x.Id == SelectedZone.Id);

                        if (zoneToUpdate != null)
                        {
                            if (zoneToUpdate.DirectZoneSetting != null)
                            {
                                // The mode is stored as its short value, the same form in which
                                // CurrentMode is compared everywhere in this class.
                                zoneToUpdate.DirectZoneSetting.CurrentMode = (short)mode;

                                if (overrideEndDate.HasValue)
                                {
                                    // The popup's end time is converted to UTC by way of the
                                    // site's time zone before it is cached. The API request below
                                    // sends the unconverted value.
                                    zoneToUpdate.DirectZoneSetting.OverrideDateTo = ((App)Xamarin.Forms.Application.Current).GetUtcDateTimeForSiteTimeZone(overrideEndDate.Value);
                                }
                            }

                            // The whole site list is written back under the same key. zoneToUpdate
                            // is an element of that list, so its changes are saved with it, and
                            // other zones in the list are written back as they were read.
                            await Akavache.BlobCache.LocalMachine.InsertObject(
                                $"Zones{SelectedZone.SiteId}",
                                zonesList);

                            var currentMode = zoneToUpdate.DirectZoneSetting.CurrentMode;

                            // Only DisplayOverrideDetails is set here. It becomes false for
                            // Program with a known period and true for any override mode, and
                            // UpdateDisplay below sets it again from the same zone.
                            switch (currentMode)
                            {
                                case (short)ApplianceMode.Program:

                                    var periodToBeDisplayed =
                                                zoneToUpdate.DirectZoneSetting.DirectSchedule?.CurrentPeriod;
                                    if (periodToBeDisplayed != null)
                                    {
                                        switch (periodToBeDisplayed.Mode)
                                        {
                                            case (short)ScheduleMode.Away:
                                                DisplayOverrideDetails = false;
                                                break;
                                            case (short)ScheduleMode.Eco:
                                                DisplayOverrideDetails = false;
                                                break;
                                            case (short)ScheduleMode.Comfort:
                                                DisplayOverrideDetails = false;
                                                break;
                                            case (short)ScheduleMode.Shutdown:
                                                DisplayOverrideDetails = false;
                                                break;
                                            default:
                                                break;
                                        }
                                    }

                                    break;
                                case (short)ApplianceMode.AwayTimerOverride:
                                case (short)ApplianceMode.AwayPermanentOverride:
                                case (short)ApplianceMode.AwayPermanentBoost:

                                    DisplayOverrideDetails = true;

                                    break;
                                case (short)ApplianceMode.ComfortTimerOverride:
                                case (short)ApplianceMode.ComfortPermanentOverride:
                                case (short)ApplianceMode.ComfortPermanentBoost:

                                    DisplayOverrideDetails = true;

                                    break;
                                case (short)ApplianceMode.EcoTimerOverride:
                                case (short)ApplianceMode.EcoPermanentOverride:
                                case (short)ApplianceMode.EcoPermanentBoost:

                                    DisplayOverrideDetails = true;

                                    break;
                                case (short)ApplianceMode.ShutdownTimerOverride:
                                case (short)ApplianceMode.ShutdownPermanentOverride:
                                case (short)ApplianceMode.ShutdownPermanentBoost:

                                    DisplayOverrideDetails = true;

                                    break;
                            }

                            // SelectedZone now points at the object from the cached list, so
                            // UpdateDisplay reads the mode that was just written.
                            SelectedZone = zoneToUpdate;
                        }
                    }

                    // update display
                    UpdateDisplay(true, true);

                    // update connection state of appliances to "connected"
                    var _ = Task.Factory.StartNew(async () =>
                    {
                        // StartNew with an async lambda returns a Task<Task>, and the discarded
                        // outer task finishes at the first await. The token passed to StartNew
                        // only stops the body from starting if it is already cancelled when the
                        // task is scheduled.
                        try
                        {
                            // The cancellation check comes after the API returns. If a newer task
                            // has replaced the token, the appliance connection state is not
                            // written and the cancellation is not reported as an error.
                            var capturedToken = token;

                            Logger.LogEvent(
                                 $"Calling API to apply zone override. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}. Mode: {mode}. {(overrideEndDate.HasValue ? $"Until: {overrideEndDate}." : string.Empty)}");
                            // SelectedZone is read when this line runs, not when the task was
                            // queued. The request therefore goes to whatever zone is selected at
                            // that moment.
                            var response = await _apiService.ApplyZoneOverride(new ZoneOverrideRequest()
                            {
                                SiteId = SelectedZone.SiteId,
                                ZoneId = SelectedZone.Id,
                                Mode = (short)mode,
                                OverrideDateTo = overrideEndDate,
                            });

                            Logger.LogEvent(
                                "Api returned successfully.");

                            capturedToken.ThrowIfCancellationRequested();

                            await UpdateConnectionStateOfAppliancesInCacheFromCommandResponse(response, true, SelectedZone.Id);
                        }
                        catch (Exception exception)
                        {
                            if (!(exception is OperationCanceledException))
                            {
                                HandleError(exception, "ApplyZoneOverride", null, siteIdToReturnTo: SelectedZone.SiteId);
                            }
                        }
                    }, token);
                }
                else
                {
                    DependencyService.Get<MobileControls.Common.DependancyService.IToast>().ShowToast(LanguageResources.NoInternetTitle,
                                MobileControls.Common.ToastDuration.Short, "#D7324F", MobileControls.Common.ToastLocation.Top);
                }
            }
            catch (Exception exception)
            {
                Logger.LogException(exception);
            }
        }

        /// <summary>
        /// Saves the shown temperature as the eco or comfort set point, depending on which mode is
        /// active. The value is written to the cache and the display first, and the API call runs
        /// in the background. When another guarded action holds CanNavigate, this call returns
        /// without saving. This also applies when the debounce timer fires.
        /// </summary>
        private async Task ExecuteSetTemperatureCommand()
        {
            Logger.LogEvent(
                $"User has pressed the set temperature button. Zone Id: {SelectedZone?.Id}. Site Id: {SelectedZone?.SiteId}.");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (Xamarin.Essentials.Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        // Same empty-list fallback as ApplyZoneOverride. If the read fails,
                        // nothing is cached or reassigned, but the redraw and API steps below
                        // still run.
                        var zonesList = await Akavache.BlobCache.LocalMachine.GetObject<List<DirectZone>>(
                           $"Zones{SelectedZone.SiteId}").Catch(Observable.Return(new List<DirectZone>()));

                        if (zonesList != null)
                        {
                            var zoneToUpdate = zonesList.FirstOrDefault(x => x.Id == SelectedZone.Id);

                            if (zoneToUpdate != null)
                            {
                                if (zoneToUpdate.DirectZoneSetting != null)
                                {
                                    if (InEcoMode)
                                    {
                                        // Only the set point of the active mode is changed. Away
                                        // and off modes change neither.
                                        zoneToUpdate.DirectZoneSetting.EcoTemp = (short)CurrentModeTemp;
                                    }
                                    else if (InComfortMode)
                                    {
                                        // CurrentModeTemp has already been clamped to 7 to 30 by
                                        // the plus, minus or typed-entry path, so the cast to
                                        // short cannot overflow.
                                        zoneToUpdate.DirectZoneSetting.ComfortTemp = (short)CurrentModeTemp;
                                    }                                    
                                }

                                // The list is written back even when DirectZoneSetting is null or
                                // neither mode is active, in which case the stored data is
                                // unchanged.
                                await Akavache.BlobCache.LocalMachine.InsertObject(
                                    $"Zones{SelectedZone.SiteId}",
                                    zonesList);

                                SelectedZone = zoneToUpdate;
                            }
                        }

                        // UpdateDisplay recomputes the shown value from the updated zone. In away
                        // or off mode no set point was stored, so a stepped value returns to 7.
                        UpdateDisplay();
                        if (IsAccessbilityEnabled)
                        {
                            // Spoken through the command so that the same Selected suffix is added
                            // as for keypad entries.
                            SpeakTemperatureCommand?.Execute(CurrentModeTemp.ToString());
                        }

                        // call api to update the temperature
                        var _ = Task.Factory.StartNew(async () =>
                        {
                            // This task is started without a token, so a later refresh or override
                            // does not cancel it.
                            try
                            {
                                // This branch choice is made again when the task runs, so it
                                // follows the mode at that moment. Away and off modes change neither.
                                if (InEcoMode)
                                {
                                    Logger.LogEvent(
                                        $"Calling API to update zone eco temperature. Mode: Eco. Zone Id: {SelectedZone?.Id}. Site Id: {SelectedZone?.SiteId}. New Temperature: {CurrentModeTemp}.");
                                    var response = await _apiService.UpdateZoneEcoTemperature(new UpdateZoneTempRequest()
                                    {
                                        SiteId = SelectedZone.SiteId,
                                        ZoneId = SelectedZone.Id,
                                        NewTemperature = (short)CurrentModeTemp
                                    });

                                    // update connection state of appliances to "connected"
                                    await UpdateConnectionStateOfAppliancesInCacheFromCommandResponse(response, true, SelectedZone.Id);
                                }
                                else if (InComfortMode)
                                {
                                    Logger.LogEvent(
                                        $"Calling API to update zone comfort temperature. Mode: Comfort. Zone Id: {SelectedZone?.Id}. Site Id: {SelectedZone?.SiteId}. New Temperature: {CurrentModeTemp}.");
                                    var response = await _apiService.UpdateZoneComfortTemperature(new UpdateZoneTempRequest()
                                    {
                                        SiteId = SelectedZone.SiteId,
                                        ZoneId = SelectedZone.Id,
                                        NewTemperature = (short)CurrentModeTemp
                                    });

                                    // update connection state of appliances to "connected"
                                    await UpdateConnectionStateOfAppliancesInCacheFromCommandResponse(response, true, SelectedZone.Id);
                                }
                            }
                            catch (Exception exception)
                            {
                                HandleError(exception, "ApplyZoneOverride", null, siteIdToReturnTo: SelectedZone.SiteId);
                            }
                        });
                    }
                    else
                    {
                        DependencyService.Get<MobileControls.Common.DependancyService.IToast>().ShowToast(LanguageResources.NoInternetTitle,
                            MobileControls.Common.ToastDuration.Short, "#D7324F", MobileControls.Common.ToastLocation.Top);
                    }
                }

                catch (Exception exception)
                {
                    Logger.LogException(exception);
                }
                finally
                {
                    // CanNavigate is restored once the cache write and redraw request are done. It
                    // does not wait for the background API call.
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// In edit mode, back leaves edit mode and restores the display without navigating. It
        /// clamps CurrentModeTemp to 7 to 30 so that the wheel index points at a real entry.
        /// </summary>
        private async void ExecuteBackCommand(object obj)
        {
            /*
             NOTE: This function is called by:
                1. The physical back button on Android
                2. The back button in the top left of the app frame 
             */

            Logger.LogEvent($"User has pressed the back button. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}.");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (InEditTempMode)
                    {
                        // Restores the zone name that EnterEditMode replaced with the edit
                        // heading.
                        PageTitle = SelectedZone.ZoneName;
                        InEditTempMode = false;
                        if (CurrentModeTemp < TemperatureList[0])
                        {
                            CurrentModeTemp = TemperatureList[0];
                        }
                        if (CurrentModeTemp > TemperatureList[TemperatureList.Count - 1])
                        {
                            CurrentModeTemp = TemperatureList[TemperatureList.Count - 1];
                        }
                        SelectedTemperatureIndex = TemperatureList.IndexOf(
                            TemperatureList.FirstOrDefault(x => x == CurrentModeTemp));
                        // Redraws from SelectedZone. Any typed but unconfirmed value is dropped,
                        // because the callback resets TempTemperature and CurrentModeTemp from the
                        // zone.
                        UpdateDisplay();
                        DependencyService.Get<IKeyboardHelper>().HideKeyboard();
                    }
                    else
                    {
                        // Clears the logger's current zone that Initialize set, so later log lines
                        // are not tagged with this zone.
                        Logger.CurrentSelectedZoneId = string.Empty;
                        Logger.LogEvent($"Navigating back from {nameof(ZoneOverviewPageViewModel)}.");
                        await NavigationService.GoBackAsync();
                    }
                }
                catch (Exception exception)
                {
                    Logger.LogException(exception);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Opens the zone settings page with SelectedZone.Clone() rather than the zone object
        /// itself. CanNavigate blocks repeat taps until the navigation completes.
        /// </summary>
        private async void ExecuteZoneSettingsCommand(object obj)
        {
            Logger.LogEvent(
                $"User has pressed the open zone settings button. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var param = new NavigationParameters
                        {
                            { "selectedZone", SelectedZone.Clone() },
                        };

                    await NavigationService.NavigateAsync("ZoneSettingsPage", param);
                }
                catch (Exception exception)
                {
                    System.Console.WriteLine(
                        exception.ToString());
                    Logger.LogException(exception);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteOpenApplianceSettingsCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // The command parameter must be a DirectAppliance. Any other type makes the
                    // cast throw, the exception is only logged, and CanNavigate is restored.
                    SelectedAppliance = (DirectAppliance)obj;
                    Logger.LogEvent(
                        $"User has selected an appliance. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}. Appliance Id: {SelectedAppliance?.Id}.");

                    var param = new NavigationParameters
                    {
                        { "selectedAppliance", SelectedAppliance },
                        { "applianceZone", SelectedZone },
                    };
                    await NavigationService.NavigateAsync("ApplianceSettingsPage", param);
                }
                catch (Exception exception)
                {
                    System.Console.WriteLine(
                        exception.ToString());
                    Logger.LogException(exception);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Outside edit mode, each step changes the shown value at once and restarts the 1 s
        /// debounce that saves it. Inside edit mode, only the typed value changes, and nothing is
        /// sent until it is confirmed. Both paths stop at 7 and 30.
        /// </summary>
        private void ExecuteIncreaseTemperatureCommand()
        {
            try
            {
                // for non accessibility mode increase when in normal mode
                if (!InEditTempMode)
                {
                    // Stops at the last entry, 30. A tap at 30 does nothing, and the debounce
                    // timer is neither restarted nor started.
                    if (CurrentModeTemp < TemperatureList.Last())
                    {
                        // ++ reads, increments and writes CurrentModeTemp through its property
                        // before the text is built. For example, 21 becomes 22 and TempTemperature
                        // becomes "22".
                        TempTemperature = (++CurrentModeTemp).ToString();
                        SelectedTemperatureIndex = TemperatureList.IndexOf(
                            TemperatureList.FirstOrDefault(x => x == CurrentModeTemp));
                        UpdateBackgroundColourBasedOnTempIndex(SelectedTemperatureIndex);
                        // do delay refresh
                        setTemperatureTimer.Enabled = false;
                        // Setting Enabled to false before starting again makes the timer begin a
                        // new 1 s countdown instead of keeping an earlier deadline.
                        setTemperatureTimer.Stop();
                        setTemperatureTimer.Enabled = true;
                        setTemperatureTimer.Start();
                    }
                }
                // increase number in number entry mode
                else
                {
                    // short.Parse throws while the field shows "__", and that exception is only
                    // logged.
                    if (short.Parse(TempTemperature) < TemperatureList.Last())
                    {
                        // For example, "29" becomes "30". A value of "30" fails the check above
                        // and is left as it is.
                        TempTemperature = (short.Parse(TempTemperature) + 1).ToString();
                        if (short.TryParse(TempTemperature, out short test))
                        {
                            if (TemperatureList.Contains(test))
                            {
                                SelectedTemperatureIndex = TemperatureList.IndexOf(
                                    TemperatureList.FirstOrDefault(x => x == test));
                                UpdateBackgroundColourBasedOnTempIndex(SelectedTemperatureIndex);
                                ExecuteSpeakTemperatureCommand(TempTemperature);
                            }
                            else
                            {
                                // A partial entry below 7 can reach this point. For example, "3"
                                // becomes "4" and takes the first colour, but it is not spoken.
                                if (test < 7)
                                {
                                    UpdateBackgroundColourBasedOnTempIndex(0);
                                }
                                if (test > 30)
                                {
                                    UpdateBackgroundColourBasedOnTempIndex(Constants.TemperatureColourList.Count - 1);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.LogException(exception);
            }
        }

        /// <summary>
        /// Mirror of ExecuteIncreaseTemperatureCommand. Outside edit mode it steps CurrentModeTemp
        /// down and restarts the debounce, and inside edit mode it steps the typed text down. Both
        /// paths stop at 7.
        /// </summary>
        private void ExecuteDecreaseTemperatureCommand()
        {
            try
            {
                // for non accessibility mode decrease when in normal mode
                if (!InEditTempMode)
                {
                    // Stops at the first entry, 7. A tap at 7 does nothing and leaves the debounce
                    // timer alone.
                    if (CurrentModeTemp > TemperatureList.First())
                    {
                        TempTemperature = (--CurrentModeTemp).ToString();
                        SelectedTemperatureIndex = TemperatureList.IndexOf(
                            TemperatureList.FirstOrDefault(x => x == CurrentModeTemp));
                        UpdateBackgroundColourBasedOnTempIndex(SelectedTemperatureIndex);
                        // do delay refresh
                        setTemperatureTimer.Enabled = false;
                        // Same restart order as in the increase path, so a burst of mixed plus and
                        // minus taps still saves only once.
                        setTemperatureTimer.Stop();
                        setTemperatureTimer.Enabled = true;
                        setTemperatureTimer.Start();
                    }
                }
                // decrease number in number entry mode
                else
                {
                    // For example, a typed "25" becomes "24". A value at or below 7, such as "5",
                    // fails this check and is left unchanged.
                    if (short.Parse(TempTemperature) > TemperatureList[0])
                    {
                        TempTemperature = (short.Parse(TempTemperature) - 1).ToString();
                        if (short.TryParse(TempTemperature, out short test))
                        {
                            if (TemperatureList.Contains(test))
                            {
                                SelectedTemperatureIndex = TemperatureList.IndexOf(
                                    TemperatureList.FirstOrDefault(x => x == test));
                                UpdateBackgroundColourBasedOnTempIndex(SelectedTemperatureIndex);
                                ExecuteSpeakTemperatureCommand(TempTemperature);
                            }
                            else
                            {
                                if (test < 7)
                                {
                                    UpdateBackgroundColourBasedOnTempIndex(0);
                                }
                                if (test > 30)
                                {
                                    UpdateBackgroundColourBasedOnTempIndex(Constants.TemperatureColourList.Count - 1);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.LogException(exception);
            }
        }

        /// <summary>
        /// Opens the zone's current schedule. The day index passed along is worked out in the
        /// site's time zone, not the phone's.
        /// </summary>
        private async void ExecuteOpenCurrentScheduleCommand(object obj)
        {
            Logger.LogEvent(
                $"User has pressed the open current schedule button. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}. Schedule Id: {SelectedZone?.DirectZoneSetting?.ScheduleId}");
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // DayOfWeek counts Sunday as 0 through Saturday as 6. Adding 6 and taking the
                    // result modulo 7 makes Monday 0 and Sunday 6, so Wednesday (3) gives 9 % 7 =
                    // 2. A null DirectZoneSetting throws here and is only logged.
                    var param = new NavigationParameters
                    {
                        { "selectedSchedule",  SelectedZone.DirectZoneSetting.DirectSchedule },
                        { "currentDay", ((int)((App)Xamarin.Forms.Application.Current).GetDateTimeForSiteTimeZone(DateTime.UtcNow).DayOfWeek + 6) % 7 },
                    };
                    await NavigationService.NavigateAsync("ScheduleDetailsPage", param);
                }
                catch (Exception exception)
                {
                    System.Console.WriteLine(
                        exception.ToString());
                    Logger.LogException(exception);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Opens schedule selection for this zone with its current schedule id. A null
        /// DirectZoneSetting throws while the parameters are built, the exception is only logged,
        /// and no page opens.
        /// </summary>
        private async void ExecuteChangeScheduleCommand(object obj)
        {
            Logger.LogEvent(
                $"User has pressed the change schedule button. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}. Current Schedule Id: {SelectedZone?.DirectZoneSetting?.ScheduleId}.");
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var param = new NavigationParameters
                    {
                        { "selectScheduleMode", SelectScheduleMode.ChangeZoneSchedule  },
                        { "siteId", SelectedZone.SiteId },
                        { "zoneId", SelectedZone.Id },
                        { "currentScheduleId", SelectedZone.DirectZoneSetting.ScheduleId },
                    };

                    await NavigationService.NavigateAsync("SelectSchedule", param);
                }
                catch (Exception exception)
                {
                    System.Console.WriteLine(
                        exception.ToString());
                    Logger.LogException(exception);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Handles wheel movement. Outside edit mode the wheel does not change the colour, and no
        /// handler here saves a value picked on the wheel.
        /// </summary>
        private void ExecuteTemperatureChangedCommand(object obj)
        {
            try
            {
                // The wheel reports an index, and it only tints the background while editing.
                if (InEditTempMode)
                {
                    // obj must be a boxed int. Any other type makes the cast throw, and the
                    // exception is only logged.
                    UpdateBackgroundColourBasedOnTempIndex((int)obj);
                }               
            }
            catch (Exception exception)
            {
                Logger.LogException(exception);
            }
        }

        /// <summary>
        /// Sends the text, a space and the Selected resource to the platform accessibility service.
        /// An exception from DependencyService.Get or from the call is only logged.
        /// </summary>
        private void ExecuteSpeakTemperatureCommand(string temp)
        {
            try
            {
                DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText(temp + " " + ScreenReaderLanguageResources.Selected);
            }
            catch (Exception exception)
            {
                Logger.LogException(exception);
            }
        }

        /// <summary>
        /// Only switches the mode flag and the title. TempTemperature already holds the shown value
        /// from UpdateDisplay or from the last step, so the keypad starts there.
        /// </summary>
        private void ExecuteEnterEditModeCommand(object obj)
        {
            Logger.LogEvent(
                $"User has pressed the temperature number - entering edit temperature mode. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    try
                    {
                        InEditTempMode = true;
                        PageTitle = LanguageResources.ChangeSetPoint;
                    }
                    catch (Exception exception)
                    {
                        Logger.LogException(exception);
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }

        }

        /// <summary>
        /// Call the API to get the latest Zone data.  Updates display with the results.
        /// </summary>
        private void RefreshZoneFromServer()
        {
            // Cancels any earlier refresh or override task first, so only the newest response can
            // replace SelectedZone.
            CancelRunningTaskAndCreateNewToken();
            // Only the outer task of this Task<Task> is tied to the token, so cancellation takes
            // effect through the explicit check after the response rather than by stopping the
            // call.
            _ = Task.Factory.StartNew(async () =>
            {
                try
                {
                    // The field is copied when the task body starts, not when it is queued. If a
                    // newer refresh or override replaces the source before the response arrives,
                    // this copy is cancelled and the response is dropped.
                    var capturedToken = token;

                    Logger.LogEvent(
                        $"Calling API to get zone information. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}.");
                    var zoneReturned = await _apiService.GetZone(SelectedZone.SiteId, SelectedZone.Id);

                    Logger.LogEvent(
                        $"Successfully returned from API.  Updating display. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}.");
                    // A null response is ignored without an error and without a redraw.
                    if (zoneReturned != null)
                    {
                        capturedToken.ThrowIfCancellationRequested();
                        // SelectedZone is set on the main thread, and UpdateDisplay reads it
                        // there, after this assignment.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            SelectedZone = zoneReturned;
                            // newSetting false with doVoiceOver true makes the screen reader use
                            // the CurrentlyIn phrase rather than the SetTo phrase.
                            UpdateDisplay(false, true);
                        });
                    }
                }
                catch (Exception exception)
                {
                    if (!(exception is OperationCanceledException))
                    {
                        HandleError(exception, "RefreshZoneFromServer", null, siteIdToReturnTo: SelectedZone.SiteId);
                    }
                }
            }, token);
        }

        /// <summary>
        /// Get the zone from the cache and update the display with the results.
        /// </summary>
        private async Task RefreshZoneFromCache()
        {
            try
            {
                Logger.LogEvent(
                    $"Executing {nameof(RefreshZoneFromCache)}. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}.");

                // Runs in the caller's async flow rather than on a pool thread, so it needs no
                // token and can update properties directly.
                var zonesList = await Akavache.BlobCache.LocalMachine.GetObject<List<DirectZone>>(
                    $"Zones{SelectedZone.SiteId}").Catch(Observable.Return(new List<DirectZone>()));

                // If the zone is not found, SelectedZone and the screen are left unchanged.
                var zone = zonesList.FirstOrDefault(x => x.Id == SelectedZone.Id);

                if (zone != null)
                {
                    Logger.LogEvent(
                        $"Successfully got zone from cache.  Updating display. Zone Id: {SelectedZone?.Id}. Site Id: {SelectedZone?.SiteId}.");

                    SelectedZone = zone;

                    // update GUI
                    UpdateDisplay();
                }
            }
            catch (Exception exception)
            {
                Logger.LogException(exception);
            }
        }

        /// <summary>
        /// Get the appliances for the zone from the cache and update the display with the results.
        /// </summary>
        private async Task RefreshAppliancesFromCache()
        {
            try
            {
                Logger.LogEvent(
                    $"Executing {nameof(RefreshAppliancesFromCache)}. Zone Id: {SelectedZone?.Id}. Site Id: {SelectedZone?.SiteId}.");

                var zonesList = await Akavache.BlobCache.LocalMachine.GetObject<List<DirectZone>>(
                   $"Zones{SelectedZone.SiteId}").Catch(Observable.Return(new List<DirectZone>()));

                var zone = zonesList.FirstOrDefault(x => x.Id == SelectedZone.Id);

                if (zone != null)
                {
                    if (zone.DirectAppliances != null)
                    {
                        // Appliances are sorted by friendly name, the same order UpdateDisplay
                        // uses.
                        var applianceList = zone.DirectAppliances.OrderBy(x => x.FriendlyName).ToList();
                        // Sorted by FriendlyName before the collection is built, so the list order
                        // matches the one UpdateDisplay produces.
                        Appliances = new ObservableCollection<DirectAppliance>(applianceList);
                        // SelectedZone.DirectAppliances is updated too, because UpdateDisplay
                        // rebuilds Appliances from it on every redraw and would otherwise bring
                        // back the old list.
                        SelectedZone.DirectAppliances = applianceList;
                    }
                    else
                    {
                        // A cached zone with no appliance list becomes an empty list. This sets
                        // the list height to 0 and lets UpdateDisplay's sort run.
                        Appliances = new ObservableCollection<DirectAppliance>();
                        SelectedZone.DirectAppliances = new List<DirectAppliance>();
                    }

                    Logger.LogEvent(
                        $"Successfully got appliances from cache. Zone Id: {SelectedZone?.Id}. Site Id: {SelectedZone?.SiteId}. Number of Appliances: {SelectedZone?.DirectAppliances?.Count}.");
                }
                else
                {
                    Logger.LogEvent(
                        $"Could not get appliances from cache.  Zone is null. Zone Id: {SelectedZone?.Id}. Site Id: {SelectedZone?.SiteId}.");
                }
            }
            catch (Exception exception)
            {
                Logger.LogException(exception);
            }
        }

        /// <summary>
        /// Unlike the other navigation commands here, this one does not check CanNavigate, and it
        /// has no try block around the navigation.
        /// </summary>
        private async void ExecuteLearnMoreCommand()
        {
            var param = new NavigationParameters
            {
                { "infoText", Resx.LanguageResources.ByActivationKeyLockDetail}
            };
            await NavigationService.NavigateAsync("InfoPopup", param);
        }

        /// <summary>
        /// Derives every display property from SelectedZone.DirectZoneSetting. Values are worked
        /// out off the UI thread and then all assigned together on the main thread. Away shows 7.
        /// Off modes and unknown modes leave temp at 0, which is clamped up to 7 so the index is
        /// valid. With no setting, all flags stay false.
        /// </summary>
        private void UpdateDisplay(bool newSetting = false, bool doVoiceOver = false)
        {
            Logger.LogEvent(
                $"Executing {nameof(UpdateDisplay)}. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}.");

            var temp = 0;
            // SelectedZone itself must not be null, since only its setting is checked. A null zone
            // throws here before anything is posted to the main thread.
            var zoneSetting = SelectedZone.DirectZoneSetting;
            var pageSubtitle = string.Empty;
            var displayOverrideDetails = false;
            var displayModeImageRatherThanTemp = false;
            var displayScheduleDetails = false;
            var nextModeChangeString = string.Empty;
            var untilNextModeChangeString = string.Empty;
            var inEcoMode = false;
            var inComfortMode = false;

            // DO NOT put Title in Switch block - For some reason will not change back to a zone after setting it in away mode
            if (zoneSetting != null)
            {
                nextModeChangeString = zoneSetting.NextPeriodString;
                // For example, a next-period text of 17:00 gives the Until resource, a space, then
                // 17:00.
                untilNextModeChangeString = Resx.LanguageResources.Until + " " + nextModeChangeString;

                switch (zoneSetting.CurrentMode)
                {
                    case (short)ApplianceMode.Program:

                        displayScheduleDetails = true;

                        var periodToBeDisplayed =
                            zoneSetting.DirectSchedule?.CurrentPeriod;

                        // Program mode takes its set point from the schedule's current period.
                        // With no current period, temp stays 0, which the clamp below turns into
                        // 7, and both mode flags stay false.
                        if (periodToBeDisplayed != null)
                        {
                            switch (periodToBeDisplayed.Mode)
                            {
                                case (short)ScheduleMode.Away:
                                    // Away always shows 7, whatever eco and comfort set points are
                                    // stored.
                                    temp = 7;
                                    displayModeImageRatherThanTemp = true;
                                    pageSubtitle = Resx.LanguageResources.InAwayModeAllAppliancesAreSetTo7Degrees;
                                    break;
                                case (short)ScheduleMode.Eco:
                                    // In a Program eco period the stored eco set point is shown,
                                    // and InEcoMode makes any save write to EcoTemp.
                                    temp = zoneSetting.EcoTemp;
                                    pageSubtitle = Resx.LanguageResources.EcoTemperature;
                                    inEcoMode = true;
                                    break;
                                case (short)ScheduleMode.Comfort:
                                    temp = zoneSetting.ComfortTemp;
                                    pageSubtitle = Resx.LanguageResources.ComfortTemperature;
                                    inComfortMode = true;
                                    break;
                                case (short)ScheduleMode.Shutdown:
                                    // Off leaves temp at 0, so it shows as 7 after the clamp, with
                                    // the neutral colour because neither mode flag is set.
                                    displayModeImageRatherThanTemp = true;
                                    pageSubtitle = Resx.LanguageResources.ProductsAreSwitchedOff;
                                    break;
                                default:
                                    break;
                            }
                        }
                        break;

                    case (short)ApplianceMode.AwayTimerOverride:
                    case (short)ApplianceMode.AwayPermanentOverride:
                    case (short)ApplianceMode.AwayPermanentBoost:

                        // Away overrides show 7 and the override details, and set neither mode
                        // flag, so steps in this mode are not saved.
                        temp = 7;
                        displayModeImageRatherThanTemp = true;
                        displayOverrideDetails = true;
                        pageSubtitle = Resx.LanguageResources.InAwayModeAllAppliancesAreSetTo7Degrees;

                        break;
                    case (short)ApplianceMode.ComfortTimerOverride:
                    case (short)ApplianceMode.ComfortPermanentOverride:
                    case (short)ApplianceMode.ComfortPermanentBoost:

                        // Comfort overrides of all three kinds show the stored comfort set point
                        // and mark comfort active.
                        temp = zoneSetting.ComfortTemp;
                        pageSubtitle = Resx.LanguageResources.ComfortTemperature;
                        displayOverrideDetails = true;
                        inComfortMode = true;

                        break;
                    case (short)ApplianceMode.EcoTimerOverride:
                    case (short)ApplianceMode.EcoPermanentOverride:
                    case (short)ApplianceMode.EcoPermanentBoost:

                        temp = zoneSetting.EcoTemp;
                        pageSubtitle = Resx.LanguageResources.EcoTemperature;
                        displayOverrideDetails = true;
                        inEcoMode = true;

                        break;
                    case (short)ApplianceMode.ShutdownTimerOverride:
                    case (short)ApplianceMode.ShutdownPermanentOverride:
                    case (short)ApplianceMode.ShutdownPermanentBoost:

                        displayModeImageRatherThanTemp = true;
                        displayOverrideDetails = true;
                        pageSubtitle = Resx.LanguageResources.ProductsAreSwitchedOff;

                        break;
                    default:
                        break;
                }

                // Permanent overrides have no end time, so "continuous" replaces the next-period
                // text. Boost and timer modes keep it.
                if (zoneSetting.CurrentMode == (short)ApplianceMode.AwayPermanentOverride ||
                    zoneSetting.CurrentMode == (short)ApplianceMode.ComfortPermanentOverride ||
                    zoneSetting.CurrentMode == (short)ApplianceMode.EcoPermanentOverride ||
                    zoneSetting.CurrentMode == (short)ApplianceMode.ShutdownPermanentOverride)
                {
                    // Both strings become the same Continuous text. This also makes DoVoiceOver's
                    // date parse fail, so it speaks Continuous as well.
                    nextModeChangeString = LanguageResources.Continuous;
                    untilNextModeChangeString = LanguageResources.Continuous;
                }
            }

            // SelectedZone and InEditTempMode are read again when the callback runs. They reflect
            // the state at that moment, not at the time UpdateDisplay was called.
            Device.BeginInvokeOnMainThread(() =>
            {
                // DirectAppliances must not be null here, or the main-thread callback throws.
                Appliances = new ObservableCollection<DirectAppliance>(SelectedZone.DirectAppliances.OrderBy(x => x.FriendlyName).ToList());

                // For example, a stored eco set point of 5 shows as 7, and 32 shows as 30, so the
                // index below is always valid.
                if (temp < TemperatureList[0])
                {
                    temp = TemperatureList[0];
                }
                if (temp > TemperatureList[TemperatureList.Count - 1])
                {
                    temp = TemperatureList[TemperatureList.Count - 1];
                }

                DisplayOverrideDetails = displayOverrideDetails;
                // Because temp is now within 7 to 30, this lookup finds it. For example, 21 gives
                // index 14.
                SelectedTemperatureIndex = TemperatureList.IndexOf(
                    TemperatureList.FirstOrDefault(x => x == temp));
                DisplayModeImage = displayModeImageRatherThanTemp;
                PageSubtitle = pageSubtitle;
                DisplayScheduleDetails = displayScheduleDetails;
                NextModeChangeString = nextModeChangeString;
                UntilNextModeChangeString = untilNextModeChangeString;
                // The mode flags are assigned before the colour update below, which reads them to
                // choose between the temperature colour and the neutral one.
                InEcoMode = inEcoMode;
                InComfortMode = inComfortMode;
                CurrentModeTemp = temp;
                SelectedTemperatureValue = (short)CurrentModeTemp;
                // Resets the keypad text to the shown value, so any unconfirmed entry is replaced.
                TempTemperature = temp.ToString();
                UpdateBackgroundColourBasedOnTempIndex(SelectedTemperatureIndex);

                PageTitle = InEditTempMode ? LanguageResources.ChangeSetPoint : SelectedZone.ZoneName;

                Logger.LogEvent(
                    $"Successfully updated display. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}.");

                // use accessibility voice over
                if (IsAccessbilityEnabled && doVoiceOver)
                {
                    DoVoiceOver(newSetting);
                }
            });
        }

        /// <summary>
        /// Builds the screen-reader announcement from the next period text. A time earlier today is
        /// taken as the same time tomorrow. A time today, or tomorrow, is read as a time of day.
        /// Any later time uses the full date and time pattern "F". Text that does not parse as a
        /// date, such as "continuous", is read as continuous.
        /// </summary>
        private void DoVoiceOver(bool newSetting = false)
        {
            // DateTime.TryParse uses the current culture. The next-period text must therefore be
            // in a form that culture accepts, or it is read as Continuous.
            string when = NextModeChangeString;

            string until;
            if (DateTime.TryParse(when, out DateTime result))
            {
                DateTime now = DateTime.Now;

                if (result.Date == now.Date)
                {
                    // if plus x mins put time
                    if (result < now)
                    {
                        // A text holding only a time parses to today's date. For example, at 22:00
                        // a text of 06:00 gives today 06:00, which has passed, so it is read as
                        // tomorrow at 06:00.
                        until = $"{Resx.LanguageResources.Until} {Resx.LanguageResources.Tomorrow}, {ScreenReaderLanguageResources.At} {result.TimeOfDay}";
                    }
                    else
                    {
                        // result.TimeOfDay is a TimeSpan, so it is spoken in hours, minutes and
                        // seconds, for example 17:00:00.
                        until = $"{Resx.LanguageResources.Until} {result.TimeOfDay}";
                    }
                }
                else
                {
                    if (result.Date == now.AddDays(1).Date)
                    {
                        until = $"{Resx.LanguageResources.Until} {Resx.LanguageResources.Tomorrow}, {ScreenReaderLanguageResources.At} {result.TimeOfDay}";
                    }
                    else
                    {
                        // "F" is the current culture's full date and long time pattern, which
                        // includes the weekday, date and seconds.
                        until = $"{Resx.LanguageResources.Until} {result.ToString("F")}";
                    }
                }
            }
            else
            {
                until = LanguageResources.Continuous;
            }

            string mode = string.Empty;
            // Reads SelectedZone as it stands when the UpdateDisplay callback runs. A null
            // DirectZoneSetting throws here inside that main-thread callback.
            switch (SelectedZone.DirectZoneSetting.CurrentMode)
            {

                // These cases use Constants.ZoneMode, while UpdateDisplay uses ApplianceMode. The
                // two sets of values must agree for the spoken mode to match the screen.
                case (int)Constants.ZoneMode.Program:
                    var periodToBeDisplayed =
                        SelectedZone.DirectZoneSetting.DirectSchedule?.CurrentPeriod;

                    if (periodToBeDisplayed != null)
                    {
                        switch (periodToBeDisplayed.Mode)
                        {
                            case (short)ScheduleMode.Away:
                                mode = ScreenReaderLanguageResources.AwayMode;
                                break;
                            case (short)ScheduleMode.Eco:
                                mode = ScreenReaderLanguageResources.EcoMode;
                                break;
                            case (short)ScheduleMode.Comfort:
                                mode = ScreenReaderLanguageResources.ConfortMode;
                                break;
                            case (short)ScheduleMode.Shutdown:
                                mode = LanguageResources.ProductsAreSwitchedOff;
                                break;
                            default:
                                break;
                        }
                    }
                    // A Program zone with no current period, or an unknown period mode, leaves
                    // mode empty, so only the zone name and the end time are spoken.
                    break;
                case (int)Constants.ZoneMode.AwayTimer:
                case (int)Constants.ZoneMode.AwayPermanent:
                case (int)Constants.ZoneMode.AwayBoost:
                    mode = ScreenReaderLanguageResources.AwayMode;
                    break;
                case (int)Constants.ZoneMode.ComfortTimer:
                case (int)Constants.ZoneMode.ComfortPermanent:
                case (int)Constants.ZoneMode.ComfortBoost:
                    mode = ScreenReaderLanguageResources.ConfortMode;
                    break;
                case (int)Constants.ZoneMode.EcoTimer:
                case (int)Constants.ZoneMode.EcoPermanent:
                case (int)Constants.ZoneMode.EcoBoost:
                    mode = ScreenReaderLanguageResources.EcoMode;
                    break;
                case (int)Constants.ZoneMode.ShutDownTimer:
                case (int)Constants.ZoneMode.ShutDownPermanent:
                case (int)Constants.ZoneMode.ShutDownBoost:
                    mode = ScreenReaderLanguageResources.OffMode;
                    break;
            }

            // newSetting selects the SetTo phrase after a user change, and the CurrentlyIn phrase
            // for a refresh.
            if (!newSetting)
            {
                DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{SelectedZone.ZoneName} {ScreenReaderLanguageResources.CurrentlyIn} {mode} {until}");
            }
            else
            {
                DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{SelectedZone.ZoneName} {ScreenReaderLanguageResources.SetTo} {mode} {until}");
            }
        }


        /// <summary>
        /// Eco and comfort use a colour from Constants.TemperatureColourList by temperature index,
        /// and an index past the end uses the last colour. Every other mode uses a fixed neutral
        /// colour. The flags must be set before this is called, as UpdateDisplay does.
        /// </summary>
        private void UpdateBackgroundColourBasedOnTempIndex(int tempIndex)
        {
            if(InEcoMode || InComfortMode)
            {
                // The gradient pair is the same for every eco or comfort temperature. Only
                // BackgroundColor follows the index.
                StartColor = Color.FromHex("#FF2D0861");
                EndColor = Color.FromHex("#102D0861");

                // Clamps only the top end. For example, if the colour list were shorter than 24
                // entries, index 23 would use its last colour.
                if (tempIndex >= Constants.TemperatureColourList.Count)
                {
                    tempIndex = Constants.TemperatureColourList.Count - 1;
                }

                BackgroundColor = Color.FromHex(Constants.TemperatureColourList[tempIndex]);
            }
            else
            {
                BackgroundColor = Color.FromHex("#FF2F3F51");
                StartColor = Color.FromHex("#FF2F3F51");
                EndColor = Color.FromHex("#FF2F3F51");
            }                        
        }

        /// <summary>
        /// Toggle the zone lock.
        /// </summary>
        /// <param name="obj">boolean value of the new setting </param>
        private async void ExecuteToggleLockCommand(object obj)
        {
            Logger.LogEvent(
                $"User has pressed the toggle lock button. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}.");

            if (CanNavigate)
            {
                CanNavigate = false;
                // obj must be a bool. The cast runs before the try block, so a wrong type is not
                // caught by this method's handlers.
                bool newValue = (bool)obj;
                try
                {
                    if(SelectedZone.DirectZoneSetting.IsApplianceChildLocked != newValue) // not currently showing backing data, just we need to check currnet on or off to avoid an unnessary api call.
                    {
                        IProgressDialog progressDialog = _dialogs.Loading(LanguageResources.Saving);
                        // The API and cache store the lock as 1 for locked and 0 for unlocked.
                        var lockStatus = newValue ? (short)1 : (short)0;

                        // The loading dialog covers only the cache write. It is disposed in the
                        // inner finally before the background API call has answered.
                        try
                        {
                            // update the cache to succeed
                            var zonesList = await Akavache.BlobCache.LocalMachine.GetObject<List<DirectZone>>(
                               $"Zones{SelectedZone.SiteId}").Catch(Observable.Return(new List<DirectZone>()));

                            // Same empty-list fallback as the other cache writes. If the read
                            // fails, nothing is cached and SelectedZone stays as it was, but the
                            // API call below still starts.
                            if (zonesList != null)
                            {
                                var dz = zonesList.FirstOrDefault(x => x.Id == SelectedZone.Id);
                                if (dz != null)
                                {
                                    if (dz.DirectZoneSetting != null)
                                    {
                                        dz.DirectZoneSetting.LockStatus = lockStatus;
                                    }

                                    await Akavache.BlobCache.LocalMachine.InsertObject(
                                        $"Zones{SelectedZone.SiteId}",
                                        zonesList);

                                    // SelectedZone is replaced with the cached object, but no
                                    // redraw follows, because the lock does not change any value
                                    // that UpdateDisplay derives.
                                    SelectedZone = dz;

                                }
                            }

                            // calls the api service to save the changes to the server
                            var _ = Task.Factory.StartNew(async () =>
                            {
                                // Started without a token, so a later refresh or override does not
                                // cancel the lock update.
                                try
                                {
                                    Logger.LogEvent(
                                        $"Calling API to update lock status of zone {SelectedZone.Id} to {newValue}.");
                                    var response = await _apiService.UpdateZoneLock(new UpdateZoneLockRequest()
                                    {
                                        SiteId = SelectedZone.SiteId,
                                        ZoneId = SelectedZone.Id,
                                        LockStatus = lockStatus
                                    });

                                    Logger.LogEvent(
                                        $"Successfully returned from API.");

                                    // update connection state of appliances to "connected"
                                    await UpdateConnectionStateOfAppliancesInCacheFromCommandResponse(response, true, SelectedZone.Id);

                                    // The lock state is announced only after the server answers.
                                    // The set point, by contrast, is spoken as soon as it is
                                    // cached.
                                    if (IsAccessbilityEnabled)
                                    {
                                        await DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{LanguageResources.KeylockUppercase} {(lockStatus == 0 ? ScreenReaderLanguageResources.Deactivated : ScreenReaderLanguageResources.Activated)}");
                                    }
                                }
                                catch (Exception exception)
                                {
                                    HandleError(exception, nameof(ExecuteToggleLockCommand), null, siteIdToReturnTo: SelectedZone.SiteId);
                                }
                            });
                        }
                        finally
                        {
                            progressDialog?.Dispose();
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Flips the switch back when the cache step or dialog throws. A failure inside
                    // the background API call is handled there and does not reach this block.
                    LockToggleValue = !newValue;
                    HandleError(exception, nameof(ExecuteToggleLockCommand));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Cancels the previous background task, if any, and issues a fresh token for the next one.
        /// A failure to cancel is only logged, so a new token is always created.
        /// </summary>
        private void CancelRunningTaskAndCreateNewToken()
        {
            try
            {
                try
                {
                    //cancel the running task (if any)
                    tokenSource?.Cancel();
                }
                catch (Exception exception)
                {
                    // A failed cancel is only logged. The new source below is still created, so
                    // the next task gets a fresh token.
                    Logger.LogEvent("Could not cancel token source. " + exception.Message);
                }
                //create a new token and keep going
                tokenSource = new CancellationTokenSource();
                // Later tasks copy this field when their body starts. A task that copied the old
                // token sees it cancelled when it next checks.
                token = tokenSource.Token;
            }
            catch (Exception exception)
            {
                HandleError(exception);
            }
        }
    }
}
