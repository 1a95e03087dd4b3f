/*
 * Follows the successful addition of a site. It reads the site id, name and site object from the
 * navigation parameters, and reports the outcome of a site invitation when one comes back through
 * OnNavigatedTo. The add-to-site command opens a context menu of four follow-up actions: set up a
 * product, create a zone, invite members, or create another site. Each of these navigates onward
 * using this site's details. The close command goes back, passing the site id, and all commands
 * share the inherited CanNavigate flag to keep one navigation in flight at a time.
 */
using Acr.UserDialogs;
using TorreVia.Common.Constants;
using TorreVia.Model;
using TorreVia.Resx;
using MobileControls.Common;
using MobileControls.Common.DependancyService;
using MobileControls.Common.Utils;
using Prism.Navigation;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    public class AddSiteSuccessViewModel : BaseViewModel
    {
        private readonly DialogMessages _dialogMessages;
        public ICommand AddToSiteCommand { get; set; }
        public ICommand CloseCommand { get; set; }
        /// <summary>
        /// Stays Guid.Empty unless Initialize received a siteId. It is used for logging and for
        /// every onward navigation except the invite, which reads site.Id instead.
        /// </summary>
        private Guid siteId;
        private string _siteName = string.Empty;
        /// <summary>
        /// Only the invite action uses it; it stays null when no site parameter was passed.
        /// </summary>
        private DirectSite site;

        public AddSiteSuccessViewModel(INavigationService navigationService, DialogMessages dialogMessages)
            : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            AddToSiteCommand = new Command(ExecuteAddToSiteCommand);

            CloseCommand = new Command(ExecuteCloseCommand);

        }

        public string SiteName
        {
            get { return _siteName; }
            set
            {
                // Uses an ordinal comparison, so a name that differs only in letter case still
                // counts as a change and is raised.
                if (string.Equals(_siteName, value, StringComparison.Ordinal))
                    return;

                SetProperty(ref _siteName, value);
            }
        }

        /// <summary>
        /// Declared async void so the dialog awaits can run inside the navigation callback; their
        /// exceptions are caught and logged below instead of escaping.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                // Present only when an invitation outcome is handed back here; ordinary arrivals
                // skip the whole switch.
                if (parameters.ContainsKey("siteInvitationResult"))
                {
                    SiteInvitationResult result = parameters.GetValue<SiteInvitationResult>("siteInvitationResult");
                    switch (result)
                    {
                        case SiteInvitationResult.InvitationSent:
                            // A sent invitation gets a short, non-blocking toast, whereas each
                            // error and already-has-access case is shown as a dialog message.
                            DependencyService.Get<IToast>().ShowToast(LanguageResources.InvitationSentSuccessfully, ToastDuration.Short);
                            break;
                        case SiteInvitationResult.ErrorOccurred:
                            await ShowSimpleDialogMessage(_dialogMessages.AddUser_ErrorOccurred);
                            break;
                        case SiteInvitationResult.ExistingUserAlreadyHasAccess:
                            await ShowSimpleDialogMessage(_dialogMessages.AddUser_YouAlreadyHaveAccess);
                            break;
                        case SiteInvitationResult.ExistingUserAlreadyHasPendingInvite:
                            await ShowSimpleDialogMessage(_dialogMessages.AddUser_InviteAlreadyPending);
                            break;
                        case SiteInvitationResult.NewUserAlreadyHasAccess:
                            await ShowSimpleDialogMessage(_dialogMessages.AddUser_UserAlreadyHasAccess);
                            break;
                        // Any other result value is ignored without feedback.
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            // Each parameter is optional and read on its own, so a missing one leaves its field at
            // Guid.Empty, an empty string, or null.
            if (parameters.ContainsKey("siteId"))
            {
                siteId = parameters.GetValue<Guid>("siteId");
            }

            if (parameters.ContainsKey("siteName"))
            {
                SiteName = parameters.GetValue<string>("siteName");
            }

            if (parameters.ContainsKey("site"))
            {
                site = parameters.GetValue<DirectSite>("site");
            }
        }

        private async void ExecuteAddToSiteCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the add to site button. Site Id: {siteId}.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // The menu items run later from the context dialog. By then this command's
                    // finally has set CanNavigate back to true, which is what lets each item pass
                    // its own CanNavigate check.
                    ContextDialogConfig contextDialogConfig = new ContextDialogConfig
                    {
                        Title = LanguageResources.WhatToAdd
                    };

                    ObservableCollection<ContextDialogItem> items = new ObservableCollection<ContextDialogItem>
                    {
                        new ContextDialogItem()
                        {
                            Icon = "add_24px",
                            Text = LanguageResources.SetUpProduct,
                            ItemAction = async () =>
                            {
                                if (CanNavigate)
                                {
                                    CanNavigate = false;

                                    try
                                    {
                                        NavigationParameters paramAddApp = new NavigationParameters();
                                        paramAddApp.Add("siteId", siteId);
                                        paramAddApp.Add("goBackToRoot", true);

                                        // Check if the info cards are to be shown, if so add relevant parameters.
                                        if (Preferences.Get($"ShowApplianceInfoCards{(Application.Current as App).CurrentUserId}", true))
                                        {
                                            // The preference key ends with the current user id, so
                                            // each user on the device sees the appliance info
                                            // cards once: the default of true shows them, and the
                                            // stored false suppresses them afterwards.
                                            paramAddApp.Add("cardsList", InfoCardLists.AddZoneApplianceInfoCards);
                                            paramAddApp.Add("showInfoCards", true);
                                            Preferences.Set($"ShowApplianceInfoCards{(Application.Current as App).CurrentUserId}", false);
                                        }

                                        // The leading "../" makes Prism drop this success page and
                                        // push the scanner in its place, so going back from the
                                        // scanner does not land here.
                                        await NavigationService.NavigateAsync("../ScanQRCodePage", paramAddApp);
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
                        },
                        new ContextDialogItem()
                        {
                            Icon = "room_24px",
                            Text = LanguageResources.CreateNewZone,
                            ItemAction = async () =>
                            {
                                if (CanNavigate)
                                {
                                    CanNavigate = false;

                                    try
                                    {
                                        NavigationParameters paramAddZone = new NavigationParameters();
                                        paramAddZone.Add("siteId", siteId);
                                        paramAddZone.Add("goBackToRoot", true);
                                        
                                        // Check if the info cards are to be shown, if so add relevant parameters.
                                        if (Preferences.Get($"ShowZoneInfoCards{(Application.Current as App).CurrentUserId}", true))
                                        {
                                            // Uses the same show-once-per-user scheme as the
                                            // product action, but with its own key, so zone cards
                                            // and appliance cards are tracked separately.
                                            paramAddZone.Add("cardsList", InfoCardLists.AddZoneInfoCards);
                                            paramAddZone.Add("showInfoCards", true);
                                            Preferences.Set($"ShowZoneInfoCards{(Application.Current as App).CurrentUserId}", false);
                                        }

                                        await NavigationService.NavigateAsync("../AddZone", paramAddZone);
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
                        },
                        new ContextDialogItem()
                        {
                            Icon = "person_add_24px",
                            Text = LanguageResources.InviteSiteMembers,
                            ItemAction = async () =>
                            {
                                if (CanNavigate)
                                {
                                    CanNavigate = false;

                                    try
                                    {
                                        NavigationParameters paramInvite = new NavigationParameters();
                                        // Reads site.Id rather than siteId; if no site object was
                                        // passed, the null access throws and is only logged, so no
                                        // dialog opens.
                                        paramInvite.Add("siteInvitation", new DirectSiteInvitation() { SiteId = site.Id });

                                        // The path is not relative, so this page stays on the
                                        // stack beneath the email dialog.
                                        await NavigationService.NavigateAsync("DialogEmailAddressInput", paramInvite);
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
                        },
                        new ContextDialogItem()
                        {
                            Icon = "site_24px",
                            Text = LanguageResources.CreateNewSite,
                            ItemAction = async () =>
                            {
                                // This action checks the flag without clearing it, then opens the
                                // site editor in place of this page with the current siteId.
                                if (CanNavigate)
                                {
                                    try
                                    {
                                        NavigationParameters paramUsersPage = new NavigationParameters();
                                        paramUsersPage.Add("siteId", siteId);
                                        paramUsersPage.Add("goBackToRoot", true);

                                        await NavigationService.NavigateAsync("../AddEditSite", paramUsersPage);
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.LogException(ex);
                                    }
                                }
                            }
                        }
                    };

                    contextDialogConfig.DialogItems = items;

                    NavigationParameters param = new NavigationParameters();

                    param.Add("config", contextDialogConfig);

                    await NavigationService.NavigateAsync("ContextDialog", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    // Runs once the context dialog has opened, before the user has chosen any
                    // item.
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteCloseCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the close product button. Site Id: {siteId}.");

            if (CanNavigate)
            {
                // The loading indicator stays up until the using block ends, that is, until the
                // back navigation has finished or failed.
                using (_dialogs.Loading(LanguageResources.Loading))
                {
                    CanNavigate = false;

                    try
                    {
                        NavigationParameters param = new NavigationParameters();
                        param.Add("siteId", siteId);

                        // The previous page receives siteId as a navigation parameter on the way
                        // back.
                        await NavigationService.GoBackAsync(param);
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
    }
}
