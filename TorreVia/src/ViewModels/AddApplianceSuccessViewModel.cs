/*
 * Shows the result of a completed appliance addition and offers two ways forward. Initialize reads
 * the added appliance and the site id from navigation parameters and builds the subtitle from the
 * appliance's zone name. Close returns to the root page and asks it to reload. Add-another removes
 * the cached in-memory add request and navigates to QR code scanning for the same site. Both
 * commands clear CanNavigate while running so repeated taps are ignored.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Akavache;
using System.Reactive.Linq;
using TorreVia.Model;
using Prism.Navigation;
using Xamarin.Forms;
using MobileControls.Common.Utils;
using TorreVia.Resx;

namespace TorreVia.ViewModels
{
    public class AddApplianceSuccessViewModel : BaseViewModel
    {
        private DirectAppliance _applianceDetails;
        private string _subTitle;

        public AddApplianceSuccessViewModel(INavigationService navigationService) : base(navigationService)
        {

            CloseCommand = new Command(ExecuteCloseCommand);
            AddApplianceCommand = new Command(ExecuteAddApplianceCommand);
        }

        public ICommand CloseCommand { get; set; }
        public ICommand AddApplianceCommand { get; set; }

        public DirectAppliance ApplianceDetails
        {
            get => _applianceDetails;
            set
            {
                if (Equals(_applianceDetails, value))
                    return;
                SetProperty(ref _applianceDetails, value);
            }
        }

        public string Subtitle
        {
            get => _subTitle;
            set
            {
                if (string.Equals(_subTitle, value, StringComparison.Ordinal))
                    return;
                SetProperty(ref _subTitle, value);
            }
        }

        /// <summary>
        /// Holds the site id from parameters; here it is only logged and passed on when navigating
        /// away.
        /// </summary>
        private Guid _SiteId
        {
            get;
            set;
        }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            try
            {
                if (parameters.ContainsKey("applianceAdded"))
                {
                    ApplianceDetails = parameters.GetValue<DirectAppliance>("applianceAdded");
                    // ZoneName fills the placeholder in the localized format string; if the
                    // appliance value is null the exception is logged and the site id check below
                    // is skipped.
                    Subtitle = string.Format(LanguageResources.ProductSuccessfullyAddedTo, ApplianceDetails.ZoneName);
                }

                if (parameters.ContainsKey("siteId"))
                {
                    _SiteId = parameters.GetValue<Guid>("siteId");
                }
            }
            catch (Exception forEx)
            {
                forEx.LogException();
            }
        }

        private async void ExecuteCloseCommand(object obj)
        {
            var logMessage = $"User has pressed the close button. Appliance Id: {ApplianceDetails?.Id}. Site Id: {_SiteId}. Zone Id: {ApplianceDetails?.ZoneId}.";

            logMessage.LogEvent();

            // Re-entry guard: taps while a navigation is in progress are logged but otherwise
            // ignored.
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // reloadTab asks the root page to refresh, and the site id tells it which site
                    // to show.
                    var param = new NavigationParameters {{"reloadTab", true}, {"siteId", _SiteId }};

                    await NavigationService.GoBackToRootAsync(param);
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

        private async void ExecuteAddApplianceCommand(object obj)
        {
            var logMessage = $"User has pressed the add another appliance button. Site Id: {_SiteId}.";

            logMessage.LogEvent();
            
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Removes the AddApplianceRequest entry from the in-memory cache so the next
                    // addition does not pick up the previous request.
                    await BlobCache.InMemory.InvalidateObject<AddApplianceRequest>("AddApplianceRequest");
                    
                    var param = new NavigationParameters { { "siteId", _SiteId } };

                    // The ../ prefix navigates relative to the previous page, so the scan page
                    // takes this page's place in the stack.
                    await NavigationService.NavigateAsync("../ScanQRCodePage", param);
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
