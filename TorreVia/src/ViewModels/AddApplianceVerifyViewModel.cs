/*
 * Drives the add-appliance verification step: an appliance id and security code come from a camera
 * QR scan or from manual entry, are checked against the server, and the result code picks the next
 * page or dialog. Prism calls Initialize with siteId, verifyPageType and manualSelected, then
 * OnNavigatedTo. OnNavigatedTo may hand off to info cards, parse a passed qr_code, and in QRScan
 * mode get camera permission before invoking the view-supplied StartScanningAction. A scan result
 * flows through ExecuteScanCommand to ParseQrCode and CodeParsed, which fill the shared
 * VerifyRequest, and then into ExecuteNextCommandAsync. The commands built in the constructor
 * follow the CanNavigate flag, which the handlers clear while they work and restore in finally,
 * and in QRScan mode CheckingScanResult stops repeated scans from starting overlapping
 * verifications.
 */
using Acr.UserDialogs;
using TorreVia.Common;
using TorreVia.Common.Constants;
using TorreVia.Common.DependancyService;
using TorreVia.Model;
using TorreVia.Interfaces;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Forms;
using ZXing;
using MobileControls.Common;
using MobileControls.Common.Utils;
using Xamarin.Essentials;

namespace TorreVia.ViewModels
{
    public class AddApplianceVerifyViewModel : BaseViewModel
    {
        #region Constructor
        /// <summary>
        /// The dependencies are stored for later use: the API service is called only from
        /// ExecuteNextCommandAsync, and the permission service only from CheckPermissions.
        /// </summary>
        public AddApplianceVerifyViewModel(INavigationService navigationService, IApiService apiService, 
            DialogMessages dialogMessages, IAppPermissions permissions) 
            : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;
            _permissions = permissions;

            // ObservesCanExecute ties each command's CanExecute to CanNavigate. While a handler
            // has set CanNavigate to false, all eight of these commands are disabled, so two
            // navigations cannot start from them at once.
            ManualEntryCommand = new DelegateCommand<object>(ExecuteManualEntryCommand).ObservesCanExecute(() => CanNavigate);
            StartScanCommand = new DelegateCommand<object>(ExecuteStartScanCommand).ObservesCanExecute(() => CanNavigate);
            HelpLinkCommand = new DelegateCommand<object>(ExecuteHelpLinkCommand).ObservesCanExecute(() => CanNavigate);
            ShowInfocardsCommand = new DelegateCommand<object>(ExecuteShowInfocardsCommand).ObservesCanExecute(() => CanNavigate);
            BackCommand = new DelegateCommand<object>(ExecuteBackCommand).ObservesCanExecute(() => CanNavigate);
            // The scan path reaches ExecuteNextCommandAsync directly through ExecuteScanCommand,
            // without this command's CanExecute. That path is limited instead by
            // CheckingScanResult and the CanNavigate test inside the method.
            NextCommand = new DelegateCommand<object>(ExecuteNextCommandAsync).ObservesCanExecute(() => CanNavigate);
            OpenSettingsCommand = new DelegateCommand<object>(ExecuteOpenSettingsCommand).ObservesCanExecute(() => CanNavigate);
            RefocusCommand = new DelegateCommand<object>(ExecuteRefocusCommand).ObservesCanExecute(() => CanNavigate);

            Title = Resx.LanguageResources.ScanQRCode;
            // VerifyRequest must exist before Initialize runs, because Initialize writes SiteId
            // into it and CodeParsed later copies scanned values into this same instance.
            VerifyRequest = new DirectApplianceParameter();
        } 
        #endregion

        #region Actions
        /// <summary>
        /// Delegates the view assigns so the view model can move keyboard focus. FocusIdAction is
        /// invoked from OnNavigatedTo when a manualSelected parameter is present, and the
        /// null-conditional call does nothing until the view sets it.
        /// </summary>
        public Action FocusIdAction;
        public Action FocusPinAction;

        /// <summary>
        /// Supplied by the view to start the camera scanner. CheckPermissions, OnNavigatedTo and
        /// OnResume invoke it with ?., so nothing happens while it is null.
        /// </summary>
        public Action StartScanningAction
        {
            get => _startScanningAction;
            set
            {
                if (Equals(_startScanningAction, value))
                    return;

                _startScanningAction = value;
                OnPropertyChanged();
            }
        }
        private Action _startScanningAction;

        /// <summary>
        /// Supplied by the view; ExecuteRefocusCommand invokes it to ask the scanner to refocus.
        /// </summary>
        public Action RefocusScanningAction
        {
            get => _refocusScanningAction;
            set
            {
                if (Equals(_refocusScanningAction, value))
                    return;

                _refocusScanningAction = value;
                OnPropertyChanged();
            }
        }
        private Action _refocusScanningAction;
        #endregion

