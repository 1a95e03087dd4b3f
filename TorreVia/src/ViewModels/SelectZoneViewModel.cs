/*
 * Drives a screen where the user picks one of a site's existing zones, or creates a new zone from
 * a list of predefined zone names, and then applies the action chosen by the incoming mode:
 * copying a schedule to zones, moving appliances, adding an appliance, or moving appliances out of
 * a zone and deleting it. Initialize reads the navigation parameters (site, current zone, mode and
 * its payload), and OnNavigatedTo starts GetZonesAndAppliances, which fills Zones and
 * PredefinedZones from the Akavache LocalMachine cache and the API. The pick, icon and tab-switch
 * commands only change selection state. ZoneSelectedCommand then either runs the mode's handler
 * against SelectedZone or, when SelectedZone is null, creates the drafted zone first. Each
 * successful server call is followed by rewriting the cached "Zones{siteId}" list, so that later
 * reads of that key see the change. CanNavigate stops a command from running again while its first
 * run is still under way.
 */
using Akavache;
using TorreVia.Common.Constants;
using TorreVia.Common.DependancyService;
using TorreVia.Common.Utils;
using TorreVia.Interfaces;
using TorreVia.Model;
using TorreVia.Resx;
using MobileControls.Common;
using MobileControls.Common.DependancyService;
using MobileControls.Common.Extensions;
using MobileControls.Common.Utils;
using MobileControls.Extensions;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    /// <summary>
    /// Uses CanNavigate, NavigationService, _dialogs, HandleError, ShowSimpleDialogMessage and
    /// IsAccessbilityEnabled from BaseViewModel. Nearly every command sets CanNavigate to false on
    /// entry and back to true in a finally block.
    /// </summary>
    public class SelectZoneViewModel : BaseViewModel
    {
        /// <summary>
        /// Raised in the load subscriber only when the zone list is empty after filtering, just
        /// before the view switches to the create tab.
        /// </summary>
        public event EventHandler LoadComplete;

        /// <summary>
        /// Supplies every server call here: zone list, predefined names, create, delete, moving
        /// appliances, schedule update and adding an appliance.
        /// </summary>
        private readonly IApiService _apiService;

        /// <summary>
        /// Holds the title and detail pairs passed to error and confirmation dialogs.
        /// RemoveThisZonePopup.Detail is also used as a format string for the zone name.
        /// </summary>
        private readonly DialogMessages _dialogMessages;

        private bool _hasNoZones;
        /// <summary>
        /// Recomputed after every load from Zones.Count, so it follows the filtered list, which
        /// leaves out the current zone.
        /// </summary>
        public bool HasNoZones
        {
            get
            {
                return _hasNoZones;
            }

            set
            {
                if (_hasNoZones == value) return;

                SetProperty(ref _hasNoZones, value);
            }
        }

        private bool _showSetScheduleButton;
        /// <summary>
        /// Set only in HandleCopyScheduleTo. It stays true while at least one zone in Zones is
        /// ticked.
        /// </summary>
        public bool ShowSetScheduleButton
        {
            get
            {
                return _showSetScheduleButton;
            }

            set
            {
                if (_showSetScheduleButton == value) return;

                SetProperty(ref _showSetScheduleButton, value);
            }
        }

        private bool _isPredefinedZoneSelected;
        /// <summary>
        /// Part of HasChoiceOnOpenTab on the create tab, so its setter also raises a change for
        /// that computed property.
        /// </summary>
        public bool IsPredefinedZoneSelected
        {
            get
            {
                return _isPredefinedZoneSelected;
            }

            set
            {
                if (_isPredefinedZoneSelected == value) return;

                SetProperty(ref _isPredefinedZoneSelected, value);
                OnPropertyChanged(nameof(HasChoiceOnOpenTab));
            }
        }

        /// <summary>
        /// Empty-state text chosen per mode in Initialize. CopyScheduleTo uses a different text
        /// from the appliance and delete modes.
        /// </summary>
        private string _noZoneDetail;

        /// <summary>
        /// Counts failed attempts on this screen: create, move, add and delete-flow errors each add
        /// one. Only HandleCreateZone sends it, as the RetryCount of the AddZoneRequest.
        /// </summary>
        private int _retryCount;

        /// <summary>
        /// Index of the highlighted icon: kitchen 1, bed 2, livingroom 3, room 4, bath 5. It is 0
        /// while the My zones tab hides the draft.
        /// </summary>
        private int _selectedZoneImageInt;

        public Action<DirectZone> OnSelected
        {
            get => _onSelected;
            set
            {
                if (Equals(_onSelected, value)) { return; }
                _onSelected = value;
                OnPropertyChanged(nameof(OnSelected));

            }
        }

        private DirectZone _selectedZone;

        /// <summary>
        /// Set once in Initialize from "selectZoneMode". It decides the texts, whether predefined
        /// names load, and which handler the primary command calls.
        /// </summary>
        private SelectZoneMode _selectZoneMode;

        private bool _hasNoZoneNamesAvailable;

        private bool _showTitle;

        private bool _zoneSelected;

        private string _subtitle;
        private string _title;

        /// <summary>
        /// Turned on only in AddAppliance mode.
        /// </summary>
        private bool _isBackButton = false;

        /// <summary>
        /// Starts as the Move text. Initialize replaces it only in AddAppliance mode.
        /// </summary>
        private string _buttonText = LanguageResources.Move;

        /// <summary>
        /// Hold the state of the tab the user left. storedNewZone is the draft new zone and
        /// storedSelectedZone the zone picked on My zones, so switching tabs back and forth
        /// restores each choice.
        /// </summary>
        private DirectZone storedNewZone, storedSelectedZone;

        private ESelectOrCreateZone _selectOrCreate;

        private ObservableCollection<DirectZone> _zones;

        private Action<DirectZone> _onSelected;

        private ICommand _zoneSelectedCommand;
        private ICommand _switchSelectOrCreateZoneCommand;
        private ICommand _closeCommand;
        private ICommand _predefinedZoneSelectedCommand;
        private ICommand _saveCommand;
        private ICommand _iconSelectedCommand;
        private ICommand _zonePickedCommand;
        private ICommand _showInfocardsCommand;

        /// <summary>
        /// The draft of the zone to create, with its icon and predefined name. It is null while the
        /// My zones tab is shown and comes back from storedNewZone on the create tab.
        /// </summary>
        private DirectZone _zoneDetails;

        /// <summary>
        /// An empty request until AddAppliance mode replaces it with the one passed in. ZoneId is
        /// filled in just before AddAppliance sends it.
        /// </summary>
        private AddApplianceRequest _addApplianceRequest = new AddApplianceRequest();

        /// <summary>
        /// The predefined names still free to use. GetZonesAndAppliances replaces the collection
        /// with a filtered list, and the selection commands rebuild it so item ticks redraw.
        /// </summary>
        private ObservableCollection<PredefinedZone> _predefinedZones = new ObservableCollection<PredefinedZone>();

        /// <summary>
        /// Ids of the appliances to move, passed in by the move and delete modes. It starts empty,
        /// so the Count checks read zero in modes that pass none.
        /// </summary>
        private List<string> _selectedAppliances =new List<string>();

        private Guid _siteId;

        /// <summary>
        /// The zone the user is leaving or deleting. It stays Guid.Empty unless "currentZoneId" is
        /// passed, and when set that zone is left out of the list.
        /// </summary>
        private Guid _currentZoneId;

        /// <summary>
        /// Every command property below raises a change only when a different command instance is
        /// assigned. The constructor assigns each once.
        /// </summary>
        public ICommand ZoneSelectedCommand { get => _zoneSelectedCommand; set { if (Equals(_zoneSelectedCommand, value)) { return; } _zoneSelectedCommand = value; OnPropertyChanged(nameof(ZoneSelectedCommand)); } }
        public ICommand SwitchSelectOrCreateZoneCommand { get => _switchSelectOrCreateZoneCommand; set { if (Equals(_switchSelectOrCreateZoneCommand, value)) { return; } _switchSelectOrCreateZoneCommand = value; OnPropertyChanged(nameof(SwitchSelectOrCreateZoneCommand)); } }
        public ICommand CloseCommand { get => _closeCommand; set { if (Equals(_closeCommand, value)) { return; } _closeCommand = value; OnPropertyChanged(nameof(CloseCommand)); } }

        public ICommand PredefinedZoneSelectedCommand { get => _predefinedZoneSelectedCommand; set { if (Equals(_predefinedZoneSelectedCommand, value)) { return; } _predefinedZoneSelectedCommand = value; OnPropertyChanged(nameof(PredefinedZoneSelectedCommand)); } }
        public ICommand SaveCommand { get => _saveCommand; set { if (Equals(_saveCommand, value)) { return; } _saveCommand = value; OnPropertyChanged(nameof(SaveCommand)); } }
        public ICommand IconSelectedCommand { get => _iconSelectedCommand; set { if (Equals(_iconSelectedCommand, value)) { return; } _iconSelectedCommand = value; OnPropertyChanged(nameof(IconSelectedCommand)); } }
        public ICommand ZonePickedCommand { get => _zonePickedCommand; set { if (Equals(_zonePickedCommand, value)) { return; } _zonePickedCommand = value; OnPropertyChanged(nameof(ZonePickedCommand)); } }
        public ICommand ShowInfocardsCommand { get => _showInfocardsCommand; set { if (Equals(_showInfocardsCommand, value)) { return; } _showInfocardsCommand = value; OnPropertyChanged(nameof(ShowInfocardsCommand)); } }

        /// <summary>
        /// Replaced as a whole on each load. Each item's IsSelected is the tick state that the pick
        /// and copy handlers read and write.
        /// </summary>
        public ObservableCollection<DirectZone> Zones
        {
            get => _zones;
            set
            {
                if (Equals(_zones, value)) { return; }
                SetProperty(ref _zones, value);
            }
        }

        public ObservableCollection<PredefinedZone> PredefinedZones
        {
            get => _predefinedZones;
            set
            {
                if (Equals(_predefinedZones, value)) { return; }
                SetProperty(ref _predefinedZones, value);
            }
        }

        /// <summary>
        /// The schedule being copied, read only in CopyScheduleTo mode. ExecuteSaveCommand sends
        /// its Id and writes it into the cached zones.
        /// </summary>
        private DirectSchedule _selectedSchedule;

        /// <summary>
        /// A null value is the signal for ExecuteZoneSelectedCommand to take the create-zone path
        /// instead of a mode handler.
        /// </summary>
        public DirectZone SelectedZone
        {
            get => _selectedZone;
            set
            {
                if (Equals(_selectedZone, value)) { return; }
                SetProperty(ref _selectedZone, value);

            }
        }

        public string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal)) { return; }
                SetProperty(ref _title, value);

            }
        }

        public string ButtonText
        {
            get => _buttonText;
            set
            {
                if (string.Equals(_buttonText, value, StringComparison.Ordinal)) { return; }
                SetProperty(ref _buttonText, value);

            }
        }

        /// <summary>
        /// HasChoiceOnOpenTab depends on the open tab, so each change also raises a change for it.
        /// </summary>
        public ESelectOrCreateZone SelectOrCreateZone
        {
            get => _selectOrCreate;
            set
            {
                if (_selectOrCreate == value) { return; }
                SetProperty(ref _selectOrCreate, value);
                OnPropertyChanged(nameof(HasChoiceOnOpenTab));
            }
        }

        public string Subtitle
        {
            get => _subtitle;
            set
            {
                if (string.Equals(_subtitle, value, StringComparison.Ordinal)) { return; }
                SetProperty(ref _subtitle, value);

            }
        }

        public string NoZoneDetail
        {
            get => _noZoneDetail;
            set
            {
                if (string.Equals(_noZoneDetail, value, StringComparison.Ordinal)) { return; }
                SetProperty(ref _noZoneDetail, value);

            }
        }

        public int SelectedZoneImageInt
        {
            get => _selectedZoneImageInt;
            set
            {
                if (_selectedZoneImageInt == value) { return; }
                SetProperty(ref _selectedZoneImageInt, value);
            }
        }

        public DirectZone ZoneDetails
        {
            get => _zoneDetails;
            set
            {
                if (Equals(_zoneDetails, value)) { return; }
                SetProperty(ref _zoneDetails, value);

            }
        }

        public bool HasNoZoneNamesAvailable
        {
            get => _hasNoZoneNamesAvailable;
            set
            {
                if (_hasNoZoneNamesAvailable == value) { return; }
                SetProperty(ref _hasNoZoneNamesAvailable, value);
            }
        }

        public bool IsBackButton
        {
            get => _isBackButton;
            set
            {
                if (_isBackButton == value) { return; }
                SetProperty(ref _isBackButton, value);
            }
        }

        /// <summary>
        /// The open tab has a choice: an existing zone on My zones, a new zone's name on Create zone.
        /// </summary>
        public bool HasChoiceOnOpenTab => SelectOrCreateZone == ESelectOrCreateZone.MyZones ? ZoneSelected : IsPredefinedZoneSelected;

        /// <summary>
        /// Set only by ExecuteZonePickedCommand, and only to true. On the My zones tab it makes
        /// HasChoiceOnOpenTab true.
        /// </summary>
        public bool ZoneSelected
        {
            get => _zoneSelected;
            set
            {
                if (_zoneSelected == value) { return; }
                SetProperty(ref _zoneSelected, value);
                OnPropertyChanged(nameof(HasChoiceOnOpenTab));
            }
        }

        /// <summary>
        /// True only when the filtered list holds at least one zone.
        /// </summary>
        public bool ShowTitle
        {
            get => _showTitle;
            set
            {
                if (_showTitle == value) { return; }
                SetProperty(ref _showTitle, value);
            }
        }

        /// <summary>
        /// ZonePickedCommand and SwitchSelectOrCreateZoneCommand are typed commands, so their
        /// binding parameters must be a DirectZone and an ESelectOrCreateZone. The others take a
        /// plain object.
        /// </summary>
        public SelectZoneViewModel(INavigationService navigationService, IApiService apiService,
             DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;

            _apiService = apiService;

            ZoneSelectedCommand = new Command(ExecuteZoneSelectedCommand);
            ShowInfocardsCommand = new Command(ExecuteShowInfocardsCommand);
            CloseCommand = new Command(ExecuteCloseCommand);
            SaveCommand = new Command(ExecuteSaveCommand);
            IconSelectedCommand = new Command(ExecuteIconSelectedCommand);
            PredefinedZoneSelectedCommand = new Command(ExecutePredefinedZoneSelectedCommand);
            ZonePickedCommand = new Command<DirectZone>((zone) => ExecuteZonePickedCommand(zone));
            SwitchSelectOrCreateZoneCommand = new Command<ESelectOrCreateZone>((option) => ExecuteSwitchSelectOrCreateZoneCommand(option));
        }

        /// <summary>
        /// Missing keys leave the field defaults: Guid.Empty ids, an empty appliance list and the
        /// default mode. Each mode case reads its own payload key and fills in the title, subtitle
        /// and empty-state text.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            if (parameters.ContainsKey("siteId"))
            {
                _siteId = parameters.GetValue<Guid>("siteId");
            }

            if (parameters.ContainsKey("currentZoneId"))
            {
                _currentZoneId = parameters.GetValue<Guid>("currentZoneId");
            }

            if (parameters.ContainsKey("selectZoneMode"))
            {
                _selectZoneMode = parameters.GetValue<SelectZoneMode>("selectZoneMode");

                switch (_selectZoneMode)
                {
                    case SelectZoneMode.CopyScheduleTo:
                        Title = LanguageResources.SetScheduleForZones;
                        Subtitle = LanguageResources.SelectTheZonesToApplyScheduleTo;
                        // Read without a ContainsKey check, so CopyScheduleTo callers are expected
                        // to pass "selectedSchedule".
                        _selectedSchedule = parameters.GetValue<DirectSchedule>("selectedSchedule");
                        NoZoneDetail = LanguageResources.YouDontHaveAnyZonesYet;
                        break;
                    case SelectZoneMode.MoveSingleAppliance:
                        Title = LanguageResources.ChangeZone;
                        Subtitle = LanguageResources.SelectTheZoneYouWantToMoveTheApplianceTo;
                        _selectedAppliances = parameters.GetValue<List<string>>("selectedAppliances");
                        NoZoneDetail = LanguageResources.NoOtherZonesDetail;
                        break;
                    case SelectZoneMode.AddAppliance:
                        IsBackButton = true;
                        ButtonText = LanguageResources.SelectZone;
                        Title = LanguageResources.SelectZone;
                        _addApplianceRequest = parameters.GetValue<AddApplianceRequest>("addApplianceRequest");
                        NoZoneDetail = LanguageResources.NoOtherZonesDetail;
                        break;
                    // MoveMultipleAppliances and DeleteZone share one setup. In both, the
                    // appliances in the list are moved to the chosen zone.
                    case SelectZoneMode.MoveMultipleAppliances:
                    case SelectZoneMode.DeleteZone:
                        Title = LanguageResources.SelectZone;
                        Subtitle = LanguageResources.SelectTheZoneYouWantToMoveTheAppliancesTo;
                        _selectedAppliances = parameters.GetValue<List<string>>("selectedAppliances");
                        NoZoneDetail = LanguageResources.NoOtherZonesDetail;
                        break;
                }
            }

            // The initial icon index matches the kitchen icon that
            // ExecutePredefinedZoneSelectedCommand gives a new draft.
            SelectedZoneImageInt = 1;
        }

        /// <summary>
        /// Loads only when this navigation carries both "siteId" and "selectZoneMode", so coming
        /// back to the page from a dialog without them does not reload. force: true makes the load
        /// always hit the server.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                if (parameters.ContainsKey("siteId") && parameters.ContainsKey("selectZoneMode"))
                {
                    // Not awaited. GetZonesAndAppliances subscribes and returns at once, so later
                    // failures reach its error callback and not this catch.
                    GetZonesAndAppliances(force: true);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedTo), nameof(SelectZoneViewModel));
            }
        }

        /// <summary>
        /// Gets the zones and their appliances for the site from the server
        /// </summary>
        public async Task<List<DirectZone>> GetZonesAndAppliancesFromServer()
        {
            // Throws instead of returning empty. Inside GetAndFetchLatest this turns into an error
            // on the observable and is passed to HandleError.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                throw new NoInternetException("No internet");
            }

            Logger.LogEvent($"Calling API to get zones for site. Site Id: {_siteId}.", nameof(GetZonesAndAppliancesFromServer), nameof(SelectZoneViewModel));

            var zones = await _apiService.GetZonesForSite(_siteId);

            // The count is logged with ?. because the API may return null. The load subscriber
            // turns a null into an empty list.
            Logger.LogEvent($"Api returned successfully. Number of zones: {zones?.Count}", nameof(GetZonesAndAppliancesFromServer), nameof(SelectZoneViewModel));

            return zones;
        }

        public async Task<List<PredefinedZone>> GetPredefinedZonesFromServer()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                throw new NoInternetException("No internet");
            }

            Logger.LogEvent($"Calling API to get PredefinedZones from server.", nameof(GetPredefinedZonesFromServer), "DialogSFPickerViewModel");

            var predefinedZones = await _apiService.GetPredefinedZones();

            Logger.LogEvent($"Successfully returned from API. Number of predefined zones: {predefinedZones.Count}", nameof(GetPredefinedZonesFromServer), "DialogSFPickerViewModel");
            // Sorted by Order so the names appear in the server's intended sequence, not the order
            // they arrive in.
            return predefinedZones.OrderBy(x => x.Order).ToList();
        }

        /// <summary>
        /// Ticks only the picked zone and clears the rest, so at most one zone shows as selected on
        /// the My zones tab.
        /// </summary>
        void ExecuteZonePickedCommand(DirectZone selected)
        {
            try
            {
                SelectedZone = selected;

                foreach (var zone in Zones)
                {
                    zone.IsSelected = zone == selected;
                }

                ZoneSelected = true;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteZonePickedCommand), nameof(SelectZoneViewModel));
            }
        }

        /// <summary>
        /// The CanNavigate check keeps a double tap from pushing the info card page twice. The
        /// finally block opens the guard again even if navigation throws.
        /// </summary>
        private async void ExecuteShowInfocardsCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the open info card button.", nameof(ExecuteShowInfocardsCommand), nameof(SelectZoneViewModel));

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var param = new NavigationParameters
                    {
                        { "cardsList", TorreVia.Common.Constants.InfoCardLists.AddZoneInfoCards }
                    };

                    await NavigationService.NavigateAsync("InfoCardPage", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteShowInfocardsCommand), nameof(SelectZoneViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Handles a tap on a predefined name. It makes sure a draft zone exists, syncs the icon
        /// index to the draft, moves the tick to the tapped name, copies that name into the draft,
        /// and clears any existing-zone pick. The cleared pick means the primary command will
        /// create a zone.
        /// </summary>
        private void ExecutePredefinedZoneSelectedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // A draft is created only the first time. After that, storedNewZone keeps the
                    // draft the user has already been editing.
                    if (storedNewZone == null)
                    {
                        // The new zone gets the kitchen icon shown before the user picks one.
                        ZoneDetails = new DirectZone() { Icon = "zones_kitchen_24px" };
                        storedNewZone = ZoneDetails;
                    }

                    // The same icon-to-index mapping appears in ExecuteIconSelectedCommand and
                    // ExecuteSwitchSelectOrCreateZoneCommand, so all three must change together.
                    // An unknown icon leaves the index as it was.
                    switch (ZoneDetails.Icon)
                    {
                        case "zones_kitchen_24px":
                            SelectedZoneImageInt = 1;
                            break;

                        case "zones_bed_24px":
                            SelectedZoneImageInt = 2;
                            break;

                        case "zones_livingroom_24px":
                            SelectedZoneImageInt = 3;
                            break;

                        case "zones_room_24px":
                            SelectedZoneImageInt = 4;
                            break;

                        case "zones_bath_24px":
                            SelectedZoneImageInt = 5;
                            break;
                    }

                    // Every item this yields is currently selected, so flipping IsSelected clears
                    // it. Together with the next steps, at most one name stays ticked.
                    var previouslySelectedZones = PredefinedZones.Where(x => x.IsSelected);

                    foreach(var predefinedZone in previouslySelectedZones)
                    {
                        predefinedZone.IsSelected = !predefinedZone.IsSelected;
                    }

                    var selectedZone = obj as PredefinedZone;

                    // selects the zone if it is not deselecting it
                        if (selectedZone != null)
                    {
                       // The list entry is found by Id and ticked along with the passed object, so
                       // the item shown in PredefinedZones carries the tick.
                       var selectedPredefinedZone = PredefinedZones.FirstOrDefault(x=>x.Id == selectedZone.Id);
                        selectedPredefinedZone.IsSelected = true;
                        selectedZone.IsSelected = true;

                        ZoneDetails.PredefinedZone = new PredefinedZone() { Id = selectedZone.Id, Name=selectedZone.Name };
                        // The draft keeps the name both as an object and as an int id.
                        // HandleCreateZone validates and sends PredefinedZoneId, and copies
                        // PredefinedZone onto the created zone.
                        ZoneDetails.PredefinedZoneId = Convert.ToInt32(selectedZone.Id);
                    }

                   var value = PredefinedZones.ToList().Select(c =>
                    {
                        return c;
                    })
                    ;


                    // Set after any tap that gets this far, which turns HasChoiceOnOpenTab on for
                    // the create tab.
                    IsPredefinedZoneSelected = true;

                    // this is a hack for to force the UI to update the selected icon
                    // It wasn't working by simply calling OnPropertyChanged("PredefinedZones")
                    // This code recreates the collection and applies the changes in the selectedstates!?!
                    PredefinedZones = new ObservableCollection<PredefinedZone>(value.ToList());

                    // Clearing the existing-zone pick sends the next primary-command tap to
                    // HandleCreateZone.
                    SelectedZone = null;

                    foreach (var zone in Zones)
                    {
                        zone.IsSelected = false;
                    }

                    if (IsAccessbilityEnabled)
                    {
                        DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{selectedZone.Name} {LanguageResources.Selected}");
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecutePredefinedZoneSelectedCommand), "AddZoneViewModel");
                }
                finally
                {
                    CanNavigate = true;

                }
            }
        }

        /// <summary>
        /// The icon name arrives as the command parameter. The method creates a draft if none
        /// exists, then sets both the draft's Icon and the highlighted index. The log line runs
        /// before the CanNavigate check, so it records taps that are then ignored.
        /// </summary>
        void ExecuteIconSelectedCommand(object obj)
        {
            Logger.LogEvent($"User has selected an icon for zone. Site Id: {ZoneDetails?.SiteId}. Zone Id: NEW ZONE. Zone Icon: {obj}", nameof(ExecuteIconSelectedCommand), nameof(SelectZoneViewModel));

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // A draft exists already when ZoneDetails or storedNewZone is set, and in that
                    // case nothing new is made.
                    if (ZoneDetails == null && storedNewZone == null)
                    {
                        ZoneDetails = new DirectZone();
                        storedNewZone = ZoneDetails;
                    }

                    var iconName = obj.ToString();
                    switch (iconName)
                    {
                        case "zones_kitchen_24px":
                            SelectedZoneImageInt = 1;
                            break;

                        case "zones_bed_24px":
                            SelectedZoneImageInt = 2;
                            break;

                        case "zones_livingroom_24px":
                            SelectedZoneImageInt = 3;
                            break;

                        case "zones_room_24px":
                            SelectedZoneImageInt = 4;
                            break;

                        case "zones_bath_24px":
                            SelectedZoneImageInt = 5;
                            break;
                    }

                    // Stores the raw parameter string, so a name not in the switch is still saved
                    // on the draft but leaves the index unchanged.
                    ZoneDetails.Icon = iconName;

                    if (IsAccessbilityEnabled)
                    {
                        DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{ IconToVoiceHelper.GetIconVoiceOver(iconName)} {LanguageResources.Selected}");
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteIconSelectedCommand), "AddZoneViewModel");
                }
                finally
                {
                    CanNavigate = true;

                }
            }
        }

        /// <summary>
        /// GetAndFetchLatest emits the cached list first, if one exists, and then the fetched list
        /// when the predicate allows a fetch. The fetched list also replaces the cache entry, so
        /// the subscriber can run twice for one call.
        /// </summary>
        private void GetZonesAndAppliances(bool force = false)
        {
            Logger.LogEvent($"Executing {nameof(GetZonesAndAppliances)}. Site Id: {_siteId}", nameof(GetZonesAndAppliances), nameof(SelectZoneViewModel));

            try
            {
                var cache = BlobCache.LocalMachine;

                cache.GetAndFetchLatest(key: $"Zones{_siteId}",
                  fetchFunc: GetZonesAndAppliancesFromServer,
                  fetchPredicate: offset =>
                  {
                      var cacheAge = DateTimeOffset.Now - offset;
                      // Example: with force false, a cache entry written 30 hours ago is refetched
                      // and one written 2 hours ago is not. With force true the server is always
                      // called.
                      var fetch = force || cacheAge > new TimeSpan(hours: 24, 00, 00);
                      return fetch;
                  }).Subscribe(async (zonesAndAppliances) =>
                  {
                      if (zonesAndAppliances != null)
                      {
                          // The current zone is kept aside only to reserve its predefined name
                          // below. It is removed from the list so the user cannot choose the zone
                          // they are leaving.
                          DirectZone currentZone = null;

                          if (_currentZoneId != Guid.Empty)
                          {
                              currentZone = zonesAndAppliances.FirstOrDefault(x => x.Id == _currentZoneId);

                              zonesAndAppliances = zonesAndAppliances.Where(x=>x.Id!= _currentZoneId).ToList();
                          }

                          ShowTitle = zonesAndAppliances.Count > 0;

                          // re-apply the any selected zones that were previously selected
                          if (Zones != null && Zones.Any(x => x.IsSelected))
                          {
                              // The subscriber can run a second time with fresh server data. Ticks
                              // from the earlier list are copied onto the new objects by Id so
                              // they survive the swap.
                              foreach (var zone in Zones.Where(x => x.IsSelected))
                              {
                                  var z = zonesAndAppliances.FirstOrDefault(x => x.Id == zone.Id);
                                  if (z != null)
                                  {
                                      z.IsSelected = true;
                                  }
                              }
                          }

                          // The collection holds the same objects as zonesAndAppliances, so the
                          // subtext set in the next loop still shows on the displayed items.
                          Zones = new ObservableCollection<DirectZone>(zonesAndAppliances);

                          foreach (var zone in zonesAndAppliances)
                          {
                              // Example: a zone with 1 appliance gets "1 " plus ProductLowercase,
                              // and one with 3 gets "3 " plus ProductsLowercase. DirectAppliances
                              // must not be null.
                              zone.ZoneSubText = $"{zone.DirectAppliances.Count} {(zone.DirectAppliances.Count == 1 ? LanguageResources.ProductLowercase : LanguageResources.ProductsLowercase)}";
                          }

                          // CopyScheduleTo offers no zone creation, so predefined names are
                          // neither loaded nor filtered in that mode.
                          if(_selectZoneMode != SelectZoneMode.CopyScheduleTo)
                          {
                            // Names already taken by the remaining zones are left out. The current
                            // zone's name is added next because that zone was removed from Zones
                            // above.
                            var predefinedZoneIdsToExclude = Zones.Where(x => x.PredefinedZoneId.HasValue).Select(x => x.PredefinedZoneId.Value).ToList();
                            var predefinedZones = await GetPredefinedZones();

                              if (currentZone != null && currentZone.PredefinedZone != null && !predefinedZoneIdsToExclude.Contains(currentZone.PredefinedZoneId.Value))
                              {
                                    predefinedZoneIdsToExclude.Add(currentZone.PredefinedZoneId.Value);
                              }

                              // Example: with 5 predefined names, 4 used by listed zones and 1 by
                              // the current zone, both counts are 5, so no name is free and the
                              // flag is set. If GetPredefinedZones fails and no zone uses a name,
                              // both counts are 0 and the flag is set too.
                              if (predefinedZoneIdsToExclude.Count == predefinedZones.Count)
                        {
                            HasNoZoneNamesAvailable = true;
                            SelectOrCreateZone = ESelectOrCreateZone.CreateZone;
                        }
                        else
                        {
                         PredefinedZones = new ObservableCollection<PredefinedZone>(predefinedZones.Where(x => !predefinedZoneIdsToExclude.Contains(x.Id)).ToList());
                        }
                        } 
                      }
                      else
                      {
                          // A null from the cache or the server is treated as a site with no
                          // zones.
                          ShowTitle = false;
                        Zones = new ObservableCollection<DirectZone>();
                      }

                      // With nothing to choose, the view is sent to the create tab and
                      // LoadComplete is raised for the page.
                      if (Zones.Count < 1)
                      {
                        HasNoZones = true;
                        LoadComplete?.Invoke(this, EventArgs.Empty);
                        SelectOrCreateZone = ESelectOrCreateZone.CreateZone;
                      }
                      else
                      {
                          HasNoZones = false;
                      }

                        Logger.LogEvent($"Displaying {Zones.Count} zones. Site Id: {_siteId}", nameof(GetZonesAndAppliances), nameof(SelectZoneViewModel));
                  }, err =>
                  {
                      // Receives fetch errors, including the NoInternetException thrown by
                      // GetZonesAndAppliancesFromServer. Any emission the cache produced earlier
                      // is still on screen.
                      HandleError(err, nameof(GetZonesAndAppliances), nameof(SelectZoneViewModel));

                  });
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(GetZonesAndAppliances), nameof(SelectZoneViewModel));
            }
        }

        /// <summary>
        /// Reads the shared "PredefinedZones" cache entry. A missing key becomes an empty list
        /// through Catch, and an empty list triggers a server fetch. Any failure is logged and an
        /// empty collection is returned, which the caller treats as no names being free.
        /// </summary>
        private async Task<ObservableCollection<PredefinedZone>> GetPredefinedZones()
        {
            Logger.LogEvent($"Executing {nameof(GetPredefinedZones)}. Site Id: {ZoneDetails?.SiteId}.", nameof(GetPredefinedZones), "AddZoneViewModel");
            try
            {
                var cache = BlobCache.LocalMachine;

                List<PredefinedZone> predefinedZones = await cache.GetObject<List<PredefinedZone>>(key: $"PredefinedZones").Catch(Observable.Return(new List<PredefinedZone>()));

                if (predefinedZones == null || predefinedZones.Count < 1)
                {
                    predefinedZones = await GetPredefinedZonesFromServer();
                    // The fetched list is stored with a 24-hour TimeSpan. Ticks are copied onto it
                    // below only on this server path, because a cached list is returned as read.
                    await cache.InsertObject(key: $"PredefinedZones", predefinedZones, new TimeSpan(hours: 24, 00, 00));

                    if (predefinedZones != null && PredefinedZones != null && PredefinedZones.Any(x => x.IsSelected))
                    {
                        foreach (var zone in PredefinedZones.Where(x => x.IsSelected))
                        {
                            var selectedZone = predefinedZones.FirstOrDefault(x => x.Id == zone.Id);
                            if (selectedZone != null)
                            {
                                selectedZone.IsSelected = true;
                            }
                        }
                    }
                }

                return new ObservableCollection<PredefinedZone>(predefinedZones);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(GetPredefinedZones), "DialogSFPickerViewModel");
                return new ObservableCollection<PredefinedZone>();
            }
        }

        /// <summary>
        /// Saves the tab being left and restores the tab being opened. Example: pick zone A, then
        /// switch to Create: A goes into storedSelectedZone and SelectedZone becomes null. Switch
        /// back: A is restored and ticked, and the draft moves to storedNewZone.
        /// </summary>
        private void ExecuteSwitchSelectOrCreateZoneCommand(ESelectOrCreateZone option)
        {
            try
            {
                SelectOrCreateZone = option;

                if (SelectOrCreateZone == ESelectOrCreateZone.MyZones)
                {
                    if (storedSelectedZone != null)
                    {
                        SelectedZone = storedSelectedZone;
                    }

                    foreach (var zone in Zones)
                    {
                        zone.IsSelected = zone == SelectedZone;
                    }

                    // The draft is stashed, not dropped. ZoneDetails and the icon index are
                    // cleared so the My zones tab shows no new-zone state.
                    storedNewZone = ZoneDetails;
                    ZoneDetails = null;
                    SelectedZoneImageInt = 0;

                    // Only the visible ticks are cleared here. The draft keeps its
                    // PredefinedZoneId, which re-ticks the name when the create tab opens again.
                    foreach (var zone in PredefinedZones)
                    {
                        zone.IsSelected = false;
                    }
                }
                else
                {
                    storedSelectedZone = SelectedZone;
                    SelectedZone = null;

                    if (storedNewZone != null)
                    {
                        ZoneDetails = storedNewZone;

                        switch (ZoneDetails.Icon)
                        {
                            case "zones_kitchen_24px":
                                SelectedZoneImageInt = 1;
                                break;

                            case "zones_bed_24px":
                                SelectedZoneImageInt = 2;
                                break;

                            case "zones_livingroom_24px":
                                SelectedZoneImageInt = 3;
                                break;

                            case "zones_room_24px":
                                SelectedZoneImageInt = 4;
                                break;

                            case "zones_bath_24px":
                                SelectedZoneImageInt = 5;
                                break;
                        }

                        // Finds the name again by the draft's PredefinedZone.Id. Names are only
                        // removed from the collection by a reload, so the entry is expected to
                        // exist.
                        if (ZoneDetails.PredefinedZoneId.HasValue)
                        {
                            var zone = PredefinedZones.FirstOrDefault(x => x.Id == ZoneDetails.PredefinedZone.Id);
                            zone.IsSelected = true;
                        }

                        IsPredefinedZoneSelected = ZoneDetails.PredefinedZoneId.HasValue;

                        // this is a hack for to force the UI to update the selected icon
                        // It wasn't working by simply calling OnPropertyChanged("PredefinedZones")
                        // This code recreates the collection and applies the changes in the selectedstates!?!
                        PredefinedZones = new ObservableCollection<PredefinedZone>(PredefinedZones.ToList().Select(c =>
                        {
                            return c;
                        }));
                    }
                    else
                    {
                        // With no draft yet, the create tab shows the kitchen icon, the same
                        // default a new draft gets.
                        SelectedZoneImageInt = 1;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteSwitchSelectOrCreateZoneCommand), nameof(SelectZoneViewModel));
            }
        }

        /// <summary>
        /// The primary action. In CopyScheduleTo the tapped zone arrives as the parameter and is
        /// toggled. Other modes act on the zone already picked. A null SelectedZone means the
        /// drafted zone is created first. Only the create path shows its own error dialog here.
        /// Handler errors on the other paths are only logged by the outer catch.
        /// </summary>
        private async void ExecuteZoneSelectedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    if (_selectZoneMode == SelectZoneMode.CopyScheduleTo)
                    {
                        SelectedZone = (DirectZone)obj;
                    }

                    if (SelectedZone != null)
                    {
                        Logger.LogEvent($"User has selected zone {SelectedZone?.Id}. Select Zone Mode: {_selectZoneMode}. Site Id: {SelectedZone?.SiteId}.", nameof(ExecuteZoneSelectedCommand), nameof(SelectZoneViewModel));

                        switch (_selectZoneMode)
                        {
                            case SelectZoneMode.AddAppliance:
                                await HandleAddAppliance();
                                break;

                            case SelectZoneMode.CopyScheduleTo:
                                HandleCopyScheduleTo();
                                break;

                            case SelectZoneMode.MoveSingleAppliance:
                            case SelectZoneMode.MoveMultipleAppliances:
                                await HandleMoveAppliance();
                                break;

                            case SelectZoneMode.DeleteZone:
                                await HandleDeleteZone();
                                break;
                        }
                    }
                    else
                    {
                        try
                        {
                            await HandleCreateZone();
                        }
                        catch (Exception ex)
                        {
                            // The counter goes up before the dialog, so a later create request
                            // carries the higher RetryCount.
                            _retryCount++;
                            HandleError(ex, nameof(ExecuteZoneSelectedCommand), nameof(SelectZoneViewModel));

                            var errorMessage = _selectZoneMode == SelectZoneMode.AddAppliance ? _dialogMessages.AddAppliance_ErrorOccurredAddingAppliance : _dialogMessages.ChangeZoneForAppliancesError;

                            var config = new CommonDialogConfig(errorMessage.Title, errorMessage.Detail, string.Empty, nameof(ExecuteZoneSelectedCommand));

                            var buttons = new List<DialogButton>()
                            {
                                new DialogButton(){  ButtonText =  LanguageResources.OKUppercase, IsBold=true, ButtonAction=async()=>{

                                    var param = new NavigationParameters
                                    {
                                    { "refreshAppliances", true }
                                    };

                                    // MoveSingleAppliance goes back two levels with "../../".
                                    // Every other mode pops one page. Both pass refreshAppliances.
                                    if(_selectZoneMode==SelectZoneMode.MoveSingleAppliance){
                                        await NavigationService.NavigateAsync("../../", param);
                                    }else{
                                        await NavigationService.GoBackAsync(param);
                                    }

                                } }
                            }; 

                            config.Buttons = buttons;

                            var param1 = new NavigationParameters
                            {
                                { "commonDialogConfig", config }
                            };

                            await NavigationService.NavigateAsync("CommonDialog", param1);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteZoneSelectedCommand), nameof(SelectZoneViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Nothing happens unless the draft has a valid, non-null PredefinedZoneId. On success the
        /// new zone is added to the cached zone list, the site's zone count is updated, and the
        /// mode's follow-up runs against the new zone. A null result throws, so the caller's catch
        /// shows the error dialog.
        /// </summary>
        private async Task HandleCreateZone()
        {
            if (ZoneDetails.ValidateProperty(nameof(ZoneDetails.PredefinedZoneId)) && ZoneDetails.PredefinedZoneId!=null)
            {
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    DependencyService.Get<IToast>().ShowToast(LanguageResources.NoInternetTitle, ToastDuration.Short, "#D7324F", ToastLocation.Bottom);
                    return;
                }

                using (var progress = _dialogs.Loading(LanguageResources.Saving))
                {
                    var cache = BlobCache.LocalMachine;

                    // The cache is read before the API call and the new zone is appended to this
                    // list. If the key is missing, the list starts empty and holds only the new
                    // zone.
                    var zones = await cache.GetObject<List<DirectZone>>(key: $"Zones{_siteId}").Catch(Observable.Return(new List<DirectZone>()));

                    if (zones == null)
                    {
                        zones = new List<DirectZone>();
                    }

                    Logger.LogEvent($"Calling API to create zone. Site Id: {ZoneDetails.SiteId}. Zone Id: NEW ZONE", nameof(ZoneSelectedCommand), nameof(SelectZoneViewModel));

                    var zoneReturned = await _apiService.CreateZone(new AddZoneRequest
                    {
                        ZoneDetails = new AddEditDirectZone
                        {
                            Id = ZoneDetails.Id,
                            ZoneName = ZoneDetails.ZoneName,
                            Icon = ZoneDetails.Icon,
                            IconColor = ZoneDetails.IconColor,
                            PredefinedZoneId = ZoneDetails.PredefinedZoneId,
                            SiteId = _siteId,
                        },
                        RetryCount = _retryCount,
                    });

                    if (zoneReturned != null)
                    {
                        Logger.LogEvent($"Zone created in cloud - updating cache. Site Id: {zoneReturned.SiteId}. Zone Id: {zoneReturned.Id}", nameof(ZoneSelectedCommand), nameof(SelectZoneViewModel));

                        // The created zone gets the draft's PredefinedZone object before it is
                        // cached.
                        zoneReturned.PredefinedZone = ZoneDetails.PredefinedZone;
                        zones.Add(zoneReturned);

                        await cache.InsertObject(key: $"Zones{_siteId}", zones);

                        var sites = await cache.GetObject<List<DirectSite>>(key: $"Sites").Catch(Observable.Return(new List<DirectSite>()));
                        var site = sites.FirstOrDefault(x => x.Id == _siteId);

                        if (site != null)
                        {
                            // Counts the whole cached list, including the current zone and the new
                            // one. Example: 3 cached zones plus the new one gives 4.
                            site.NumberOfZones = zones.Count;
                        }

                        // Written back whether or not the site was found. A missing "Sites" entry
                        // is stored as an empty list.
                        await cache.InsertObject(key: $"Sites", sites);

                        Logger.LogEvent($"Local storage updated successfully. Site Id: {ZoneDetails?.SiteId}. Zone Id: {zoneReturned.Id}.", nameof(ZoneSelectedCommand), nameof(SelectZoneViewModel));

                        // There is no CopyScheduleTo case, so in that mode the zone is only
                        // created and cached.
                        switch (_selectZoneMode)
                        {
                            case SelectZoneMode.AddAppliance:
                                using (var addApplianceDialog = _dialogs.Loading(LanguageResources.Saving))
                                {
                                 // The appliance request is pointed at the new zone before
                                 // AddAppliance sends it.
                                 _addApplianceRequest.ZoneId = zoneReturned.Id;

                                 await AddAppliance();
                                }
                                break;

                            case SelectZoneMode.MoveSingleAppliance:
                            case SelectZoneMode.MoveMultipleAppliances:

                                // MoveAppliances looks up the new zone in the cache, which
                                // succeeds because it was inserted above.
                                await HandleCreateZoneMoveAppliances(zoneReturned);


                                break;

                            case SelectZoneMode.DeleteZone:

                                await HandleMoveAppliancesAndDeleteZone(zoneReturned);

                                break;
                        }
                    }
                    else
                    {
                        Logger.LogEvent($"Could not create zone in cloud - API returned null. Site Id: {ZoneDetails.SiteId}", nameof(ExecuteZoneSelectedCommand), "AddZoneViewModel");
                        throw new ResultOutOfRangeException($"Error adding zone - API returned null. Site Id: {ZoneDetails?.SiteId}. Zone Id: {ZoneDetails?.PredefinedZoneId}.");
                    }
                }
            }
        }

        /// <summary>
        /// Used in DeleteZone mode after a replacement zone is created. Deleting runs only after a
        /// successful move, so a failed move leaves the old zone and its appliances untouched and
        /// shows an error. A failed delete after a good move gets its own dialog before going back.
        /// </summary>
        private async Task HandleMoveAppliancesAndDeleteZone(DirectZone zoneReturned)
        {
            // move the appliances to the new zone
            if (await MoveAppliances(zoneReturned.Id))
            {
                // now delete the old zone
                if (await DeleteZone())
                {
                    DependencyService.Get<IToast>().ShowToast(LanguageResources.ZoneWasRemoved, ToastDuration.Short, "#D7324F", ToastLocation.Bottom);

                    // Going to the root with reloadTab because the zone the user came from no
                    // longer exists.
                    await NavigationService.GoBackToRootAsync(new NavigationParameters { { "reloadTab", true } });
                }
                else
                {
                    var config = new CommonDialogConfig(LanguageResources.CouldNotDeleteZone, LanguageResources.AppliancesRemovedButZoneNotDeleted, string.Empty, nameof(HandleMoveAppliancesAndDeleteZone));

                    var buttons = new List<DialogButton>()
                    {
                        new DialogButton(){  ButtonText =  LanguageResources.OKUppercase, IsBold=true, ButtonAction=async()=>{

                            var param = new NavigationParameters
                            {
                                { "refreshAppliances", true }
                            };

                            if(_selectZoneMode==SelectZoneMode.MoveSingleAppliance)
                            {
                                await NavigationService.NavigateAsync("../../", param);
                            }
                            else
                            {
                                await NavigationService.GoBackAsync(param);
                            }
                        } }
                    };

                    config.Buttons = buttons;

                    var param1 = new NavigationParameters
                    {
                        { "commonDialogConfig", config }
                    };

                    await NavigationService.NavigateAsync("CommonDialog", param1);
                }
            }
            else
            {
                // The counter goes up after the dialog closes. It only affects a later create
                // request.
                await ShowSimpleDialogMessage(_dialogMessages.ChangeZoneForAppliancesError);
                _retryCount++;
            }
        }

        /// <summary>
        /// Runs after a new zone is created in a move mode. Once the appliances have moved, the
        /// source zone is checked in the cache. If it is now empty, the user is offered Keep or
        /// Remove. Otherwise the screen goes back and a moved toast is shown.
        /// </summary>
        private async Task HandleCreateZoneMoveAppliances(DirectZone zoneReturned)
        {
            if (await MoveAppliances(zoneReturned.Id))
            {
                var cache = BlobCache.LocalMachine;

                // This read comes after MoveAppliances has rewritten the cache, so HasAppliances
                // reflects the move.
                var zonesAndAppliances = await cache.GetObject<List<DirectZone>>(key: $"Zones{_siteId}").Catch(Observable.Return(new List<DirectZone>()));

                var currentZone = zonesAndAppliances.FirstOrDefault(x => x.Id == _currentZoneId);
                if (!currentZone.HasAppliances)
                {
                    var removeMessage = _dialogMessages.RemoveThisZonePopup;
                    // The dialog's detail text is a format string. The source zone's name fills
                    // its placeholder.
                    removeMessage.Detail = string.Format(removeMessage.Detail, currentZone.ZoneName);

                    // Tapping the background does not close the dialog, so the user has to choose
                    // Keep or Remove.
                    var config = new CommonDialogConfig(removeMessage.Title, removeMessage.Detail, string.Empty, nameof(HandleCreateZoneMoveAppliances))
                    {
                        CloseWhenBackgroundIsClicked = false
                    };

                    var buttons = new List<DialogButton>()
                    {
                        new DialogButton(){  ButtonText =  LanguageResources.Keep, ButtonAction=async()=>{

                            // Keep leaves the empty zone in place. Both move modes show a toast,
                            // and MoveSingleAppliance goes back two levels.
                            var param = new NavigationParameters
                            {
                                { "refreshAppliances", true }
                            };

                            if (_selectZoneMode == SelectZoneMode.MoveMultipleAppliances)
                            {
                                DependencyService.Get<IToast>().ShowToast(LanguageResources.ProductsWereMoved, ToastDuration.Short, "#D7324F", ToastLocation.Center);
                                await NavigationService.GoBackAsync(param);
                            }
                            else if (_selectZoneMode == SelectZoneMode.MoveSingleAppliance)
                            {
                                DependencyService.Get<IToast>().ShowToast(LanguageResources.ProductWasMoved, ToastDuration.Short, "#D7324F", ToastLocation.Bottom);
                                await NavigationService.NavigateAsync("../../", param);
                            }
                            else
                            {
                                await NavigationService.GoBackAsync(param);
                            }

                        } },
                         new DialogButton(){  ButtonText =  LanguageResources.Remove, IsBold=true, TextColor=Color.FromHex("#72246C"), ButtonAction= async()=>{

                            // The Remove action runs later from the dialog, so it takes the
                            // CanNavigate guard itself. The finally block releases it even if
                            // deleting throws.
                            CanNavigate = false;

                            try
                            {
                                var param = new NavigationParameters
                                {
                                    { "refreshAppliances", true }
                                };

                                using (var deleteProgress = _dialogs.Loading(LanguageResources.Saving))
                                {
                                    // Taken from the list read before the dialog opened, only to
                                    // give the screen reader the deleted zone's name.
                                    var zoneToDelete = zonesAndAppliances.FirstOrDefault(x => x.Id == _currentZoneId);

                                    // now delete the old zone
                                    if (await DeleteZone())
                                    {
                                        if (IsAccessbilityEnabled)
                                        {
                                            DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{zoneToDelete?.ZoneName} {ScreenReaderLanguageResources.Deleted}");
                                        }

                                        if (_selectZoneMode == SelectZoneMode.MoveMultipleAppliances || _selectZoneMode == SelectZoneMode.MoveSingleAppliance)
                                        {
                                            DependencyService.Get<IToast>().ShowToast(_selectZoneMode == SelectZoneMode.MoveMultipleAppliances ? LanguageResources.ProductsWereMoved : LanguageResources.ProductWasMoved, ToastDuration.Short, "#D7324F", ToastLocation.Bottom);

                                            // A deleted source zone means the page beneath no
                                            // longer applies, so the app goes to the root with
                                            // reloadTab.
                                            await NavigationService.GoBackToRootAsync(new NavigationParameters { { "reloadTab", true } });
                                        }
                                        else
                                        {
                                            await NavigationService.GoBackAsync(param);
                                        }
                                    }
                                }
                            }
                            finally
                            {
                                CanNavigate = true;
                            }

                        } }
                    };

                    config.Buttons = buttons;

                    var param1 = new NavigationParameters
                    {
                        { "commonDialogConfig", config }
                    };

                    await NavigationService.NavigateAsync("CommonDialog", param1);
                }
                else
                {
                    // Navigation runs first and the toast follows it. Example: with 2 appliances
                    // in the list the toast reads ProductsWereMoved, with 1 it reads
                    // ProductWasMoved.
                    if (_selectZoneMode == SelectZoneMode.MoveMultipleAppliances)
                    {
                        var param = new NavigationParameters
                        {
                            { "refreshAppliances", true }
                        };

                        await NavigationService.GoBackAsync(param);
                    }
                    else
                    {
                        var param = new NavigationParameters
                        {
                            { "refreshAppliances", true }
                        };

                        await NavigationService.NavigateAsync("../../", param);
                    }

                    var toastMessage = string.Empty;
                    if (_selectedAppliances.Count > 1)
                    {
                        toastMessage = LanguageResources.ProductsWereMoved;
                    }
                    else
                    {
                        toastMessage = LanguageResources.ProductWasMoved;
                    }

                    DependencyService.Get<IToast>().ShowToast(toastMessage, ToastDuration.Short, "#D7324F", ToastLocation.Bottom);
                }
            }
            else
            {
                // Each move mode has its own error text. The counter goes up in both cases.
                if (_selectZoneMode == SelectZoneMode.MoveSingleAppliance)
                {
                    await ShowSimpleDialogMessage(_dialogMessages.ChangeApplianceZoneError);
                }
                else if (_selectZoneMode == SelectZoneMode.MoveMultipleAppliances)
                {
                    await ShowSimpleDialogMessage(_dialogMessages.ChangeZoneForAppliancesError);
                }
                _retryCount++;
            }
        }

        /// <summary>
        /// Moves the appliances to the chosen existing zone, then deletes the current zone. With no
        /// current zone id, or no appliances in the list, a tap here does nothing.
        /// </summary>
        private async Task HandleDeleteZone()
        {
            if (_currentZoneId != Guid.Empty && _selectedAppliances.Count > 0)
            {
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    DependencyService.Get<IToast>().ShowToast(LanguageResources.NoInternetTitle, ToastDuration.Short, "#D7324F", ToastLocation.Bottom);
                    return;
                }

                using (var progress = _dialogs.Loading(LanguageResources.Saving))
                {
                    // move the appliances to the new zone

                    if (await MoveAppliances(SelectedZone.Id))
                    {
                        // now delete the old zone
                        if (await DeleteZone())
                        {
                            DependencyService.Get<IToast>().ShowToast(LanguageResources.ZoneWasRemoved, ToastDuration.Short, "#D7324F", ToastLocation.Bottom);

                            await NavigationService.GoBackToRootAsync(new NavigationParameters { { "reloadTab", true } });
                        }
                        else
                        {
                            var config = new CommonDialogConfig(LanguageResources.CouldNotDeleteZone, LanguageResources.AppliancesRemovedButZoneNotDeleted, string.Empty, nameof(HandleDeleteZone));

                            var buttons = new List<DialogButton>()
                            {
                                new DialogButton(){  ButtonText =  LanguageResources.OKUppercase, IsBold=true, ButtonAction=async()=>{

                                    var param = new NavigationParameters
                                    {
                                        { "refreshAppliances", true }
                                    };

                                    if(_selectZoneMode==SelectZoneMode.MoveSingleAppliance)
                                    {
                                        await NavigationService.NavigateAsync("../../", param);
                                    }
                                    else
                                    {
                                        await NavigationService.GoBackAsync(param);
                                    }

                                } }
                            };

                            config.Buttons = buttons;

                            var param1 = new NavigationParameters
                            {
                                { "commonDialogConfig", config }
                            };

                            await NavigationService.NavigateAsync("CommonDialog", param1);
                        }
                    }
                    else
                    {
                        await ShowSimpleDialogMessage(_dialogMessages.ChangeZoneForAppliancesError);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the listed appliances into the picked existing zone. It then offers to remove the
        /// source zone if it is now empty, otherwise it goes back with a toast. It follows the same
        /// steps as HandleCreateZoneMoveAppliances but does not change the retry counter.
        /// </summary>
        private async Task HandleMoveAppliance()
        {
            if (_selectedAppliances.Count > 0)
            {
                using (var progress = _dialogs.Loading(LanguageResources.Saving))
                {
                    // move the appliances to the new zone

                    if (await MoveAppliances(SelectedZone.Id))
                    {
                        var cache = BlobCache.LocalMachine;

                        // This read comes after MoveAppliances, so the source zone's appliance
                        // list already reflects the move.
                        var zonesAndAppliances = await cache.GetObject<List<DirectZone>>(key: $"Zones{_siteId}").Catch(Observable.Return(new List<DirectZone>()));

                        var currentZone = zonesAndAppliances.FirstOrDefault(x => x.Id == _currentZoneId);

                        // With no current zone in the cache there is nothing to remove, and the
                        // screen goes back with a toast.
                        if (currentZone != null && !currentZone.HasAppliances)
                        {
                            var removeMessage = _dialogMessages.RemoveThisZonePopup;
                            removeMessage.Detail = string.Format(removeMessage.Detail, currentZone.ZoneName);

                            var config = new CommonDialogConfig(removeMessage.Title, removeMessage.Detail, string.Empty, nameof(HandleMoveAppliance))
                            {
                                CloseWhenBackgroundIsClicked = false
                            };

                            var buttons = new List<DialogButton>()
                            {
                                new DialogButton(){  ButtonText =  LanguageResources.Keep, ButtonAction=async()=>{

                                    var param = new NavigationParameters
                                    {
                                        { "refreshAppliances", true }
                                    };

                                    if (_selectZoneMode == SelectZoneMode.MoveMultipleAppliances)
                                    {
                                        DependencyService.Get<IToast>().ShowToast(LanguageResources.ProductsWereMoved, ToastDuration.Short, "#D7324F", ToastLocation.Center);
                                        await NavigationService.GoBackAsync(param);
                                    }
                                    else if (_selectZoneMode == SelectZoneMode.MoveSingleAppliance)
                                    {
                                        DependencyService.Get<IToast>().ShowToast(LanguageResources.ProductWasMoved, ToastDuration.Short, "#D7324F", ToastLocation.Bottom);
                                        await NavigationService.NavigateAsync("../../", param);
                                    }
                                    else
                                    {
                                        await NavigationService.GoBackAsync(param);
                                    }

                                } },
                                 new DialogButton(){  ButtonText =  LanguageResources.Remove, IsBold=true, TextColor= Color.FromHex("#72246C"), ButtonAction= async()=>{

                                    CanNavigate = false;

                                    try
                                    {
                                        var param = new NavigationParameters
                                        {
                                            { "refreshAppliances", true }
                                        };

                                        using (var deleteProgress = _dialogs.Loading(LanguageResources.Saving))
                                        {
                                            var zoneToDelete = zonesAndAppliances.FirstOrDefault(x => x.Id == _currentZoneId);

                                            // now delete the old zone
                                            if (await DeleteZone())
                                            {
                                                if (IsAccessbilityEnabled)
                                                {
                                                    DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{zoneToDelete?.ZoneName} {ScreenReaderLanguageResources.Deleted}");
                                                }

                                                if (_selectZoneMode == SelectZoneMode.MoveMultipleAppliances || _selectZoneMode == SelectZoneMode.MoveSingleAppliance)
                                                {
                                                    DependencyService.Get<IToast>().ShowToast(_selectZoneMode == SelectZoneMode.MoveMultipleAppliances ? LanguageResources.ProductsWereMoved : LanguageResources.ProductWasMoved, ToastDuration.Short, "#D7324F", ToastLocation.Bottom);

                                                    await NavigationService.GoBackToRootAsync(new NavigationParameters { { "reloadTab", true } });
                                                }
                                                else
                                                {
                                                    await NavigationService.GoBackAsync(param);
                                                }
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        CanNavigate = true;
                                    }
                                } }
                            };

                            config.Buttons = buttons;
                          
                            var param1 = new NavigationParameters
                            {
                                { "commonDialogConfig", config }
                            };

                            await NavigationService.NavigateAsync("CommonDialog", param1);
                        }
                        else
                        {
                            if (_selectZoneMode == SelectZoneMode.MoveMultipleAppliances)
                            {
                                var param = new NavigationParameters
                                {
                                { "refreshAppliances", true }
                                };

                                await NavigationService.GoBackAsync(param);
                            }
                            else
                            {
                                var param = new NavigationParameters
                                {
                                { "refreshAppliances", true }
                                };

                                await NavigationService.NavigateAsync("../../", param);
                            }

                            var toastMessage = string.Empty;
                            if (_selectedAppliances.Count > 1)
                            {
                                toastMessage = LanguageResources.ProductsWereMoved;
                            }
                            else
                            {
                                toastMessage = LanguageResources.ProductWasMoved;
                            }

                            DependencyService.Get<IToast>().ShowToast(toastMessage, ToastDuration.Short, "#D7324F", ToastLocation.Bottom);
                        }
                    }
                    else
                    {
                        if (_selectZoneMode == SelectZoneMode.MoveSingleAppliance)
                        {
                            await ShowSimpleDialogMessage(_dialogMessages.ChangeApplianceZoneError);
                        }
                        else if (_selectZoneMode == SelectZoneMode.MoveMultipleAppliances)
                        {
                            await ShowSimpleDialogMessage(_dialogMessages.ChangeZoneForAppliancesError);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each tap toggles the zone's tick and announces the new state to the screen reader. The
        /// Set schedule button is shown while any zone is ticked.
        /// </summary>
        private void HandleCopyScheduleTo()
        {
            if (!SelectedZone.IsSelected)
            {
                SelectedZone.IsSelected = true;

                if (IsAccessbilityEnabled)
                {
                    DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{SelectedZone.ZoneName} {ScreenReaderLanguageResources.Selected}");
                }
            }
            else
            {
                SelectedZone.IsSelected = false;

                if (IsAccessbilityEnabled)
                {
                    DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{SelectedZone.ZoneName} {ScreenReaderLanguageResources.Unselected}");
                }
            }

            ShowSetScheduleButton = Zones.Any(x => x.IsSelected);
        }

        /// <summary>
        /// The request is pointed at the picked zone and sent while a saving indicator is shown.
        /// </summary>
        private async Task HandleAddAppliance()
        {
           using (var addAppResultDialog = _dialogs.Loading(LanguageResources.Saving))
            {
            _addApplianceRequest.ZoneId = SelectedZone.Id;

            await AddAppliance();
            }
        }

        /// <summary>
        /// Deletes _currentZoneId, not the picked zone. On success it also removes that zone from
        /// the cached list and returns true. On failure HandleError shows the appliances-moved
        /// error and false is returned.
        /// </summary>
        private async Task<bool> DeleteZone()
        {
            var result = false;

            try
            {
                var deleteZoneRequest = new DeleteDirectZoneRequest
                {
                    SiteId = _siteId,
                    Id = _currentZoneId,
                };

                Logger.LogEvent($"Calling API to delete zone {_currentZoneId}. Site Id: {SelectedZone?.SiteId}. Zone Id: {_currentZoneId}.", nameof(DeleteZone), nameof(SelectZoneViewModel));

                await _apiService.DeleteZone(deleteZoneRequest);

                Logger.LogEvent($"Successfully deleted zone in cloud. Updating cache. Site Id: {SelectedZone?.SiteId}. Zone deleted: {_currentZoneId}.", nameof(DeleteZone), nameof(SelectZoneViewModel));

                var cache = BlobCache.LocalMachine;

                // remove current zone in cache
                var zones = await cache.GetObject<List<DirectZone>>(key: $"Zones{_siteId}").Catch(Observable.Return(new List<DirectZone>()));

                // Filtering by Id leaves the list unchanged if the zone is not cached.
                zones = zones.Where(x => x.Id != _currentZoneId).ToList();

                await cache.InsertObject(key: $"Zones{_siteId}", zones);

                Logger.LogEvent($"Local storage updated successfully.", nameof(DeleteZone), nameof(SelectZoneViewModel));

                result = true;
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(DeleteZone), nameof(SelectZoneViewModel), _dialogMessages.DeleteZoneButAppliancesMoved_Error);
            }

            return result;
        }

        /// <summary>
        /// Sends the move to the server, then makes the same move in the cached list. The cached
        /// list must hold both the source and the target zone, or First throws and false is
        /// returned. Errors go through HandleError with no dialog message.
        /// </summary>
        private async Task<bool> MoveAppliances(Guid selectedZoneId)
        {
            try
            {
                var cache = BlobCache.LocalMachine;

                var updateZoneForAppliancesRequest = new UpdateZoneForAppliancesRequest
                {
                    NewZoneId = selectedZoneId,
                    SiteId = _siteId,
                    ApplianceIds = _selectedAppliances,
                };

                Logger.LogEvent($"Calling API to move appliances {string.Join(",",_selectedAppliances)} from zone {_currentZoneId} to zone {selectedZoneId}. Site Id: {_siteId}.", nameof(MoveAppliances), nameof(SelectZoneViewModel));

                await _apiService.UpdateZoneForAppliances(updateZoneForAppliancesRequest);

                Logger.LogEvent($"Successfully moved appliances in cloud. Updating cache", nameof(MoveAppliances), nameof(SelectZoneViewModel));

                // now update cache
                var zones = await cache.GetObject<List<DirectZone>>(key: $"Zones{_siteId}").Catch(Observable.Return(new List<DirectZone>()));

                var currentZone = zones.First(x => x.Id == _currentZoneId);

                var selectedZone = zones.First(x => x.Id == selectedZoneId);

                // Each listed id must be among the source zone's appliances. Each one is given the
                // target's id and name before it is copied across.
                foreach (var appliance in _selectedAppliances)
                {
                    var app = currentZone.DirectAppliances.FirstOrDefault(x => x.Id == appliance);
                    app.ZoneId = selectedZone.Id;
                    app.ZoneName = selectedZone.ZoneName;
                }

                // Example: source [a, b, c] with [a, c] listed: a and c are appended to the
                // target, and the source keeps only [b]. The append has to run before the source
                // list is filtered.
                selectedZone.DirectAppliances.AddRange(currentZone.DirectAppliances.Where(x => _selectedAppliances.Contains(x.Id)).ToList());
                currentZone.DirectAppliances = currentZone.DirectAppliances.Where(x => !_selectedAppliances.Contains(x.Id)).ToList();

                // update cache
                await cache.InsertObject(key: $"Zones{_siteId}", zones);

                Logger.LogEvent($"Local storage updated successfully.", nameof(MoveAppliances), nameof(SelectZoneViewModel));

                return true;
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(MoveAppliances), nameof(SelectZoneViewModel), null, _siteId);
                return false;
            }
        }

        /// <summary>
        /// Pops one page, with the same double-tap guard as the other commands.
        /// </summary>
        private async void ExecuteCloseCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the back button. Navigating back from {nameof(SelectZoneViewModel)}.", nameof(ExecuteCloseCommand), nameof(SelectZoneViewModel));

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    await NavigationService.GoBackAsync();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteCloseCommand), nameof(SelectZoneViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Acts only in CopyScheduleTo mode with at least one ticked zone. It sends the schedule
        /// for the ticked zones, writes the schedule into those zones in the cache, shows a toast
        /// and goes back. In other modes the tap does nothing.
        /// </summary>
        private async void ExecuteSaveCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var selectZoneMode = _selectZoneMode;

                    if (selectZoneMode == SelectZoneMode.CopyScheduleTo)
                    {
                        var selectedZones = Zones.Where(x => x.IsSelected).Select(x => x.Id).ToList();

                        if (selectedZones.Count >= 1)
                        {
                            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                            {
                                DependencyService.Get<IToast>().ShowToast(LanguageResources.NoInternetTitle, ToastDuration.Short, "#D7324F", ToastLocation.Bottom);
                                // Returning here still runs the finally block, so CanNavigate is
                                // turned back on.
                                return;
                            }

                            var updateScheduleForZonesRequest = new UpdateScheduleForZonesRequest
                            {
                                NewScheduleId = _selectedSchedule.Id,
                                SiteId = _siteId,
                                ZoneIds = selectedZones,
                            };

                            using (var progress = _dialogs.Loading(LanguageResources.Saving))
                            {
                                Logger.LogEvent($"Calling API to update schedule for zones {string.Join(",", selectedZones)}.  New schedule Id: {_selectedSchedule.Id}", nameof(ExecuteSaveCommand), nameof(SelectZoneViewModel));

                                await _apiService.UpdateScheduleForZones(updateScheduleForZonesRequest);

                                Logger.LogEvent($"Zone schedules updated in cloud - updating cache", nameof(DeleteZone), nameof(SelectZoneViewModel));

                                var cache = BlobCache.LocalMachine;

                                var zonesAndAppliances = await cache.GetObject<List<DirectZone>>(key: $"Zones{_siteId}").Catch(Observable.Return(new List<DirectZone>()));

                                var zonesToUpdate = zonesAndAppliances.Where(x => selectedZones.Contains(x.Id)).ToList();

                                foreach (var zone in zonesToUpdate)
                                {
                                    // Each zone's DirectZoneSetting must be non-null. Both the
                                    // schedule id and the schedule object are stored so that later
                                    // cache reads have the full schedule.
                                    zone.DirectZoneSetting.ScheduleId = _selectedSchedule.Id;
                                    zone.DirectZoneSetting.DirectSchedule = _selectedSchedule;
                                }

                                await cache.InsertObject(key: $"Zones{_siteId}", zonesAndAppliances);

                                DependencyService.Get<IToast>().ShowToast(LanguageResources.ScheduleCopied, ToastDuration.Short, "#D7324F", ToastLocation.Bottom);
                                await NavigationService.GoBackAsync();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    HandleError(ex, nameof(ExecuteSaveCommand), nameof(SelectZoneViewModel), _dialogMessages.ChangeZoneScheduleError);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Sends the stored request after short pauses and, with no connection, returns without a
        /// message. A result code of 1 needs a non-null appliance, which is added to the cached
        /// zone before the app moves to the success page. A code of 0 gets the invalid-id dialog,
        /// and any other code gets a general error. Exceptions, including the null-appliance one,
        /// also add to the retry counter.
        /// </summary>
        private async Task AddAppliance()
        {
            try
            {
                // Pauses of 300 ms come before the connectivity check, before the call and after
                // it, and there is a 1000 ms pause on success.
                await Task.Delay(300);

                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    return;
                }

                await Task.Delay(300);

                Logger.LogEvent($"Calling API to add appliance: {_addApplianceRequest?.Id}. Site Id: {_addApplianceRequest?.SiteId}. Zone Id: {_addApplianceRequest?.ZoneId}.", nameof(AddAppliance), nameof(SelectZoneViewModel));

                var result = await _apiService.AddAppliance(_addApplianceRequest);

                await Task.Delay(300);

                var resultCode = result.ResultCode;

                switch (resultCode)
                {
                    case 1:

                        if (result.DirectAppliance == null)
                        {
                            throw new ResultOutOfRangeException($"Appliance result from API is null - even though result was successful. Site Id: {_addApplianceRequest?.SiteId}. Zone Id: {_addApplianceRequest?.ZoneId}. Appliance Id: {_addApplianceRequest?.Id}.");
                        }

                        Logger.LogEvent($"Appliance added successfully. ApplianceId: {_addApplianceRequest?.Id}. Site Id: {_addApplianceRequest?.SiteId}. Zone Id: {_addApplianceRequest?.ZoneId}.", nameof(AddAppliance), nameof(SelectZoneViewModel));

                        var applianceAdded = result.DirectAppliance;

                        await Task.Delay(1000);

                        var cache = BlobCache.LocalMachine;

                        // The cache key uses the request's SiteId, not _siteId. The two agree only
                        // when the caller passed matching values.
                        var zones = await cache.GetObject<List<DirectZone>>(key: $"Zones{_addApplianceRequest.SiteId}").Catch(Observable.Return(new List<DirectZone>()));

                        if (zones == null)
                        {
                            zones = new List<DirectZone>();
                        }

                        var zone = zones.FirstOrDefault(z => z.Id == _addApplianceRequest?.ZoneId);

                        if (zone != null)
                        {
                            // The cached copy gets IsConnected set to true. The other fields come
                            // from the server's appliance.
                            zone.DirectAppliances.Add(new DirectAppliance
                            {
                                Id = applianceAdded.Id,
                                FriendlyName = applianceAdded.FriendlyName,
                                SecurityCode = applianceAdded.SecurityCode,
                                ZoneName = applianceAdded.ZoneName,
                                ZoneId = applianceAdded.ZoneId,
                                BLEIdentifier = applianceAdded.BLEIdentifier,
                                ProductModelName = applianceAdded.ProductModelName,
                                IsConnected = true,
                            });

                            await cache.InsertObject(key: $"Zones{_addApplianceRequest.SiteId}", zones);
                        }

                        var param = new NavigationParameters();
                        param.Add("applianceAdded", applianceAdded);
                        param.Add("siteId", _siteId);

                        // "../../" goes back two levels before pushing the success page, which
                        // receives the added appliance and the site id.
                        await NavigationService.NavigateAsync("../../AddApplianceSuccess", param);
                        break;

                    case 0: // invalid app id and pin

                        Logger.LogEvent($"Appliance ID and PIN invalid. Appliance Id: {_addApplianceRequest?.Id}. Site Id: {_addApplianceRequest?.SiteId}. Zone Id: {_addApplianceRequest?.ZoneId}.", nameof(AddAppliance), nameof(SelectZoneViewModel));

                        await ShowSimpleDialogMessage(_dialogMessages.AddApplicance_InvalidApplicanceIdEntered);
                        _retryCount++;
                        break;

                    default:
                        await ShowSimpleDialogMessage(_dialogMessages.AddAppliance_ErrorOccurredAddingAppliance);
                        Logger.LogEvent($"Appliance could not be added to zone/site.  Result from server: {result.ResultCode}. ApplianceID: {_addApplianceRequest?.Id}. SiteID: {_addApplianceRequest?.SiteId}. Zone Id: {_addApplianceRequest?.ZoneId}.", nameof(AddAppliance), nameof(SelectZoneViewModel));
                        _retryCount++;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the call, from the cache, or the null-appliance check end up
                // here, and HandleError shows the add-appliance error.
                _retryCount++;
                HandleError(ex, nameof(AddAppliance), nameof(SelectZoneViewModel), _dialogMessages.AddAppliance_ErrorOccurredAddingAppliance);
            }
        }
    }
}
