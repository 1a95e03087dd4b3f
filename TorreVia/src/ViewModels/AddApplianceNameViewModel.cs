/*
 * Collects a friendly name for an appliance being added and checks it before zone selection.
 * Initialize takes the request object passed through navigation parameters and keeps its site id.
 * The next command validates the name and compares it against every appliance cached for that
 * site's zones. It then either shows a duplicate-name dialog or navigates to SelectZone carrying
 * the same request. The close command opens a confirmation dialog whose Yes button returns to the
 * root page, and both commands clear the shared CanNavigate flag while they run so extra taps are
 * ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Windows.Input;
using Akavache;
using TorreVia.Common.Constants;
using TorreVia.Model;
using TorreVia.Resx;
using Prism.Navigation;
using Xamarin.Forms;
using MobileControls.Models;
using MobileControls.Models.BLE;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;

namespace TorreVia.ViewModels
{
    public class AddApplianceNameViewModel : BaseViewModel
    {
        private readonly DialogMessages _dialogMessages;
        private Guid _siteId;
        /// <summary>
        /// Starts as a fresh request, so it is non-null even when no request arrives through
        /// navigation parameters.
        /// </summary>
        private AddApplianceRequest _addApplianceRequest = new AddApplianceRequest();
        /// <summary>
        /// Bound button label; it defaults to the save-name text and nothing in this class changes
        /// it.
        /// </summary>
        private string _nextButtonText = LanguageResources.SaveName;

        public AddApplianceNameViewModel(
            INavigationService navigationService,
            DialogMessages dialogMessages) : base(navigationService)
        {
            this._dialogMessages = dialogMessages;
            CloseCommand = new Command(ExecuteCloseCommand);
            NextCommand = new Command(ExecuteNextCommand);
        }

        public ICommand CloseCommand { get; set; }
        public ICommand NextCommand { get; set; }

        public AddApplianceRequest AddApplianceRequest
        {
            get => _addApplianceRequest;
            set
            {
                // Skips SetProperty when an equal value is assigned, so no change notification is
                // raised.
                if (Equals(_addApplianceRequest, value))
                    return;
                SetProperty(ref _addApplianceRequest, value);
            }
        }

        public string NextButtonText
        {
            get => _nextButtonText;
            set
            {
                // Ordinal comparison means a value differing only in letter case still counts as a
                // change and raises a notification.
                if (string.Equals(_nextButtonText, value, StringComparison.Ordinal))
                    return;
                SetProperty(ref _nextButtonText, value);
            }
        }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            try
            {
                // Only when the key is present does the passed request replace the default one;
                // otherwise _siteId keeps its default value.
                if (parameters.ContainsKey("addApplianceRequest"))
                {
                    AddApplianceRequest = parameters.GetValue<AddApplianceRequest>("addApplianceRequest");
                    _siteId = AddApplianceRequest.SiteId;
                }
            }
            catch (Exception forEx)
            {
                forEx.LogException();
            }
            finally
            {
                // Commands are enabled here whether or not reading the parameters threw.
                CanNavigate = true;
            }
        }

        private async void ExecuteCloseCommand(object obj)
        {
            var logMessage = $"User has pressed the close button. Appliance Id: {AddApplianceRequest?.Id}. Site Id: {AddApplianceRequest?.SiteId}.";

            logMessage.LogEvent();

            // CanNavigate works as a re-entry guard: a second tap while this runs is logged but
            // does nothing else.
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {

                    // The dialog gets two buttons: No has no action and only dismisses the dialog,
                    // while Yes carries the navigation back to root.
                    var config = new CommonDialogConfig(
                        LanguageResources.AreYouSureTitle,
                        LanguageResources.AreYouSureYouWantToCancel,
                        string.Empty,
                        nameof(ExecuteCloseCommand))
                    {
                        Buttons =
                        [
                            new() { ButtonText = LanguageResources.No },
                            
                            new()
                            {
                                ButtonText = LanguageResources.Yes,
                                IsBold = true,
                                TextColor = Color.FromHex("#72246C"),

                                ButtonAction = async () =>
                                {
                                    // The action runs whenever the dialog invokes it, not inside
                                    // this method's try block, so its own finally is what restores
                                    // CanNavigate.
                                    CanNavigate = false;

                                    try
                                    {
                                        "Navigating back to root from AddApplianceNameViewModel.".LogEvent("OnNavigatedTo");

                                        // reloadTab is passed so the root page can refresh after
                                        // the cancelled addition.
                                        await NavigationService.GoBackToRootAsync(new NavigationParameters{ { "reloadTab", true} });
                                    }
                                    finally
                                    {
                                        CanNavigate = true;
                                    }
                                }
                            }
                        ]
                    };

                    var param = new NavigationParameters {{"commonDialogConfig", config}};

                    // The config reaches the CommonDialog page through parameters; the outer
                    // finally re-enables commands once this navigation call returns.
                    await NavigationService.NavigateAsync("CommonDialog", param);
                }
                catch (Exception ex)
                {
                    ex.LogException();
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteNextCommand(object obj)
        {
            var logMessage = $"User has pressed the next button button. Appliance Name: {AddApplianceRequest?.ApplianceFriendlyName}. Appliance Id: {AddApplianceRequest?.Id}. Site Id: {AddApplianceRequest?.SiteId}.";

            logMessage.LogEvent();
            
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Navigation continues only when the name passes validation; otherwise the
                    // method just falls through to the finally.
                    if (AddApplianceRequest.ValidateProperty(nameof(AddApplianceRequest.ApplianceFriendlyName)))
                    {
                        // Zones come from the local-machine cache under a key built from the site
                        // id; any failed lookup, such as a missing key, yields an empty list
                        // instead of throwing.
                        var zones =
                            await BlobCache.LocalMachine
                                .GetObject<List<DirectZone>>($"Zones{_siteId}")
                                .Catch(Observable.Return(new List<DirectZone>()));

                        // A null cached value is replaced by an empty list so the flattening below
                        // cannot fail.
                        zones ??= [];

                        var allAppliances = zones.SelectMany(x => x.DirectAppliances).ToList();

                        // Both names are trimmed and compared ignoring case, so an existing "
                        // Kitchen Heater" matches a new "kitchen heater "; unnamed appliances are
                        // skipped.
                        if (allAppliances.Any(x => x.FriendlyName != null && x.FriendlyName.Trim().Equals(AddApplianceRequest.ApplianceFriendlyName.Trim(), StringComparison.OrdinalIgnoreCase)))
                        {
                            await ShowSimpleDialogMessage(_dialogMessages.ApplianceNameAlreadyExists);
                            // Returning here still runs the finally, so the user can edit the name
                            // and press next again.
                            return;
                        }

                        // The same request instance is forwarded, so the zone page continues
                        // filling in the object named here.
                        var param = new NavigationParameters
                        {
                            { "siteId", _siteId },
                            { "addApplianceRequest", AddApplianceRequest },
                            { "selectZoneMode", SelectZoneMode.AddAppliance }
                        };

                        await NavigationService.NavigateAsync("SelectZone", param);
                    }
                }
                catch (Exception ex)
                {
                    ex.LogException();
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