        #region Properties

        private readonly IAppPermissions _permissions;
        private readonly IApiService _apiService;
        private readonly DialogMessages _dialogMessages;
        /// <summary>
        /// Set from the siteId navigation parameter in Initialize and left at Guid.Empty when that
        /// key is absent. It is forwarded to manual entry, copied into each AddApplianceRequest
        /// built here and included in log events.
        /// </summary>
        private Guid _siteId;

        /// <summary>
        /// Once CheckPermissions sets this to true it is never reset in this class, so later
        /// OnNavigatedTo and OnResume calls skip the permission request and start scanning at once.
        /// Like the other setters here, it returns early on an equal value, so PropertyChanged
        /// fires only for real changes.
        /// </summary>
        public bool HasCameraPermission
        {
            get => _hasCameraPermission;
            set
            {
                if (_hasCameraPermission == value)
                    return;

                _hasCameraPermission = value;
                OnPropertyChanged();
            }
        }
        private bool _hasCameraPermission = false;

        public string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                    return;

                _title = value;
                OnPropertyChanged();
            }
        }
        private string _title;

        /// <summary>
        /// Holds the id, security code and site id sent to VerifyApplianceIdAndCode. CodeParsed and
        /// the already-added-to-another-site dialog change its fields in place, so the instance the
        /// view holds is kept rather than replaced.
        /// </summary>
        public DirectApplianceParameter VerifyRequest
        {
            get => _verifyRequest;
            set
            {
                if (Equals(_verifyRequest, value))
                    return;

                _verifyRequest = value;
                OnPropertyChanged();
            }
        }
        private DirectApplianceParameter _verifyRequest;

        /// <summary>
        /// In this class only CodeParsed changes CodeScanned, ManualEntry and ShowInstructions,
        /// setting them to true, false and false after a successful parse.
        /// </summary>
        public bool CodeScanned
        {
            get => _codeScanned;
            set
            {
                if (_codeScanned == value)
                    return;

                _codeScanned = value;
                OnPropertyChanged();
            }
        }
        private bool _codeScanned;

        public bool ManualEntry
        {
            get => _manualEntry;
            set
            {
                if (_manualEntry == value)
                    return;

                _manualEntry = value;
                OnPropertyChanged();
            }
        }
        private bool _manualEntry;

        public bool ShowInstructions
        {
            get => _showInstructions;
            set
            {
                if (_showInstructions == value)
                    return;

                _showInstructions = value;
                OnPropertyChanged();
            }
        }
        private bool _showInstructions = true;

        public string NextButtonText
        {
            get => _nextButtonText;
            set
            {
                if (string.Equals(_nextButtonText, value, StringComparison.Ordinal))
                    return;

                _nextButtonText = value;
                OnPropertyChanged();
            }
        }
        private string _nextButtonText = Resx.LanguageResources.Next;

        /// <summary>
        /// CheckPermissions sets this status message to the searching text when permission is
        /// granted and to the unable-to-scan text otherwise.
        /// </summary>
        public string Status
        {
            get => _status;
            set
            {
                if (string.Equals(_status, value, StringComparison.Ordinal))
                    return;

                _status = value;
                OnPropertyChanged();
            }
        }
        private string _status;

        /// <summary>
        /// Chooses the flow. QRScan turns on camera scanning, the duplicate-scan guard and the
        /// invalid-scan dialog. Manually swaps the left image in Initialize and makes successful
        /// navigation remove two pages instead of one. It is set only from the verifyPageType
        /// navigation parameter.
        /// </summary>
        public VerifyPageType VerifyPageType
        {
            get => _verifyPageType;
            set
            {
                if (_verifyPageType == value)
                    return;

                _verifyPageType = value;
                OnPropertyChanged();
            }
        }
        private VerifyPageType _verifyPageType;

        #endregion

        #region Commands

        public ICommand ManualEntryCommand
        {
            get => _manualEntryCommand;
            set
            {
                if (Equals(_manualEntryCommand, value))
                    return;

                _manualEntryCommand = value;
                OnPropertyChanged();
            }
        }
        private ICommand _manualEntryCommand;

        public ICommand NextCommand
        {
            get => _nextCommand;
            set
            {
                if (Equals(_nextCommand, value))
                    return;

                _nextCommand = value;
                OnPropertyChanged();
            }
        }
        private ICommand _nextCommand;

        public ICommand BackCommand
        {
            get => _backCommand;
            set
            {
                if (Equals(_backCommand, value))
                    return;

                _backCommand = value;
                OnPropertyChanged();
            }
        }
        private ICommand _backCommand;

        public ICommand OpenSettingsCommand
        {
            get => _openSettingsCommand;
            set
            {
                if (Equals(_openSettingsCommand, value))
                    return;

                _openSettingsCommand = value;
                OnPropertyChanged();
            }
        }
        private ICommand _openSettingsCommand;

        public ICommand RefocusCommand
        {
            get => _refocusCommand;
            set
            {
                if (Equals(_refocusCommand, value))
                    return;

                _refocusCommand = value;
                OnPropertyChanged();
            }
        }
        private ICommand _refocusCommand;

        public ICommand HelpLinkCommand
        {
            get => _helpLinkCommand;
            set
            {
                if (Equals(_helpLinkCommand, value))
                    return;

                _helpLinkCommand = value;
                OnPropertyChanged();
            }
        }
        private ICommand _helpLinkCommand;

        /// <summary>
        /// Stays null until CheckPermissions sees a granted permission and creates it. It is a
        /// Xamarin.Forms Command rather than a Prism DelegateCommand, so it does not follow
        /// CanNavigate.
        /// </summary>
        public ICommand ScanCommand
        {
            get => _scanCommand;
            set
            {
                if (Equals(_scanCommand, value))
                    return;

                _scanCommand = value;
                OnPropertyChanged();
            }
        }
        private ICommand _scanCommand;

        public ICommand AddManuallyCommand
        {
            get => _addManuallyCommand;
            set
            {
                if (Equals(_addManuallyCommand, value))
                    return;

                _addManuallyCommand = value;
                OnPropertyChanged();
            }
        }
        private ICommand _addManuallyCommand;

        public ICommand ShowInfocardsCommand
        {
            get => _showInfocardsCommand;
            set
            {
                if (Equals(_showInfocardsCommand, value))
                    return;

                _showInfocardsCommand = value;
                OnPropertyChanged();
            }
        }
        private ICommand _showInfocardsCommand;

        public ICommand StartScanCommand
        {
            get => _startScanCommand;
            set
            {
                if (Equals(_startScanCommand, value))
                    return;

                _startScanCommand = value;
                OnPropertyChanged();
            }
        }
        private ICommand _startScanCommand;

        #endregion

        #region Others

        /// <summary>
        /// Requests camera access through the permission service and awaits the result. On Granted
        /// it builds ScanCommand, clears CameraPermissionDenied and starts the scanner. Any other
        /// status sets the unable-to-scan text and CameraPermissionDenied but leaves
        /// HasCameraPermission false, so the next OnNavigatedTo or OnResume in QRScan mode asks
        /// again. Exceptions propagate to the caller; both callers here catch and log them.
        /// </summary>
        public async Task CheckPermissions()
        {
            PermissionStatus = await _permissions.CheckAndRequestCameraPermissionAsync();

            if (PermissionStatus == PermissionStatus.Granted)
            {
                // The command is created only at this point, so scan results cannot reach
                // ExecuteScanCommand before camera access is granted.
                ScanCommand = new Command<Result>(ExecuteScanCommand, CanExecuteScanCommand);
                HasCameraPermission = true;
                CameraPermissionDenied = false;
                Status = Resx.LanguageResources.ScanQRSearching;
                StartScanningAction?.Invoke();
            }
            else
            {
                Status = Resx.LanguageResources.ScanQRUnableToScan;
                CameraPermissionDenied = true;
            }
        }

        /// <summary>
        /// Handles a decoded scan by filling VerifyRequest from its text and then starting
        /// verification. ExecuteNextCommandAsync is async void, so verification carries on by
        /// itself after that call returns. It also runs when parsing failed, and then validates
        /// whatever VerifyRequest already held.
        /// </summary>
        public virtual void ExecuteScanCommand(Result obj)
        {
            ParseQrCode(obj.Text);
            ExecuteNextCommandAsync(null);
        }

        /// <summary>
        /// Splits the code at commas and trims each piece. The first piece becomes Id, the second
        /// (if present) becomes SecurityCode, and any further pieces are ignored. For example, "
        /// AB12 , 3456 " gives Id "AB12" and SecurityCode "3456". A code with no comma gives Id
        /// equal to the whole trimmed text and leaves SecurityCode at the new request's default.
        /// </summary>
        public void ParseQrCode(string code)
        {
            try
            {
                var request = new DirectApplianceParameter();

                // Code format: SA0000000000000,0000;
                var chunks = code.Split(',').Select(svalue => svalue.Trim()).ToArray();
                // Split always returns at least one element, even for an empty string, so
                // chunks[0] exists and an empty code gives an empty Id.
                request.Id = chunks[0];
                if (chunks.Length > 1)
                {
                    request.SecurityCode = chunks[1];
                }

                CodeParsed(request);
            }
            catch (Exception ex)
            {
                // A null code throws in Split and ends here: the exception is logged and
                // CodeParsed is skipped, so VerifyRequest and the scan flags keep their previous
                // values.
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Marks the page as showing a scanned code and copies only Id and SecurityCode into the
        /// existing VerifyRequest, so the SiteId set by Initialize is kept. Both fields are
        /// overwritten, so a code without a security part replaces any code entered earlier with
        /// the parsed request's default.
        /// </summary>
        public virtual void CodeParsed(DirectApplianceParameter request)
        {
            CodeScanned = true;
            ManualEntry = false;
            ShowInstructions = false;

            VerifyRequest.Id = request.Id;
            VerifyRequest.SecurityCode = request.SecurityCode;
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);

            // Hides the on-screen keyboard through the platform IKeyboardHelper whenever the page
            // is left, so it does not stay open after navigating away.
            DependencyService
                        .Get<IKeyboardHelper>()
                        .HideKeyboard();
        }

        /// <summary>
        /// Prism runs this before OnNavigatedTo. Each key is optional. A missing siteId leaves
        /// VerifyRequest.SiteId untouched and _siteId at Guid.Empty, and a missing verifyPageType
        /// leaves VerifyPageType at its default.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            if (parameters.ContainsKey("siteId"))
            {
                _siteId = parameters.GetValue<Guid>("siteId");
                VerifyRequest.SiteId = _siteId;
            }

            if (parameters.ContainsKey("verifyPageType"))
            {
                VerifyPageType = parameters.GetValue<VerifyPageType>("verifyPageType");

                if (VerifyPageType == VerifyPageType.Manually)
                {
                    LeftImageSource = "back_24px";
                }
            }

            if (parameters.ContainsKey("manualSelected"))
            {
                // IsManualEntry takes the parameter's value, whereas OnNavigatedTo only checks
                // that the key exists before focusing the id field.
                IsManualEntry = parameters.GetValue<bool>("manualSelected");
            }
        }
            
        /// <summary>
        /// Runs on each arrival at the page. An info-card request short-circuits everything else.
        /// Otherwise a passed qr_code is parsed, the id field is focused for manual entry, and in
        /// QRScan mode the scan guard is reset and the camera started or permission requested.
        /// Because this is async void, exceptions are caught and logged here instead of reaching
        /// the caller.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                // If the calling view gives permission to show info cards.
                if (parameters.ContainsKey("showInfoCards") &&
                    parameters.GetValue<bool>("showInfoCards"))
                {
                    // Waits 100 ms, forwards the same parameters to InfoCardPage and returns, so
                    // no parsing or scanning starts on this visit.
                    await Task.Delay(100);
                    await NavigationService.NavigateAsync("InfoCardPage", parameters);
                    return;
                }

                if (parameters.ContainsKey("qr_code"))
                {
                    var code = parameters.GetValue<string>("qr_code");
                    // A code handed over in the parameters is parsed like a camera result, but
                    // verification is not started here; only the Next command or a later scan
                    // triggers it.
                    ParseQrCode(code);
                }

                if (parameters.ContainsKey("manualSelected"))
                {
                    FocusIdAction?.Invoke();
                }

                if (VerifyPageType == VerifyPageType.QRScan)
                {
                    // Clearing the guard re-enables scan handling each time the page is shown,
                    // because ExecuteNextCommandAsync leaves it true after every outcome except a
                    // missing internet connection.
                    CheckingScanResult = false;

                    if (!HasCameraPermission)
                    {
                        await CheckPermissions();
                    }
                    else
                    {  
                        StartScanningAction?.Invoke();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// In QRScan mode this either restarts the scanner or, if permission was not granted, asks
        /// for it again. After ExecuteOpenSettingsCommand, this re-check is how a permission change
        /// made in settings is seen.
        /// </summary>
        public override async void OnResume()
        {
            try
            {
                if (VerifyPageType == VerifyPageType.QRScan)
                {
                    if (HasCameraPermission)
                    {
                        StartScanningAction?.Invoke();
                    }
                    else
                    {
                        await CheckPermissions();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }
        #endregion

        #region Properties
        public bool IsManualEntry
        {
            get => _isManualEntry;
            set
            {
                if (_isManualEntry == value)
                    return;

                _isManualEntry = value;
                OnPropertyChanged();
            }
        }
        private bool _isManualEntry = false;


        /// <summary>
        /// Guard for QRScan mode. ExecuteNextCommandAsync sets it to true as soon as it starts, so
        /// further scan results return immediately. It goes back to false only when there is no
        /// internet connection and in OnNavigatedTo for QRScan mode.
        /// </summary>
        public bool CheckingScanResult
        {
            get => _checkingScanResult;
            set
            {
                if (_checkingScanResult == value)
                    return;

                _checkingScanResult = value;
                OnPropertyChanged();
            }
        }
        private bool _checkingScanResult;

        public bool ContinueScanning
        {
            get => _continueScanning;
            set
            {
                if (_continueScanning == value)
                    return;

                _continueScanning = value;
                OnPropertyChanged();
            }
        }
        private bool _continueScanning = true;

        /// <summary>
        /// Name of the left image: clear_24px by default, switched to back_24px by Initialize in
        /// Manually mode.
        /// </summary>
        public string LeftImageSource
        {
            get => _leftImageSource;
            set
            {
                if (string.Equals(_leftImageSource, value, StringComparison.Ordinal))
                    return;

                _leftImageSource = value;
                OnPropertyChanged();
            }
        }
        private string _leftImageSource = "clear_24px";

        /// <summary>
        /// CheckPermissions sets this to true after a non-granted result and to false after a
        /// granted one.
        /// </summary>
        public bool CameraPermissionDenied
        {
            get => _cameraPermissionDenied;
            set
            {
                if (_cameraPermissionDenied == value)
                    return;

                _cameraPermissionDenied = value;
                OnPropertyChanged();
            }
        }
        private bool _cameraPermissionDenied;

        /// <summary>
        /// Last status returned by the permission service; only Granted turns on scanning.
        /// </summary>
        public PermissionStatus PermissionStatus
        {
            get => _permissionStatus;
            set
            {
                if (_permissionStatus == value)
                    return;

                _permissionStatus = value;
                OnPropertyChanged();
            }
        }
        private PermissionStatus _permissionStatus;

        #endregion

        #region Commands
        /// <summary>
        /// Pushes InfoCardPage with the find-QR title and card list. Testing CanNavigate first and
        /// restoring it in finally means a second tap during navigation does nothing, and a failed
        /// navigation still re-enables the commands.
        /// </summary>
        private async void ExecuteShowInfocardsCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the show info cards button. Site Id: {_siteId}.");
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var param = new NavigationParameters
                    {
                        { "pageTitle", Resx.LanguageResources.FindQRTitle },
                        { "cardsList", InfoCardLists.FindQRCodeInfoCards }
                    };

                    await NavigationService.NavigateAsync("InfoCardPage", param);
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

        /// <summary>
        /// Goes back one page, using the same CanNavigate test-and-restore pattern as the info-card
        /// handler.
        /// </summary>
        private async void ExecuteBackCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the back button. Site Id: {_siteId}.");
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    await NavigationService.GoBackAsync();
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

        /// <summary>
        /// Clears CanNavigate without testing it first, relying on the command's CanExecute. It
        /// only navigates back one page; no scanner action is invoked here.
        /// </summary>
        public virtual async void ExecuteStartScanCommand(object obj)
        {
            CanNavigate = false;

            try
            {
                Logger.LogEvent($"User has pressed scan QR button button.");
                await NavigationService.GoBackAsync();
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

        /// <summary>
        /// Opens the platform settings for this app through the IAppSettings dependency service.
        /// The call is synchronous, so CanNavigate is false only while it runs.
        /// </summary>
        public void ExecuteOpenSettingsCommand(object obj)
        {
            CanNavigate = false;

            try
            {
                Logger.LogEvent($"User has pressed open settings button.");
                DependencyService.Get<IAppSettings>().OpenAppSettings();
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

        /// <summary>
        /// Invokes the view's refocus delegate; if the view has not set it, nothing happens.
        /// </summary>
        public void ExecuteRefocusCommand(object obj)
        {
            CanNavigate = false;

            try
            {
                RefocusScanningAction?.Invoke();
                Logger.LogEvent($"User has pressed refocus button.");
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

        /// <summary>
        /// Pushes AddApplianceManuallyPage with verifyPageType Manually, manualSelected true and
        /// the current site id. Initialize and OnNavigatedTo read these same keys, so a page built
        /// on this view model opens in manual mode with the id field focused.
        /// </summary>
        private async void ExecuteManualEntryCommand(object obj)
        {
            {
                Logger.LogEvent($"User has pressed the manual entry button. Site Id: {_siteId}.");
                if (CanNavigate)
                {
                    CanNavigate = false;

                    try
                    {
                        var navParams = new NavigationParameters
                        {
                            { "verifyPageType", VerifyPageType.Manually },
                            { "manualSelected", true },
                            { "siteId", _siteId }
                        };

                        await NavigationService.NavigateAsync("AddApplianceManuallyPage", navParams);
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

        /// <summary>
        /// Validates VerifyRequest, calls the verification API and turns its ResultCode into the
        /// next step. In QRScan mode it returns at once while CheckingScanResult is set, so a
        /// stream of camera results cannot start parallel checks; in Manually mode the guard is set
        /// but not consulted. The body runs only while CanNavigate is true, and finally restores it
        /// on every exit, including early returns.
        /// </summary>
        private async void ExecuteNextCommandAsync(object obj)
        {
            Logger.LogEvent($"User has pressed the next button. Site Id: {_siteId}.");

            if (VerifyPageType == VerifyPageType.QRScan && CheckingScanResult)
                return;

            CheckingScanResult = true;

            if (VerifyPageType == VerifyPageType.QRScan)
            {
                Logger.LogEvent($"Code parsed successfully. Appliance Id {VerifyRequest.Id}");
            }

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Id and SecurityCode must both pass the model's own validation. On failure,
                    // QRScan mode shows the invalid-scan dialog, while Manually mode returns
                    // without showing any dialog from this method.
                    var idAndPinValid = VerifyRequest.ValidateProperty("Id") && VerifyRequest.ValidateProperty("SecurityCode");
                    if (!idAndPinValid)
                    {
                        if (VerifyPageType == VerifyPageType.QRScan)
                        {
                            await ShowSimpleDialogMessage(_dialogMessages.AddAppliance_InvalidApplianceIDScan);
                        }

                        return;
                    }

                    try
                    {
                        // With no internet connection, a toast is shown and the scan guard is
                        // cleared so the next camera result is checked again; no API call is made.
                        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                        {
                            DependencyService.Get<MobileControls.Common.DependancyService.IToast>().ShowToast(Resx.LanguageResources.NoInternetTitle, ToastDuration.Long);
                            CheckingScanResult = false;
                            return;
                        }
                        
                        // The loading indicator is disposed when this block exits. It therefore
                        // stays up through the API call and the following navigation or dialog,
                        // and is removed even if an exception escapes to the catch below.
                        using (_dialogs.Loading(Resx.LanguageResources.Verifying))
                        {
                            Logger.LogEvent($"Calling API to get appliance verification result. Site Id: {_siteId}. Appliance Id: {VerifyRequest.Id.Trim()}.");
                            
                            var apiResult = await _apiService.VerifyApplianceIdAndCode(VerifyRequest);

                            // In Prism relative navigation, each leading ../ removes one page from
                            // the stack before the target is pushed. Manual mode removes two pages
                            // and scan mode one. Only cases 1 and 4 use this path; the dialogs are
                            // pushed on top of the current page.
                            var path = "../";

                            if (VerifyPageType == VerifyPageType.Manually)
                            {
                                path = "../../";
                            }

                            // A null apiResult makes the switch value null, which matches no case
                            // and falls to default.
                            switch (apiResult?.ResultCode)
                            {
                                // Code 0 means the id and code were rejected. If the extra info
                                // has InfoType 0 and names an alternative app, a two-paragraph
                                // dialog is pushed, and break skips the generic invalid-id
                                // message.
                                case 0:

                                    // Check if customer is using the wrong app
                                    if ((apiResult.ExtraVerificationInfo != null) &&
                                       (apiResult.ExtraVerificationInfo.InfoType == 0) &&
                                       (apiResult.ExtraVerificationInfo.AlternativeMobileApp != null))
                                    {
                                        Logger.LogEvent($"Appliance Id and pin are invalid. ID entered is valid for {apiResult.ExtraVerificationInfo.AlternativeMobileApp.DisplayName}. Id: {VerifyRequest.Id.Trim()}");
                                        var multiParagrahContentApplianceIdWrongApp = MobileControls.Common.CommonDialogContentTypes.GetMultiParagrah();
                                        multiParagrahContentApplianceIdWrongApp.TextCollection.Add(new MobileControls.Models.Paragraph()
                                        {
                                            Text = string.Format(Resx.LanguageResources.ItLooksLikeYouAreUsingTheWrongApp, apiResult.ExtraVerificationInfo.AlternativeMobileApp.DisplayName)
                                        });
                                        // The second paragraph links to the Play store URL on
                                        // Android and to the Apple URL on every other platform.
                                        multiParagrahContentApplianceIdWrongApp.TextCollection.Add(new MobileControls.Models.Paragraph()
                                        {
                                            Text = string.Format(Resx.LanguageResources.GetTheApp, apiResult.ExtraVerificationInfo.AlternativeMobileApp.DisplayName),
                                            Link = Device.RuntimePlatform == "Android" ? apiResult.ExtraVerificationInfo.AlternativeMobileApp.PlayUrl : apiResult.ExtraVerificationInfo.AlternativeMobileApp.AppleUrl
                                        });
                                        var commonDialogConfigApplianceIdWrongApp = new MobileControls.Models.CommonDialogConfig(multiParagrahContentApplianceIdWrongApp, "ExecuteNextCommandAsync")
                                        {
                                            TitleText = Resx.LanguageResources.InvalidID,
                                            Image = "gr_pop_error"
                                        };
                                        var buttonsApplianceIdWrongApp = new System.Collections.Generic.List<MobileControls.Model.ControlModels.DialogButton>()
                                        {
                                            new MobileControls.Model.ControlModels.DialogButton()
                                            {
                                                ButtonText = Resx.LanguageResources.OKUppercase
                                            }
                                        };
                                        commonDialogConfigApplianceIdWrongApp.Buttons = buttonsApplianceIdWrongApp;

                                        var commonDialogParamApplianceIdWrongApp = new NavigationParameters
                                        {
                                            { "commonDialogConfig", commonDialogConfigApplianceIdWrongApp }
                                        };

                                        await NavigationService.NavigateAsync("CommonDialog", commonDialogParamApplianceIdWrongApp);
                                        break;
                                    }

                                    Logger.LogEvent($"Appliance ID and Pin invalid. Site Id: {_siteId}. Appliance Id: {VerifyRequest.Id.Trim()}.");

                                    await ShowSimpleDialogMessage(_dialogMessages.AddAppliance_InvaidApplianceID);
                                    break;

                                // Code 1 means the id and code are valid. The request is filled
                                // from the appliance the API returned, not from VerifyRequest,
                                // together with this page's site id.
                                case 1:
                                    Logger.LogEvent($"Appliance ID and Pin are valid.  Adding addApplianceRequest to cache for use in future pages. Site Id: {_siteId}. Appliance Id: {apiResult.DirectAppliance?.Id.Trim()}.");

                                    var addApplianceRequest = new AddApplianceRequest
                                    {
                                        Id = apiResult.DirectAppliance.Id,
                                        SecurityCode = apiResult.DirectAppliance.SecurityCode,
                                        ProductModelName = apiResult.DirectAppliance.ProductModelName,
                                        BLEIdentifier = apiResult.DirectAppliance.BLEIdentifier,
                                        SiteId = _siteId
                                    };

                                    // Store initial values in the MVVM cache, so it can be used later in the add/edit page.
                                    // This will help if the user turns off the appliance in the add/edit page and needs to go back
                                    // to this page for Values to be pre-populated..
                                    var loadFromCacheParam = new NavigationParameters
                                    {
                                        { "loadFromCache", true },
                                        { "siteId", _siteId },
                                        { "pageType", AddEditApplianceBlePageType.AddAppliance },
                                        { "addApplianceRequest", addApplianceRequest }
                                    };

                                    await NavigationService.NavigateAsync(path + "AddEditApplianceBle", loadFromCacheParam);

                                    break;

                                // Code 2 means the appliance is already in a zone of the current
                                // site. The dialog's single button waits 100 ms and then returns
                                // to the root page with reloadTab set.
                                case 2:
                                    Logger.LogEvent($"Appliance already linked to a zone in current site. Site Id: {_siteId}. Appliance Id: {apiResult.DirectAppliance?.Id.Trim()}.");

                                    var config = new MobileControls.Models.CommonDialogConfig(
                                        Resx.LanguageResources.ApplianceAlreadyAdded,
                                        Resx.LanguageResources.ApplianceAlreadyAddedDifferentZoneDetail,
                                        caller: "ExecuteNextCommandAsync");

                                    var buttons = new System.Collections.Generic.List<MobileControls.Model.ControlModels.DialogButton>()
                                        {
                                            new MobileControls.Model.ControlModels.DialogButton()
                                            {
                                                ButtonText = Resx.LanguageResources.CheckApplianceList,
                                                IsBold = true,
                                                TextColor = Color.FromHex("#72246C"),
                                                ButtonAction= async () =>
                                                {
                                                    await Task.Delay(100);

                                                    Logger.LogEvent($"Navigating back to root from AddApplianceVerifyViewModel.");
                                                    await NavigationService.GoBackToRootAsync(new NavigationParameters
                                                    {
                                                        { "reloadTab", true }
                                                    });

                                            }
                                            }
                                        };

                                    config.Buttons = buttons;

                                    var param1 = new NavigationParameters
                                    {
                                        { "commonDialogConfig", config }
                                    };

                                        await NavigationService.NavigateAsync("CommonDialog", param1);
                                    break;

                                // Code 3 means the appliance belongs to a different site of this
                                // user. The dialog's button only clears Id and SecurityCode on
                                // VerifyRequest, leaving the user on this page to enter another
                                // appliance. It returns a completed task because ButtonAction
                                // takes a Task-returning delegate.
                                case 3:
                                    Logger.LogEvent($"Appliance already linked to zone in different user site. Site Id: {_siteId}. Appliance Id: {apiResult.DirectAppliance?.Id.Trim()}.");

                                    var configSite = new MobileControls.Models.CommonDialogConfig(
                                        Resx.LanguageResources.ApplianceAlreadyAdded,
                                        Resx.LanguageResources.ApplianceAlreadyAddedDifferentSiteDetail,
                                        caller: "ExecuteNextCommandAsync");

                                    var buttonsSite = new System.Collections.Generic.List<MobileControls.Model.ControlModels.DialogButton>()
                                        {
                                            new MobileControls.Model.ControlModels.DialogButton()
                                            {
                                                ButtonText = Resx.LanguageResources.AddAnotherAppliance,
                                                IsBold = true,
                                                TextColor = Color.FromHex("#72246C"),
                                                ButtonAction= () =>
                                                {
                                                    VerifyRequest.Id = string.Empty;
                                                    VerifyRequest.SecurityCode = string.Empty;
                                                    return Task.CompletedTask;
                                                }
                                            }
                                        };

                                    configSite.Buttons = buttonsSite;

                                    var paramSite = new NavigationParameters
                                    {
                                        { "commonDialogConfig", configSite }
                                    };

                                    await NavigationService.NavigateAsync("CommonDialog", paramSite);
                                    break;

                                // Code 4 means another user already owns the appliance. The
                                // request is built as in case 1 but with
                                // TakeOwnershipFromCurrentPrimaryUser set, and is passed to the
                                // take-ownership page through the same relative path.
                                case 4:
                                    Logger.LogEvent($"Appliance already linked to another user.  Checking if user wants to take ownership. Site Id: {_siteId}. Appliance Id: {apiResult.DirectAppliance?.Id.Trim()}.");

                                    var requestToSend = new AddApplianceRequest
                                    {
                                        Id = apiResult.DirectAppliance.Id,
                                        SecurityCode = apiResult.DirectAppliance.SecurityCode,
                                        ProductModelName = apiResult.DirectAppliance.ProductModelName,
                                        BLEIdentifier = apiResult.DirectAppliance.BLEIdentifier,
                                        SiteId = _siteId,
                                        TakeOwnershipFromCurrentPrimaryUser = true

                                    };

                                    var siteParam = new NavigationParameters
                                    {
                                        { "siteId", _siteId },
                                        { "addApplianceRequest", requestToSend },
                                    };

                                    await NavigationService.NavigateAsync(path + "AddApplianceTakeOwnership", siteParam);
                                    break;

                                // Any other code, including a null result, shows the generic error
                                // dialog and logs the code. With a null result, the interpolated
                                // code in the log is empty.
                                default:
                                    await ShowSimpleDialogMessage(_dialogMessages.AddAppliance_ErrorOccurredAddingAppliance);
                                    Logger.LogEvent($"Error verifying appliance: ID: {VerifyRequest.Id.Trim()}. Result from API {apiResult?.ResultCode}.");
                                    break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from the connectivity check, the API call or the navigations
                        // end here and are passed to HandleError with the generic add-appliance
                        // error message.
                        HandleError(ex, "ExecuteNextCommandAsync", "AddApplianceVerifyViewModel", _dialogMessages.AddAppliance_ErrorOccurredAddingAppliance);
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Opens the fixed help address in the browser through Xamarin.Essentials, using the same
        /// CanNavigate test-and-restore pattern as the navigation handlers.
        /// </summary>
        private void ExecuteHelpLinkCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the help button. Launching AddApplianceQRHelp in browser. Site Id: {_siteId}.");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    try
                    {
                        Browser.OpenAsync(new Uri("https://www.appliancehelp.example"));
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex);
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Always allows scan results, so the scanner command never blocks them itself; duplicate
        /// results are handled in ExecuteNextCommandAsync through CheckingScanResult.
        /// </summary>
        private bool CanExecuteScanCommand(Result obj)
        {
            return true;
        }
        #endregion
    }
}
