using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using TorreVia.Common.Constants;
using TorreVia.Common.DependancyService;
using TorreVia.Model;
using TorreVia.Resx;
using MobileControls.Common.Utils;
using Prism.Navigation;
using Xamarin.Forms;
using System.Windows.Input;
using System.Collections.ObjectModel;

namespace TorreVia.ViewModels
{
    /// <summary>
    /// Move appliances page view model.
    /// </summary>
    public class MoveAppliancesPageViewModel : BaseViewModel
    {
        #region FieldsAndProperties

        /// <summary>
        /// Keeps the page's list of appliances for the zone being edited, sorted by friendly name
        /// and rebuilt from the zone cache on each initialize.
        /// </summary>
        private ObservableCollection<DirectAppliance> _appliances;
        private DirectZone _currentZone;

        // The selected appliances
        private List<string> _appliancesSelected = new List<string>();

        // Used for no device paired.
        private bool _hasNoAppliances;

        private bool _showTitle;

        private ICommand _applianceTappedCommand;
        private ICommand _selectZoneCommand;
        private ICommand _navigateBackToZoneCommand;

        /// <summary>
        /// All three commands are created once here, so their setters only raise change
        /// notifications if a command is later swapped.
        /// </summary>
        public MoveAppliancesPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            ApplianceSelectedCommand = new Command(ExecuteApplianceSelectedCommand);
            SelectZoneCommand = new Command(ExecuteSelectZoneCommand);
            NavigateBackToZoneCommand = new Command(ExecuteNavigateBackToZoneCommand);
        }

        /// <summary>
        /// Gets or sets the appliance selected command.
        /// </summary>
        public ICommand ApplianceSelectedCommand
        {
            get => _applianceTappedCommand;
            set
            {
                if (Equals(_applianceTappedCommand, value)) return;
                _applianceTappedCommand = value;
                OnPropertyChanged(nameof(ApplianceSelectedCommand));
            }
        }

        /// <summary>
        /// Gets or sets the select zone command.
        /// </summary>
        public ICommand SelectZoneCommand
        {
            get => _selectZoneCommand;
            set
            {
                if (Equals(_selectZoneCommand, value)) return;
                _selectZoneCommand = value;
                OnPropertyChanged(nameof(SelectZoneCommand));
            }
        }

        /// <summary>
        /// Gets or sets the navigate back to zone command command.
        /// </summary>
        public ICommand NavigateBackToZoneCommand
        {
            get => _navigateBackToZoneCommand;
            set
            {
                if (Equals(_navigateBackToZoneCommand, value)) return;
                _navigateBackToZoneCommand = value;
                OnPropertyChanged(nameof(NavigateBackToZoneCommand));
            }
        }

        /// <summary>
        /// Gets or sets the current zone object. The zone selected by the user on the site details page.
        /// </summary>
        public DirectZone CurrentZone
        {
            get => _currentZone;
            set
            {
                if (Equals(_currentZone, value)) return;
                SetProperty(ref _currentZone, value);
            }
        }

