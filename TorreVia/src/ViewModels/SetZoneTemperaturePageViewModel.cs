/*
 * A view model for a page that edits one zone's comfort or eco temperature, from 7 to 30 degrees.
 * Initialize reads the zone and mode from navigation parameters and seeds the typed text, the
 * index into TemperatureList and the background colour. Plus/minus buttons, a digit keypad and a
 * picker index all change that shared state and recolour the page. Saving clamps the typed value,
 * calls the API for the current mode, writes the new value into the cached zone list for the site
 * and navigates back with the zone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using Acr.UserDialogs;
using Akavache;
using TorreVia.Common.Constants;
using TorreVia.Interfaces;
using TorreVia.Model;
using TorreVia.Resx;
using MobileControls.Common;
using MobileControls.Common.DependancyService;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    public class SetZoneTemperaturePageViewModel : BaseViewModel
    {
        /// <summary>
        /// Receives the zone update calls, one for eco and one for comfort, chosen by
        /// _updateTemperatureMode.
        /// </summary>
        readonly IApiService _apiService;
        readonly DialogMessages _dialogMessages;
        /// <summary>
        /// One-shot timer, restarted on every plus/minus tap, so the screen reader hears the value
        /// only once, one second after the last tap.
        /// </summary>
        readonly Timer setTemperatureTimer = new Timer(1000);
        /// <summary>
        /// One-shot timer started by each keypad digit; when it fires, out-of-range or empty input
        /// is cleared.
        /// </summary>
        readonly Timer inputTemperatureTimer = new Timer(1000);

        string _detailedMessage;
        string _modeIcon;
        string _modeName;
        string _pageSubtitle;
        int _selectedTemperatureIndex;
        short _selectedTemperatureValue;
        /// <summary>
        /// Value the page opened with; the back command compares the typed text against it to
        /// decide whether to ask about unsaved changes.
        /// </summary>
        short _originalSelectedTemperatureValue;
        DirectZone _selectedZone;
        /// <summary>
        /// Text shown as the temperature; "__" marks an empty entry and can't be parsed as a
        /// number.
        /// </summary>
        string _tempTemperature;
        string _title;
        /// <summary>
        /// Chooses whether saving updates the eco or the comfort temperature, and which help and
        /// title texts are shown.
        /// </summary>
        UpdateTemperatureMode _updateTemperatureMode;

        Color _backgroundColor = Color.FromHex("#FF2F3F51");
        Color _endColor = Color.FromHex("#FF2F3F51");
        Color _startColor = Color.FromHex("#FF2F3F51");
        List<int> _temperatureList = new List<int>();

        public SetZoneTemperaturePageViewModel(INavigationService navigationService, IApiService apiService,
            DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;

            BackCommand = new Command(ExecuteBackCommand);
            TemperatureChangedCommand = new Command(ExecuteTemperatureChangedCommand);
            SpeakTemperatureCommand = new Command<string>(temp => ExecuteSpeakTemperatureCommand(temp));
            SetTemperatureCommand = new Command(async () => await ExecuteSetTemperatureCommand(null));
            HelpLinkCommand = new Command(ExecuteHelpLinkCommand);
            TemperatureInputCommand = new Command(async () => await ExecuteSetTemperatureInputCommand());
            IncreaseTemperatureCommand = new Command(ExecuteIncreaseTemperatureCommand);
            DecreaseTemperatureCommand = new Command(ExecuteDecreaseTemperatureCommand);

            setTemperatureTimer.Elapsed += SetTemperatureTimer_Elapsed;
            setTemperatureTimer.AutoReset = false;
            inputTemperatureTimer.AutoReset = false;
            inputTemperatureTimer.Elapsed += InputTemperatureTimer_Elapsed;
            // Under accessibility the input check waits 5 seconds instead of 1.
            if (IsAccessbilityEnabled) inputTemperatureTimer.Interval = 5000;

            NumberInputCommand = new Command<int>(value => ExecuteNumberInputCommand(value));
            NumberDeleteCommand = new Command(ExecuteNumberDeleteCommand);

            // Fills 7..30, so a temperature's index is the value minus 7: 21 sits at index 14, and
            // the list has 24 entries.
            for (int i = 7; i <= 30; i++) _temperatureList.Add(i);
        }

        /// <summary>
        /// Raised on a thread-pool thread, because that is how System.Timers.Timer raises Elapsed,
        /// so the check is posted to the main thread.
        /// Text that does not parse, such as "__", or a number outside 7–30 is reset to "__" and a
        /// range toast is shown. A valid number is left as typed.
        /// </summary>
        private void InputTemperatureTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (short.TryParse(TempTemperature, out var temp))
                {
                    if (temp < 7 || temp > 30)
                    {
                        TempTemperature = "__";
                        DependencyService.Get<IToast>().ShowToast(
                            string.Format(LanguageResources.TemperatureRangeMessage, 7, 30),
                            ToastDuration.Long, "#4A5AED", ToastLocation.Bottom);
                    }
                }
                else
                {
                    TempTemperature = "__";
                    DependencyService.Get<IToast>().ShowToast(
                        string.Format(LanguageResources.TemperatureRangeMessage, 7, 30),
                        ToastDuration.Long, "#4A5AED", ToastLocation.Bottom);
                }
            });
        }

        /// <summary>
        /// Runs on a thread-pool thread once the one-second plus/minus delay passes, and announces
        /// the current text.
        /// </summary>
        void SetTemperatureTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            ExecuteSpeakTemperatureCommand(TempTemperature.ToString());
        }


        #region -------------- public methods ----------------

        public ICommand TemperatureChangedCommand { get; set; }

        public ICommand TemperatureInputCommand { get; set; }

        public ICommand SpeakTemperatureCommand { get; set; }

        public ICommand NumberInputCommand { get; set; }

        public ICommand NumberDeleteCommand { get; set; }

        public ICommand IncreaseTemperatureCommand { get; set; }

        public ICommand DecreaseTemperatureCommand { get; set; }

        public ICommand HelpLinkCommand { get; set; }

        public ICommand SetTemperatureCommand { get; set; }

        /// <summary>
        /// The ordinal equality check skips SetProperty when the text is unchanged.
        /// </summary>
        public string TempTemperature
        {
            get => _tempTemperature;
            set
            {
                if (string.Equals(_tempTemperature, value, StringComparison.Ordinal))
                    return;
                SetProperty(ref _tempTemperature, value);
            }
        }

        public DirectZone SelectedZone { get => _selectedZone; set { if (Equals(_selectedZone, value)) return; SetProperty(ref _selectedZone, value); } }

        public int SelectedTemperatureIndex { get => _selectedTemperatureIndex; set { if (_selectedTemperatureIndex == value) return; SetProperty(ref _selectedTemperatureIndex, value); } }

        public short SelectedTemperatureValue { get => _selectedTemperatureValue; set { if (_selectedTemperatureValue == value) return; SetProperty(ref _selectedTemperatureValue, value); } }

        public ICommand BackCommand { get; set; }

        public Color BackgroundColor { get => _backgroundColor; set { if (_backgroundColor == value) return; SetProperty(ref _backgroundColor, value); } }

        public Color StartColor { get => _startColor; set { if (_startColor == value) return; SetProperty(ref _startColor, value); } }

        public Color EndColor { get => _endColor; set { if (_endColor == value) return; SetProperty(ref _endColor, value); } }

        public List<int> TemperatureList { get => _temperatureList; set { if (Equals(TemperatureList, value)) return; SetProperty(ref _temperatureList, value); } }

        public string Title { get => _title; set { if (string.Equals(_title, value, StringComparison.Ordinal)) return; SetProperty(ref _title, value); } }

        public string ModeIcon { get => _modeIcon; set { if (string.Equals(_modeIcon, value, StringComparison.Ordinal)) return; SetProperty(ref _modeIcon, value); } }

        public string ModeName { get => _modeName; set { if (string.Equals(_modeName, value, StringComparison.Ordinal)) return; SetProperty(ref _modeName, value); } }

        public string DetailedMessage { get => _detailedMessage; set { if (string.Equals(_detailedMessage, value, StringComparison.Ordinal)) return; SetProperty(ref _detailedMessage, value); } }

        public string PageSubtitle { get => _pageSubtitle; set { if (string.Equals(_pageSubtitle, value, StringComparison.Ordinal)) return; SetProperty(ref _pageSubtitle, value); } }


        /// <summary>
        /// Only acts when a "selectedZone" parameter is present; it also expects
        /// "updateTemperatureMode". FirstOrDefault yields 0 when the stored temperature isn't in
        /// 7..30, so a stored 35 becomes value 0 and text "0". SetTempIndexBasedOnSelectedTempValue
        /// then clamps the index to that of 7. Any exception, such as a zone without settings, is
        /// logged and the page stays unseeded.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            try
            {
                if (parameters.ContainsKey("selectedZone"))
                {
                    SelectedZone = parameters.GetValue<DirectZone>("selectedZone");
                    _updateTemperatureMode = parameters.GetValue<UpdateTemperatureMode>("updateTemperatureMode");

                    switch (_updateTemperatureMode)
                    {
                        case UpdateTemperatureMode.Comfort:
                            Title = LanguageResources.ComfortTemperature;
                            ModeIcon = "ic_small_comfort"; // Set To Comfort
                            ModeName = LanguageResources.comfort;
                            DetailedMessage = LanguageResources.ComfortTemperatureHelp;
                            PageSubtitle = LanguageResources.SelectTheComfortTemperature;
                            // Looks the stored comfort temperature up in the list; a match returns
                            // the same number.
                            SelectedTemperatureValue =
                                (short) TemperatureList.FirstOrDefault(x => x == SelectedZone.DirectZoneSetting.ComfortTemp);
                            TempTemperature = SelectedTemperatureValue.ToString();
                            break;
                        case UpdateTemperatureMode.Eco:
                            Title = LanguageResources.EcoTemperature;
                            ModeIcon = "ic_small_eco"; // Set To Eco
                            ModeName = LanguageResources.eco;
                            DetailedMessage = LanguageResources.EcoTemperatureHelp;
                            PageSubtitle = LanguageResources.SelectTheEcoTemperature;
                            SelectedTemperatureValue =
                                (short) TemperatureList.FirstOrDefault(x => x == SelectedZone.DirectZoneSetting.EcoTemp);
                            TempTemperature = SelectedTemperatureValue.ToString();
                            break;
                    }

                    // Stored before any edits, as the baseline for unsaved-change detection in
                    // ExecuteBackCommand.
                    _originalSelectedTemperatureValue = SelectedTemperatureValue;
                    SetTempIndexBasedOnSelectedTempValue(SelectedTemperatureValue);
                    UpdateBackgroundColourBasedOnTempIndex(SelectedTemperatureIndex);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Initialize", nameof(SetZoneTemperaturePageViewModel));
            }
        }

        /// <summary>
        /// Recomputes the selected value and index from SelectedZone, which must already be set,
        /// since only the mode is read here. TempTemperature and the colour are left unchanged.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                if (parameters.ContainsKey("selectedZone"))
                {
                    _updateTemperatureMode = parameters.GetValue<UpdateTemperatureMode>("updateTemperatureMode");

                    switch (_updateTemperatureMode)
                    {
                        case UpdateTemperatureMode.Comfort:
                            SelectedTemperatureValue =
                                (short) TemperatureList.FirstOrDefault(x => x == SelectedZone.DirectZoneSetting.ComfortTemp);
                            break;
                        case UpdateTemperatureMode.Eco:
                            SelectedTemperatureValue = (short) TemperatureList.FirstOrDefault(x => x == SelectedZone.DirectZoneSetting.EcoTemp);
                            break;
                    }

                    SetTempIndexBasedOnSelectedTempValue(SelectedTemperatureValue);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnNavigatedTo", nameof(SetZoneTemperaturePageViewModel));
            }
        }

        /// <summary>
        /// Guarded by CanNavigate so repeated taps don't open several browser windows; the flag is
        /// restored in finally.
        /// </summary>
        void ExecuteHelpLinkCommand(object obj)
        {
            Logger.LogEvent(
                $"User has pressed the help button. Zone Id: {SelectedZone?.Id}. Site Id: {SelectedZone?.SiteId}.",
                "ExecuteHelpLinkCommand", nameof(SetZoneTemperaturePageViewModel));
            if (!this.CanNavigate) return;
            this.CanNavigate = false;
            try
            {
                if (_updateTemperatureMode == UpdateTemperatureMode.Eco)
                {
                    Logger.LogEvent("Launching SetEcoTempHelp in browser.", "ExecuteHelpLinkCommand", nameof(SetZoneTemperaturePageViewModel));
                    // OpenAsync isn't awaited, so failures inside the returned task don't reach
                    // the catch below.
                    Browser.OpenAsync(new Uri("https://www.heating-help.example"));
                }
                else
                {
                    Logger.LogEvent("Launching SetComfortTempHelp in browser.", "ExecuteHelpLinkCommand",
                        nameof(SetZoneTemperaturePageViewModel));
                    Browser.OpenAsync(new Uri("https://www.heating-help.example"));
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "ExecuteHelpLinkCommand", nameof(SetZoneTemperaturePageViewModel));
            }
            finally
            {
                this.CanNavigate = true;
            }
        }

        /// <summary>
        /// Steps the typed value up by one, but only while it is below the last list entry, 30.
        /// With "__" the first Parse throws and the error goes to HandleError. Example: "21"
        /// becomes "22", index 15, and the background colour is taken from entry 15.
        /// </summary>
        void ExecuteIncreaseTemperatureCommand()
        {
            try
            {
                if (short.Parse(TempTemperature) < TemperatureList.Last())
                {
                    short.TryParse(TempTemperature, out short temp);
                    temp++;
                    TempTemperature = temp.ToString();

                    if (short.TryParse(TempTemperature, out var test))
                    {
                        if (TemperatureList.Contains(test))
                        {
                            SelectedTemperatureIndex = TemperatureList.IndexOf(TemperatureList.FirstOrDefault(x => x == test));
                            UpdateBackgroundColourBasedOnTempIndex(SelectedTemperatureIndex);
                        }
                        else
                        {
                            // Reached only for values outside the list: below 7 uses the first
                            // colour, above 30 the last.
                            if (test < 7) UpdateBackgroundColourBasedOnTempIndex(0);
                            if (test > 30)
                                UpdateBackgroundColourBasedOnTempIndex(Constants.TemperatureColourList.Count - 1);
                        }

                        // Stopping and then starting restarts the one-second countdown, so rapid
                        // taps delay the spoken value.
                        setTemperatureTimer.Enabled = false;
                        setTemperatureTimer.Stop();
                        setTemperatureTimer.Enabled = true;
                        setTemperatureTimer.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex, "ExecuteIncreaseTemperatureCommand", nameof(SetZoneTemperaturePageViewModel));
            }
        }

        /// <summary>
        /// Mirror of the increase command: steps down by one while the value is above the first
        /// list entry, 7. "__" throws in Parse and is passed to HandleError.
        /// </summary>
        void ExecuteDecreaseTemperatureCommand()
        {
            try
            {
                if (short.Parse(TempTemperature) > TemperatureList[0])
                {
                    short.TryParse(TempTemperature, out short temp);
                    temp--;
                    TempTemperature = temp.ToString();
                    if (short.TryParse(TempTemperature, out var test))
                    {
                        if (TemperatureList.Contains(test))
                        {
                            SelectedTemperatureIndex = TemperatureList.IndexOf(TemperatureList.FirstOrDefault(x => x == test));
                            UpdateBackgroundColourBasedOnTempIndex(SelectedTemperatureIndex);
                        }
                        else
                        {
                            if (test < 7) UpdateBackgroundColourBasedOnTempIndex(0);
                            if (test > 30)
                                UpdateBackgroundColourBasedOnTempIndex(Constants.TemperatureColourList.Count - 1);
                        }

                        setTemperatureTimer.Enabled = false;
                        setTemperatureTimer.Stop();
                        setTemperatureTimer.Enabled = true;
                        setTemperatureTimer.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex, "ExecuteDecreaseTemperatureCommand", nameof(SetZoneTemperaturePageViewModel));
            }
        }

        /// <summary>
        /// Builds a two-digit entry from keypad presses. A single digit other than "__" gets the
        /// new digit appended ("2" then 1 gives "21"). A two-character text, or "__", is replaced
        /// by the new digit ("21" then 5 gives "5"). The value is announced right away, and the
        /// input timer later clears anything outside 7..30.
        /// </summary>
        void ExecuteNumberInputCommand(int value)
        {
            try
            {
                // Starts the delayed range check; this method itself accepts any digits, such as
                // "5" or "99".
                inputTemperatureTimer.Start();
                if (TempTemperature.Length < 2 && TempTemperature!="__")
                {
                    TempTemperature += value.ToString();
                }
                else
                {
                    TempTemperature = value.ToString();
                }

                if (short.TryParse(TempTemperature, out var test))
                {
                    if (TemperatureList.Contains(test))
                    {
                        SelectedTemperatureIndex = TemperatureList.IndexOf(TemperatureList.FirstOrDefault(x => x == test));
                        UpdateBackgroundColourBasedOnTempIndex(SelectedTemperatureIndex);
                    }
                    else
                    {
                        // "5" lands here and uses the first colour; "99" uses the last.
                        if (test < 7) UpdateBackgroundColourBasedOnTempIndex(0);
                        if (test > 30)
                            UpdateBackgroundColourBasedOnTempIndex(Constants.TemperatureColourList.Count - 1);
                    }
                    ExecuteSpeakTemperatureCommand(TempTemperature.ToString());
                }
            }
            catch (Exception ex)
            {
                HandleError(ex, "ExecuteNumberInputCommand", nameof(SetZoneTemperaturePageViewModel));
            }
        }

        /// <summary>
        /// Clears the entry to the placeholder; saving or stepping from "__" throws in short.Parse
        /// and is reported as an error.
        /// </summary>
        void ExecuteNumberDeleteCommand()
        {
            TempTemperature = "__";
        }


        /// <summary>
        /// Parses the typed text and clamps it into 7..30 before saving: "35" saves 30 and "5"
        /// saves 7, while "22" is saved as typed. The index and colour are then recomputed from the
        /// saved value. "__" throws in Parse and shows the change-temperature error dialog.
        /// </summary>
        async Task ExecuteSetTemperatureInputCommand()
        {
            try
            {
                short newTemp = short.Parse(TempTemperature);
                if (newTemp >= TemperatureList[0] && newTemp <= TemperatureList.Last())
                {
                    SelectedTemperatureValue = newTemp;
                    await ExecuteSetTemperatureCommand(null);
                }
                else
                {
                    if (newTemp < TemperatureList[0])
                    {
                        SelectedTemperatureValue = (short)TemperatureList[0];
                        await ExecuteSetTemperatureCommand(null);
                    }
                    if (newTemp > TemperatureList.Last())
                    {
                        SelectedTemperatureValue = (short)TemperatureList.Last();
                        await ExecuteSetTemperatureCommand(null);
                    }
                }
                SelectedTemperatureIndex = TemperatureList.IndexOf(TemperatureList.FirstOrDefault(x=>x == SelectedTemperatureValue));
                UpdateBackgroundColourBasedOnTempIndex(SelectedTemperatureIndex);
            }
            catch (Exception ex)
            {
                HandleError(ex, "ExecuteTemperatureChangedCommand", nameof(SetZoneTemperaturePageViewModel), _dialogMessages.ChangeTemperatureError, default(Guid));
            }
        }

        /// <summary>
        /// Sends SelectedTemperatureValue, not the typed text, to the API. CanNavigate blocks a
        /// second save while one is running, and it is reset in the outer finally on every path,
        /// including the early return when offline. The loading dialog is disposed in the inner
        /// finally even when the API call throws. The outer catch then reports the failure with the
        /// zone's site id.
        /// </summary>
        async Task ExecuteSetTemperatureCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the set temperature button. Zone Id: {SelectedZone?.Id}. Site Id: {SelectedZone?.SiteId}.", "ExecuteSetTemperatureCommand", nameof(SetZoneTemperaturePageViewModel));

            if (!this.CanNavigate) return;
            this.CanNavigate = false;

            try
            {
                short newTemp = SelectedTemperatureValue;

                // Without internet access nothing is sent; a toast is shown and the method
                // returns.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    DependencyService.Get<IToast>().ShowToast(LanguageResources.NoInternetTitle, ToastDuration.Long, "#D7324F", ToastLocation.Top);
                    return;
                }

                IProgressDialog ipd = _dialogs.Loading(LanguageResources.Saving);

                try
                {
                    if (_updateTemperatureMode == UpdateTemperatureMode.Eco)
                    {
                        Logger.LogEvent($"Calling API to update zone eco temperature. Mode: {_updateTemperatureMode}. Zone Id: {SelectedZone?.Id}. Site Id: {SelectedZone?.SiteId}. New Temperature: {newTemp}.", "ExecuteSetTemperatureCommand", nameof(SetZoneTemperaturePageViewModel));
                        await _apiService.UpdateZoneEcoTemperature(new UpdateZoneTempRequest { SiteId = SelectedZone.SiteId, ZoneId = SelectedZone.Id, NewTemperature = newTemp });
                    }
                    else
                    {
                        Logger.LogEvent($"Calling API to update zone comfort temperature. Mode: {_updateTemperatureMode}. Zone Id: {SelectedZone?.Id}. Site Id: {SelectedZone?.SiteId}. New Temperature: {newTemp}.", "ExecuteSetTemperatureCommand", nameof(SetZoneTemperaturePageViewModel));
                        await _apiService.UpdateZoneComfortTemperature(new UpdateZoneTempRequest { SiteId = SelectedZone.SiteId, ZoneId = SelectedZone.Id, NewTemperature = newTemp });
                    }

                    Logger.LogEvent("Successfully returned from API.  Updating cache.", "ExecuteSetTemperatureCommand", nameof(SetZoneTemperaturePageViewModel));

                    // Reads the cached zone list for the site under the key "Zones" plus the site
                    // id. A missing key or a read error gives an empty list instead of an
                    // exception.
                    List<DirectZone> directZones = await Akavache.BlobCache.LocalMachine.GetObject<List<DirectZone>>(string.Format("Zones{0}", SelectedZone.SiteId)).Catch(Observable.Return(new List<DirectZone>()));

                    if (directZones != null)
                    {
                        DirectZone zone = directZones.FirstOrDefault(x => x.Id == SelectedZone.Id);

                        if (zone != null)
                        {
                            if (zone.DirectZoneSetting != null)
                            {
                                // Updates both the cached copy and SelectedZone, so the page and
                                // the cache show the saved value without another fetch.
                                if (_updateTemperatureMode == UpdateTemperatureMode.Eco)
                                {
                                    zone.DirectZoneSetting.EcoTemp = (int)newTemp;
                                    SelectedZone.DirectZoneSetting.EcoTemp = (int)newTemp;
                                }
                                else if (_updateTemperatureMode == UpdateTemperatureMode.Comfort)
                                {
                                    zone.DirectZoneSetting.ComfortTemp = (int)newTemp;
                                    SelectedZone.DirectZoneSetting.ComfortTemp = (int)newTemp;
                                }
                            }

                            // The whole list is written back under the same key, even when the
                            // zone had no settings to change.
                            await Akavache.BlobCache.LocalMachine.InsertObject(string.Format("Zones{0}", SelectedZone.SiteId), directZones);
                            Logger.LogEvent($"Local storage updated successfully. Mode: {_updateTemperatureMode}. Zone Id: {SelectedZone?.Id}. Site Id: {SelectedZone?.SiteId}. New Temperature: {newTemp}.", "ExecuteSetTemperatureCommand", nameof(SetZoneTemperaturePageViewModel));
                        }

                        ExecuteSpeakTemperatureCommand(SelectedTemperatureValue.ToString());

                        // The previous page receives the zone taken from the cache list under
                        // "selectedZone".
                        NavigationParameters param = new NavigationParameters();
                        param.Add("selectedZone", zone);
                        await NavigationService.GoBackAsync(param);
                    }
                }
                finally
                {
                    ipd?.Dispose();
                }
            }
            catch (Exception ex)
            {
                HandleError(ex, "ExecuteSetTemperatureCommand", nameof(SetZoneTemperaturePageViewModel), _dialogMessages.ChangeTemperatureError, SelectedZone.SiteId);
            }
            finally
            {
                this.CanNavigate = true;
            }
        }

        /// <summary>
        /// Does nothing unless accessibility is on; then it sends the value followed by the
        /// localized "selected" word to the screen reader, logging any failure.
        /// </summary>
        void ExecuteSpeakTemperatureCommand(string temp)
        {
            if (IsAccessbilityEnabled)
            {
                try
                {
                    DependencyService.Get<TorreVia.Common.DependancyService.IAccessibilityExtensions>().SendAccessibilityText($"{temp} {ScreenReaderLanguageResources.Selected}");
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteSpeakTemperatureCommand", nameof(SetZoneTemperaturePageViewModel));
                }
            }
        }

        /// <summary>
        /// If the typed text differs from the opening value, a CommonDialog page asks whether to
        /// discard or save. Otherwise, or when the text is "__", it goes straight back with
        /// SelectedZone. An unparsable text other than "__" throws in short.Parse and is only
        /// logged, so the page stays open.
        /// </summary>
        async void ExecuteBackCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the back button. Zone Id: {SelectedZone?.Id}. Site Id: {SelectedZone?.SiteId}. Navigating back from {nameof(SetZoneTemperaturePageViewModel)}.", "ExecuteBackCommand", nameof(SetZoneTemperaturePageViewModel));
            if (!this.CanNavigate) return;
            this.CanNavigate = false;

            try
            {
                if (TempTemperature != "__" && _originalSelectedTemperatureValue != short.Parse(TempTemperature))
                {
                    CommonDialogConfig config = new CommonDialogConfig(
                        LanguageResources.UnsavedChanges, LanguageResources.UnsavedChangesDetail, string.Empty, "ExecuteBackCommand");

                    List<DialogButton> buttons = new List<DialogButton>
                    {
                        new DialogButton
                        {
                            ButtonText = LanguageResources.DiscardChanges,
                            ButtonAction = async () =>
                            {
                                // We need to make sure the other dialog window has been closed
                                // before we navigate back.
                                await Task.Delay(100);
                                Logger.LogEvent(
                                    $"User does not want to save the temperature changes. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}",
                                    "OnNavigatedTo", nameof(SetZoneTemperaturePageViewModel));
                                NavigationParameters param = new NavigationParameters();
                                param.Add("selectedZone", SelectedZone);
                                await NavigationService.GoBackAsync(param);
                            }
                        },
                        new DialogButton
                        {
                            ButtonText = LanguageResources.SaveChanges,
                            IsBold = true,
                            TextColor = Color.FromHex("#72246C"),
                            ButtonAction = async () => { await ExecuteSetTemperatureInputCommand(); }
                        }
                    };
                    config.Buttons = buttons;

                    NavigationParameters param = new NavigationParameters();
                    param.Add("commonDialogConfig", config);

                    await NavigationService.NavigateAsync("CommonDialog", param);
                }
                else
                {
                    NavigationParameters param = new NavigationParameters();
                    param.Add("selectedZone", SelectedZone);
                    await NavigationService.GoBackAsync(param);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "ExecuteBackCommand", nameof(SetZoneTemperaturePageViewModel));
            }
            finally
            {
                this.CanNavigate = true;
            }
        }

        /// <summary>
        /// Computes the keypad button height from the screen height in device-independent units.
        /// Below 675 units (height/225 &lt; 3) it returns (height − 225) / 6, so 600 gives 62; at
        /// 675 and above it returns 75. At 675 both formulas give 75, so the height doesn't jump
        /// there.
        /// </summary>
        public int KeyboardButtonHeight
        {
            get
            {
                var height = DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density;
                if ((height / 225) < 3)
                {
                    return (int)((height - 225) / 6);
                }
                else return 75;
            }
        }
        /// <summary>
        /// Expects the picker's new index as a boxed int; any other argument fails the cast and is
        /// only logged.
        /// </summary>
        void ExecuteTemperatureChangedCommand(object obj)
        {
            try
            {
                UpdateBackgroundColourBasedOnTempIndex((int)obj);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "ExecuteTemperatureChangedCommand", nameof(SetZoneTemperaturePageViewModel));
            }
        }

        #endregion

        #region --------------- private helpers -----------------

        /// <summary>
        /// Clamps to the ends of the 7..30 list: 5 gives the index of 7 (0), 32 the index of 30
        /// (23), and 21 gives 14.
        /// </summary>
        void SetTempIndexBasedOnSelectedTempValue(short value)
        {
            if (value < 7)
            {
                SelectedTemperatureIndex = TemperatureList.IndexOf(7);
            }
            else if (value >30)
            {
                SelectedTemperatureIndex = TemperatureList.IndexOf(30);
            }
            else 
            {
                SelectedTemperatureIndex = TemperatureList.IndexOf(value);
            }
        }
        /// <summary>
        /// The gradient start and end colours are fixed; only the background follows the
        /// temperature index.
        /// </summary>
        void UpdateBackgroundColourBasedOnTempIndex(int tempIndex)
        {
            StartColor = Color.FromHex("#FF2D0861");
            EndColor = Color.FromHex("#102D0861");

            // Indexes past the colour list are clamped to its last entry, so a longer temperature
            // list than colour list still gets a colour.
            if (tempIndex >= Constants.TemperatureColourList.Count) tempIndex = Constants.TemperatureColourList.Count - 1;
            BackgroundColor = Color.FromHex(Constants.TemperatureColourList[tempIndex]);
        }

        #endregion
    }
}
