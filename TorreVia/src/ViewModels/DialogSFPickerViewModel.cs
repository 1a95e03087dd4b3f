/*
 * Runs a modal picker dialog that loads one list of ListItem rows for the PickerType given on
 * navigation (time zones, schedules to copy, or predefined zone names) and returns the chosen row
 * to the page that opened it. OnNavigatedTo reads the parameters, sets Title and awaits one
 * loader. Each loader reads Akavache's LocalMachine cache, asks the API for time zones and
 * predefined zones when that cache is empty, replaces ListItems and may preselect a row. A
 * preselection sets SelectedListItem, then SelectedListItemIndex, then invokes
 * SelectedIndexChangedAction. OK passes the selection and picker type back through GoBackAsync,
 * while Cancel goes back with no parameters.
 */
using TorreVia.Common.Constants;
using TorreVia.Interfaces;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using TorreVia.Resx;
using Xamarin.Essentials;
using MobileControls.Common.Utils;
using TorreVia.Model;
using Akavache;

namespace TorreVia.ViewModels
{
    public class DialogSFPickerViewModel : BaseViewModel
    {
        /// <summary>
        /// Used only when the cached time zone or predefined zone list is missing or empty.
        /// </summary>
        readonly IApiService _apiService;
        ObservableCollection<ListItem> _listItems;
        PickerType _pickerType;
        ListItem _selectedListItem;
        /// <summary>
        /// Kept equal to ListItems.IndexOf(SelectedListItem) wherever this class preselects a row.
        /// Both values are assigned together.
        /// </summary>
        int _selectedListItemIndex;
        string _title;
        public DialogSFPickerViewModel(INavigationService navigationService, IApiService apiService) : base(navigationService)
        {
            _apiService = apiService;
            // Both commands are built once here. The public setters can replace them, and bindings
            // are notified through OnPropertyChanged.
            CancelCommand = new Command(ExecuteCancelCommand);
            OKCommand = new Command(ExecuteOkCommand);
        }