        /// <summary>
        /// Gets or sets the list of appliances for the zone we are editing.
        /// </summary>
        public ObservableCollection<DirectAppliance> Appliances
        {
            get => _appliances;
            set
            {
                // The guard compares against the property itself rather than the field, which is
                // the same value because the getter returns the field.
                if (Equals(Appliances, value)) return;
                SetProperty(ref _appliances, value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this [any selected].
        /// </summary>
        /// <value><c>true</c> if [any selected]; otherwise, <c>false</c>.</value>
        public bool AnySelected => AppliancesSelected.Count > 0;

        /// <summary>
        /// Gets or sets a list of strings containing the selected appliance IDs.
        /// </summary>
        public List<string> AppliancesSelected
        {
            get => _appliancesSelected;
            set
            {
                if (Equals(AppliancesSelected, value)) return;
                // Replacing the whole list notifies the list itself and then the derived flag;
                // changing the list in place does neither, which is why the tap handler raises the
                // flag by hand.
                SetProperty(ref _appliancesSelected, value);
                OnPropertyChanged(nameof(AnySelected));
            }
        }

        /// <summary>
        /// Gets or sets a bool value that controls whether the title is visible. We only want to show the title when
        /// the list view contains appliances.
        /// </summary>
        public bool ShowTitle
        {
            get => _showTitle;
            set
            {
                if (_showTitle == value) return;
                SetProperty(ref _showTitle, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has no appliances.
        /// </summary>
        public bool HasNoAppliances
        {
            get => _hasNoAppliances;
            set
            {
                if (_hasNoAppliances == value) return;
                SetProperty(ref _hasNoAppliances, value);
            }
        }

        #endregion FieldsAndProperties

        #region InitializeMethod

        /// <summary>For the initial navigation to the page, we want to cache the values passed from the site page</summary>
        /// <param name="parameters"></param>
        public override async void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                // Without a current zone nothing is loaded, so the list, title and empty flag keep
                // their previous or default values.
                if (parameters.ContainsKey("currentZone"))
                {
                    // The zone must be set before the refresh, because the refresh builds the
                    // cache key from its site ID and matches the cached zone by its ID.
                    CurrentZone = parameters.GetValue<DirectZone>("currentZone");

                    // This refreshes the list with any names changed on the first page
                    await RefreshAppliancesFromCache();
                    // A fresh empty list clears any selection from a previous visit, and it is
                    // reset after the refresh so the selection only covers appliances that are now
                    // shown.
                    AppliancesSelected = new List<string>();
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        #endregion InitializeMethod

        #region CommandExecutes

        /// <summary>
        /// Executes the appliance selected command.
        /// </summary>
        /// <param name="obj">The object.</param>
        public void ExecuteApplianceSelectedCommand(object obj)
        {
            // A non-appliance argument throws an invalid cast here before the null check below;
            // only a null argument is ignored, after it has been logged.
            DirectAppliance appliance = (DirectAppliance)obj;

            // The wording is reversed on purpose: a selected appliance is about to be unselected,
            // and an unselected one about to be selected.
            Logger.LogEvent($"User has {(appliance?.IsSelected == true ? "unselected" : "selected")} an appliance. " +
                            $"Appliance Id: {appliance?.Id}. Zone Id: {CurrentZone?.Id}. Site Id: {CurrentZone?.SiteId}.",
                            nameof(ExecuteApplianceSelectedCommand), nameof(MoveAppliancesPageViewModel));

            if (appliance is null) return;

            if (appliance.IsSelected)
            {
                // Deselect the appliance
                appliance.IsSelected = false;
                // The screen reader hears the new state, so this announcement must come after the
                // flag is flipped to keep it in step with what is shown.
                if (IsAccessbilityEnabled)
                {
                    DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{appliance.FriendlyName} {ScreenReaderLanguageResources.Unselected}");
                }

                // Remove id from our list
                if (AppliancesSelected.Contains(appliance.Id))
                {
                    // The check makes a second unselect harmless; a missing ID changes nothing and
                    // raises no notification.
                    AppliancesSelected.Remove(appliance.Id);
                    RaisePropertyChanged(nameof(AnySelected));
                }
            }
            else
            {
                // Select the appliance
                appliance.IsSelected = true;
                if (IsAccessbilityEnabled)
                {
                    DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{appliance.FriendlyName} {ScreenReaderLanguageResources.Selected}");
                }

                // Add id to our list
                AppliancesSelected.Add(appliance.Id);
                RaisePropertyChanged(nameof(AnySelected));
            }
        }

        /// <summary>
        /// Executes the select zone command.
        /// </summary>
        /// <param name="obj">The object.</param>
        public async void ExecuteSelectZoneCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the select zone button. Zone Id: {CurrentZone?.Id}. Site Id: {CurrentZone?.SiteId}.",
                            nameof(ExecuteSelectZoneCommand), nameof(MoveAppliancesPageViewModel));

            // Acts as a re-entry guard so a double tap cannot push the zone picker twice; it is
            // always restored in the finally block, even after a failure.
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Only proceed if the user has selected at least one appliance
                    if (AppliancesSelected.Count > 0)
                    {
                        NavigationParameters param = new NavigationParameters
                        {
                            { "selectZoneMode", SelectZoneMode.MoveMultipleAppliances },
                            { "selectedAppliances", AppliancesSelected },
                            { "siteId", CurrentZone.SiteId },
                            { "currentZoneId", CurrentZone.Id }
                        };

                        // The relative path removes this page from the stack while opening the
                        // zone picker, so going back from the picker skips this page.
                        await NavigationService.NavigateAsync("../SelectZone", param);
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

        /// <summary>
        /// Executes the navigate back to zone command command.
        /// </summary>
        public async void ExecuteNavigateBackToZoneCommand()
        {
            Logger.LogEvent($"User has pressed the back to zone button. Navigating back from {nameof(MoveAppliancesPageViewModel)}. " +
                            $"Zone Id: {CurrentZone?.Id}. Site Id: {CurrentZone?.SiteId}.",
                            nameof(ExecuteNavigateBackToZoneCommand), nameof(MoveAppliancesPageViewModel));

            // Same re-entry guard as the select zone command; a tap that arrives during a
            // navigation is dropped.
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

        #endregion //CommandExecutes

        #region PrivateMethods

        /// <summary>Gets list of all zones from cache and finds the current zone by id to refresh the list of appliances</summary>
        private async Task RefreshAppliancesFromCache()
        {
            Logger.LogEvent($"Executing {nameof(RefreshAppliancesFromCache)}. " +
                            $"Zone Id: {CurrentZone?.Id}. Site Id: {CurrentZone?.SiteId}.",
                            nameof(RefreshAppliancesFromCache), nameof(MoveAppliancesPageViewModel));

            try
            {
                // A missing key or a cache read error falls back to an empty list, so a cache miss
                // shows an empty page rather than throwing. For site 7 the key is "Zones7".
                List<DirectZone> zones = await BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{CurrentZone.SiteId}")
                    .Catch(Observable.Return(new List<DirectZone>()));

                // Only the cached copy of the zone supplies the appliances, so names edited on the
                // previous page show up even if the passed-in zone is stale.
                DirectZone activeZone = zones.FirstOrDefault(x => x.Id == CurrentZone.Id);

                if (activeZone?.DirectAppliances != null)
                {
                    // Populate our list of appliances from cache and sort by FriendlyName
                    List<DirectAppliance> applianceList =
                        activeZone.DirectAppliances.OrderBy(x => x.FriendlyName).ToList();

                    // Hide the title if we have no appliances to show in the list view
                    ShowTitle = applianceList.Count > 0;

                    // Update the collection from cache
                    Appliances = new ObservableCollection<DirectAppliance>(applianceList);
                }
                else
                {
                    // A zone that is missing from the cache or has no appliance list is treated
                    // the same as a zone with no appliances.
                    ShowTitle = false;
                    Appliances = new ObservableCollection<DirectAppliance>();
                }

                // Appliances is never null here, because both branches above assign a new
                // collection.
                HasNoAppliances = Appliances.Count < 1;

                // The count logged comes from the zone passed in, not from the cached list just
                // shown, so the two can differ.
                Logger.LogEvent($"Successfully got appliances from cache. " +
                                $"Zone Id: {CurrentZone?.Id}. Site Id: {CurrentZone?.SiteId}. Number of Appliances: {CurrentZone?.DirectAppliances?.Count}.",
                                nameof(RefreshAppliancesFromCache), nameof(MoveAppliancesPageViewModel));
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        #endregion //PrivateMethods
    }
}
