/*
 * Drives a page that offers to take ownership of an appliance being added. It receives a site id
 * and an add-appliance request through Prism navigation. Its three commands do different things:
 * one closes the flow after a confirmation dialog, one opens an external contact page in the
 * browser, and one moves on to the AddEditApplianceBle page carrying the same request and site id.
 * Initialize has to run before the take-ownership command so there is something to forward. Each
 * handler checks and sets the base class CanNavigate flag, so while one is awaiting, taps on any
 * of the three are ignored.
 */
using Prism.Navigation;
using System;
using System.Windows.Input;
using System.Collections.Generic;
using PropertyChanged;
using TorreVia.Model;
using MobileControls.Models;
using Xamarin.Forms;
using MobileControls.Common.Utils;
using TorreVia.Common.Constants;
using TorreVia.Resx;
using MobileControls.Model.ControlModels;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace TorreVia.ViewModels
{
    [AddINotifyPropertyChangedInterface]
    public class AddApplianceTakeOwnershipViewModel : BaseViewModel
    {
        /// <summary>
        /// Stays Guid.Empty unless Initialize finds a "siteId" parameter.
        /// </summary>
        private Guid _SiteId;
        /// <summary>
        /// Stays null unless Initialize finds an "addApplianceRequest" parameter. It is only
        /// forwarded, never read here.
        /// </summary>
        private AddApplianceRequest _addApplianceRequest;

        /// <summary>
        /// Each command is created once here. The setters below raise a change notification only
        /// when a different instance is assigned.
        /// </summary>
        public AddApplianceTakeOwnershipViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            CloseCommand = new Command(ExecuteCloseCommand);
            TakeOwnershipCommand = new Command(ExecuteTakeOwnershipCommand); 
            ContactUsCommand = new Command(ExecuteContactUsCommand);
        }

        private ICommand _CloseCommand;
        public ICommand CloseCommand
        {
            get => _CloseCommand;
            set
            {
                if (Equals(_CloseCommand, value))
                    return;
                _CloseCommand = value;
                OnPropertyChanged(nameof(CloseCommand));
            }
        }

        private ICommand _TakeOwnershipCommand;
        public ICommand TakeOwnershipCommand
        {
            get => _TakeOwnershipCommand;
            set
            {
                if (Equals(_TakeOwnershipCommand, value))
                    return;
                _TakeOwnershipCommand = value;
                OnPropertyChanged(nameof(TakeOwnershipCommand));
            }
        }
        private ICommand _ContactUsCommand;
        public ICommand ContactUsCommand
        {
            get => _ContactUsCommand;
            set
            {
                if (Equals(_ContactUsCommand, value))
                    return;
                _ContactUsCommand = value;
                OnPropertyChanged(nameof(ContactUsCommand));
            }
        }
        /// <summary>
        /// Private, so bindings cannot reach it. The equality check skips the notification when the
        /// id is unchanged.
        /// </summary>
        private Guid SiteId
        {
            get => _SiteId;
            set
            {
                if (_SiteId == value)
                    return;
                _SiteId = value;
                OnPropertyChanged(nameof(SiteId));
            }
        }

        /// <summary>
        /// Both keys are optional. A missing key leaves the field at its current value rather than
        /// clearing it.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            if (parameters.ContainsKey("siteId"))
            {
                SiteId = parameters.GetValue<Guid>("siteId");
            }

            if (parameters.ContainsKey("addApplianceRequest"))
            {
                _addApplianceRequest = parameters.GetValue<AddApplianceRequest>("addApplianceRequest");
            }
        }

        private async void ExecuteCloseCommand(object obj)
        {
            // Logged before the CanNavigate check, so presses ignored by the guard are still
            // recorded.
            Logger.LogEvent($"User has pressed the close button. Site Id: {SiteId}.", cPage: nameof(AddApplianceTakeOwnershipViewModel));
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The confirmation is shown by navigating to the "CommonDialog" page with this
                    // config as a parameter.
                    CommonDialogConfig dialogConfig = new CommonDialogConfig(
                        LanguageResources.AreYouSureTitle, LanguageResources.AreYouSureYouWantToCancel, "", "ExecuteCloseCommand");

                    // The No button carries no action. Only Yes, styled bold and coloured,
                    // performs the return to root.
                    List<DialogButton> dialogButtons = new List<DialogButton>()
                    {
                        new DialogButton() {ButtonText = LanguageResources.No},
                        new DialogButton() {ButtonText = LanguageResources.Yes, IsBold = true, TextColor = Color.FromHex("#72246C"), ButtonAction = new Func<Task>(async () =>
                            {
                                // The Yes action runs later, when the user answers. By then the
                                // outer finally may already have reset CanNavigate to true, so it
                                // locks the flag again for its own navigation.
                                CanNavigate = false;
                                try
                                {
                                    await Task.Delay(100);
                                    Logger.LogEvent("Navigating back to root from AddApplianceTakeOwnershipViewModel.", eventName: "OnNavigatedTo", cPage: nameof(AddApplianceTakeOwnershipViewModel));
                                    NavigationParameters param = new NavigationParameters();
                                    // The root page receives reloadTab = true alongside the back
                                    // navigation.
                                    param.Add("reloadTab", true);
                                    await NavigationService.GoBackToRootAsync(param);
                                }
                                finally
                                {
                                    CanNavigate = true;
                                }
                            }) }
                    };

                    dialogConfig.Buttons = dialogButtons;

                    NavigationParameters dialogParams = new NavigationParameters
                    {
                        { "commonDialogConfig", dialogConfig }
                    };

                    await NavigationService.NavigateAsync("CommonDialog", dialogParams);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteCloseCommand), nameof(AddApplianceTakeOwnershipViewModel));
                }
                finally
                {
                    // Runs whether the dialog navigation succeeded or threw, so a failed attempt
                    // does not leave every command disabled.
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteContactUsCommand(object obj)
        {
            // Unlike the other two handlers, this one logs only after passing the guard.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Logger.LogEvent("User selected contact us button", eventName: nameof(ExecuteContactUsCommand), cPage: typeof(AddApplianceTakeOwnershipViewModel).ToString());
                    // Xamarin.Essentials opens the page in a browser. Any failure lands in the
                    // catch below and is logged, not rethrown.
                    await Browser.OpenAsync("https://www.contact-page.example");
                }
                catch (Exception e)
                {
                    Logger.LogException(e, nameof(ExecuteContactUsCommand), nameof(AddApplianceTakeOwnershipViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteTakeOwnershipCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the take ownership button. Site Id: {SiteId}.", cPage: nameof(AddApplianceTakeOwnershipViewModel));
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Forwards the request and site id exactly as Initialize stored them, so
                    // Guid.Empty or null pass through when those parameters were absent. The page
                    // type is fixed to AddAppliance.
                    var loadFromCacheParam = new NavigationParameters
                        {
                            {"addApplianceRequest", _addApplianceRequest},
                            {"siteId", SiteId},
                            {"pageType", AddEditApplianceBlePageType.AddAppliance}
                        };
                    // Prism's "../" prefix removes this page from the stack before pushing the
                    // next one, so going back from AddEditApplianceBle does not return here.
                    await NavigationService.NavigateAsync("../AddEditApplianceBle", loadFromCacheParam);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteTakeOwnershipCommand), nameof(AddApplianceTakeOwnershipViewModel));
                }
                finally
                {
                    // Re-enables all three commands after the navigation completes or fails.
                    CanNavigate = true;
                }
            }
        }
    }
}