        /// <summary>
        /// Invoked after every programmatic preselection, once the item and index are both set, so
        /// a subscriber sees consistent values. It may stay null, because each call uses ?.Invoke.
        /// </summary>
        Action selectedIndexChangedAction;
        public Action SelectedIndexChangedAction
        {
            get => selectedIndexChangedAction;
            set
            {
                if (Equals(selectedIndexChangedAction, value))
                    return;

                selectedIndexChangedAction = value;
                OnPropertyChanged();
            }
        }
        ICommand cancelCommand;
        public ICommand CancelCommand
        {
            get => cancelCommand;
            set
            {
                if (Equals(cancelCommand, value))
                    return;

                cancelCommand = value;
                OnPropertyChanged();
            }
        }
        ICommand okCommand;
        public ICommand OKCommand
        {
            get => okCommand;
            set
            {
                if (Equals(okCommand, value))
                    return;

                okCommand = value;
                OnPropertyChanged();
            }
        }
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                    return;
                SetProperty(ref _title, value);
            }
        }

        public PickerType PickerType
        {
            get
            {
                return _pickerType;
            }
            set
            {
                if (_pickerType == value)
                    return;
                SetProperty(ref _pickerType, value);
            }
        }

        public ObservableCollection<ListItem> ListItems
        {
            get
            {
                return _listItems;
            }
            set
            {
                // ObservableCollection does not override Equals, so this is a reference check.
                // Each loader assigns a new collection, which therefore always reaches
                // SetProperty.
                if (Equals(ListItems, value))
                    return;
                SetProperty(ref _listItems, value);
            }
        }

        public ListItem SelectedListItem
        {
            get
            {
                return _selectedListItem;
            }
            set
            {
                if (Equals(_selectedListItem, value))
                    return;
                SetProperty(ref _selectedListItem, value);
            }
        }
        public int SelectedListItemIndex
        {
            get
            {
                return _selectedListItemIndex;
            }
            set
            {
                if (_selectedListItemIndex == value)
                    return;
                SetProperty(ref _selectedListItemIndex, value);
            }
        }

        /// <summary>
        /// This is async void, so nothing can await it or see its exceptions. The outer catch logs
        /// them and clears IsRefreshing. Without a "pickerType" key nothing loads and IsRefreshing
        /// is left untouched.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                if (parameters.ContainsKey("pickerType"))
                {
                    // Set before the switch. Each loader clears it on both its success path and
                    // its failure path.
                    IsRefreshing = true;
                    PickerType = parameters.GetValue<PickerType>("pickerType");
                    switch (PickerType)
                    {
                        case PickerType.Timezone:
                            Title = LanguageResources.SelectYourTimezone;
                            // An empty string tells GetTimezones not to preselect anything.
                            string selectedTimeZone = string.Empty;

                            if (parameters.ContainsKey("selectedTimeZone"))
                            {
                                try
                                {
                                    // A value that cannot be read as a string is swallowed, and
                                    // the picker then opens with no preselected time zone.
                                    selectedTimeZone = parameters.GetValue<string>("selectedTimeZone");
                                }
                                catch
                                {
                                    //Ignore any reflection errors.
                                }
                            }
                            await GetTimezones(selectedTimeZone);
                            break;
                        case PickerType.Schedules:
                            var siteId = parameters.GetValue<Guid>("siteId");
                            Title = LanguageResources.SelectTheScheduleYouWantToCopy;
                            await GetSchedules(siteId);
                            break;
                        case PickerType.ZoneName:
                            Title = LanguageResources.SelectAZoneName;

                            // The sender's key names must match these strings exactly, including
                            // their spelling, or the lookups do not find the values.
                            var selectedPredefinedZoneId = parameters.GetValue<int?>("selectedPredefinedZoneId");
                            var predefinedZoneIdsToExclude = parameters.GetValue<List<int>>("predefinedZoneIdsToExlude");
                            await GetPredefinedZones(selectedPredefinedZoneId, predefinedZoneIdsToExclude);
                            break;
                    }

                    // This is checked after the switch for every picker type, so it searches a
                    // list that has already loaded. A match here overrides any row a loader
                    // preselected.
                    if (parameters.ContainsKey("selectedSchedule"))
                    {
                        try
                        {
                            // Guid.ToString() gives the hyphenated "d" form. This is compared with
                            // each row's Id, which holds a schedule Guid string or one of the
                            // fixed default ids.
                            var selectedSchedule = parameters.GetValue<Guid>("selectedSchedule");
                            // Schedule ids are stored as Guid.ToString() (lowercase "d" format),
                            // while the fixed default ids are uppercase, so the match ignores case.
                            var selectedListItem = _listItems.FirstOrDefault(x => string.Equals(x.Id, selectedSchedule.ToString(), StringComparison.OrdinalIgnoreCase));
                            if (selectedListItem != null)
                            {
                                SelectedListItem = selectedListItem;
                                SelectedListItemIndex = ListItems.IndexOf(selectedListItem);
                                SelectedIndexChangedAction?.Invoke();
                            }
                        }
                        catch
                        {
                            //Ignore any reflection erros.
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Only exceptions that escape a loader reach this point, because the loaders catch
                // their own.
                IsRefreshing = false;
                Logger.LogException(e);
            }
        }

        /// <summary>
        /// Throws NoInternetException when the device lacks Internet access. GetTimezones catches
        /// it in its outer catch, so ListItems stays unchanged and the spinner stops.
        /// </summary>
        public async Task<List<Timezone>> GetTimezonesFromServer()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                throw new NoInternetException("No internet");

            Logger.LogEvent("Calling API to get Timezones from server");
            var timeZones = await _apiService.GetTimezones();
            Logger.LogEvent("Successfully returned from API");
            return timeZones;
        }

        public async Task<List<PredefinedZone>> GetPredefinedZonesFromServer()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                throw new NoInternetException("No internet");

            Logger.LogEvent("Calling API to get PredefinedZones from server");
            var predefinedZones = await _apiService.GetPredefinedZones();
            Logger.LogEvent("Successfully returned from API");
            // Sorted by the server's Order field, so the picker shows zones in that order rather
            // than in arrival order.
            return predefinedZones.OrderBy(x => x.Order).ToList();
        }

        async Task GetSchedules(Guid siteId)
        {
            try
            {
                Logger.LogEvent($"Executing {nameof(GetSchedules)}. Site Id: {siteId}.");

                // Catch turns a missing key or a read failure into an empty list, so no exception
                // is raised here. Schedules are never fetched from the API, so an empty cache
                // gives only the four fixed rows.
                var schedulesToGet = await BlobCache.LocalMachine.GetObject<List<DirectSchedule>>("Schedules").Catch(Observable.Return(new List<DirectSchedule>()));
                var schedules = schedulesToGet;

                if (schedules != null)
                {
                    // Keeps only schedules of the given site that are not read-only, sorted by
                    // name.
                    var query = schedules.Where(x => x.SiteId == siteId && !x.IsReadOnly).OrderBy(x => x.ScheduleName);
                    List<ListItem> listItems = query
                        .Select(schedule => new ListItem { DisplayName = schedule.ScheduleName, Id = schedule.Id.ToString() })
                        .ToList();
                    // Each Insert(0) pushes the earlier ones down, so the final order is None,
                    // Default24Away, Default24, Default24Off, then the site's schedules. For
                    // example, with schedules "A" and "B", "A" lands at index 4 and "B" at index
                    // 5.
                    listItems.Insert(0, new ListItem { DisplayName = LanguageResources.Default24Off, Id = "95799C85-8AC6-4053-9C86-6C778AF333D3" });
                    listItems.Insert(0, new ListItem { DisplayName = LanguageResources.Default24, Id = "2C280CEA-AF96-4C0B-9974-5D13B3EC5138" });
                    listItems.Insert(0, new ListItem { DisplayName = LanguageResources.Default24Away, Id = "D29C9A5C-2DE5-42BB-B977-AD8418D6317B" });
                    // The None row carries the string form of Guid.Empty as its Id.
                    listItems.Insert(0, new ListItem { DisplayName = LanguageResources.None, Id = (Guid.Empty).ToString() });
                    ListItems = new ObservableCollection<ListItem>(listItems);
                }
                else
                {
                    ListItems = new ObservableCollection<ListItem>();
                }
                IsRefreshing = false;
            }
            catch (Exception e)
            {
                IsRefreshing = false;
                Logger.LogException(e);
            }
        }

        /// <summary>
        /// The default empty string means no row is preselected.
        /// </summary>
        async Task GetTimezones(string selectedTimeZone = "")
        {
            try
            {
                Logger.LogEvent("Executing GetTimezones. Time Zone to preselect: " + selectedTimeZone + ".");
                // An empty result from the cache triggers a server fetch, and so does a null one.
                var timeZones = await BlobCache.LocalMachine.GetObject<List<Timezone>>("Timezones").Catch(Observable.Return(new List<Timezone>()));
                if (timeZones == null || timeZones.Count < 1)
                {
                    timeZones = await GetTimezonesFromServer();
                    // Stored with a 24-hour expiry, so calls within that window skip the API.
                    await BlobCache.LocalMachine.InsertObject("Timezones", timeZones, TimeSpan.FromHours(24));
                }

                // ExtraInfo carries the zone's TimeZone value alongside its Id and DisplayName.
                List<ListItem> listItems = timeZones
                    .Select(item => new ListItem { Id = item.Id, DisplayName = item.DisplayName, ExtraInfo = item.TimeZone })
                    .ToList();

                if (timeZones != null)
                {
                    ListItems = new ObservableCollection<ListItem>(listItems);
                }
                else
                {
                    ListItems = new ObservableCollection<ListItem>();
                }

                try
                {
                    // The match is on DisplayName with == (ordinal and case-sensitive). The caller
                    // must therefore pass the display text, not an id.
                    if (selectedTimeZone != string.Empty)
                    {
                        var selectedListItem = ListItems.FirstOrDefault(x => x.DisplayName == selectedTimeZone.ToString());
                        if (selectedListItem != null)
                        {
                            SelectedListItem = selectedListItem;
                            SelectedListItemIndex = ListItems.IndexOf(selectedListItem);
                            SelectedIndexChangedAction?.Invoke();
                        }
                    }
                }
                catch
                {
                    //Ignore any reflection erros.
                }

                IsRefreshing = false;
            }
            catch (Exception e)
            {
                IsRefreshing = false;
                Logger.LogException(e);
            }
        }

        /// <summary>
        /// Both arguments are optional. A null exclusion list shows every zone, and a null
        /// selection preselects nothing.
        /// </summary>
        async Task GetPredefinedZones(int? selectedPredefinedZoneId = null, List<int> predefinedZoneIdsToExclude = null)
        {
            try
            {
                Logger.LogEvent("Executing GetPredefinedZones.");
                // Same cache-then-server pattern as GetTimezones, also cached for 24 hours.
                var predefinedZonesToGet = await BlobCache.LocalMachine.GetObject<List<PredefinedZone>>("PredefinedZones").Catch(Observable.Return(new List<PredefinedZone>()));
                var predefinedZones = predefinedZonesToGet;
                if (predefinedZones == null || predefinedZones.Count < 1)
                {
                    predefinedZones = await GetPredefinedZonesFromServer();
                    await BlobCache.LocalMachine.InsertObject("PredefinedZones", predefinedZones, TimeSpan.FromHours(24));
                }

                List<ListItem> listItems = predefinedZones
                    .Select(item => new ListItem { Id = item.Id.ToString(), DisplayName = item.Name })
                    .ToList();

                if (listItems != null)
                {
                    // The currently selected zone is taken off the exclusion list so it stays
                    // visible and can be preselected. For example, with zones 1, 2 and 3,
                    // exclusions [2, 3] and selection 3, the exclusions become [2], the list shows
                    // 1 and 3, and zone 3 is selected at index 1.
                    if (selectedPredefinedZoneId.HasValue && predefinedZoneIdsToExclude != null)
                    {
                        predefinedZoneIdsToExclude.RemoveAll(x => x == selectedPredefinedZoneId.GetValueOrDefault());
                    }
                    if (predefinedZoneIdsToExclude != null)
                    {
                        // Each Id was built from an int with ToString(), so Convert.ToInt32 turns
                        // it back into the number to compare against the exclusions.
                        listItems = listItems.Where(x => !predefinedZoneIdsToExclude.Any(y => y == Convert.ToInt32(x.Id))).ToList();
                    }
                    ListItems = new ObservableCollection<ListItem>(listItems);
                }
                else
                {
                    ListItems = new ObservableCollection<ListItem>();
                }

                try
                {
                    if (selectedPredefinedZoneId != null)
                    {
                        // For a non-null int?, ToString() gives plain digits, the same text as the
                        // Id built from the zone's int Id.
                        var selectedListItem = ListItems.FirstOrDefault(x => x.Id == selectedPredefinedZoneId.ToString());
                        if (selectedListItem != null)
                        {
                            SelectedListItem = selectedListItem;
                            SelectedListItemIndex = ListItems.IndexOf(selectedListItem);
                            SelectedIndexChangedAction?.Invoke();
                        }
                    }
                }
                catch
                {
                    //Ignore any reflection erros.
                }

                IsRefreshing = false;
            }
            catch (Exception e)
            {
                IsRefreshing = false;
                Logger.LogException(e);
            }
        }

        /// <summary>
        /// CanNavigate blocks repeated taps while GoBackAsync is running, and the finally block
        /// releases it even when navigation throws.
        /// </summary>
        async void ExecuteOkCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the OK button. Selected Picker Item: {SelectedListItem?.DisplayName}. Picker Type: {PickerType}.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // SelectedListItem may be null when the user picked nothing. The receiver also
                    // gets pickerType to tell which picker answered.
                    NavigationParameters param = new NavigationParameters { { "selectedPickerItem", SelectedListItem }, { "pickerType", PickerType } };
                    await NavigationService.GoBackAsync(param);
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
        /// Goes back without parameters, so the caller receives no "selectedPickerItem". It uses
        /// the same CanNavigate guard as OK.
        /// </summary>
        async void ExecuteCancelCommand(object obj)
        {
            Logger.LogEvent("User has pressed the cancel button.");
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
    }
}
