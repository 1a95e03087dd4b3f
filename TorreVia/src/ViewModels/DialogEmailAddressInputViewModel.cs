/*
 * Backs a dialog that collects an email address for a site invitation handed over by the calling
 * page and, on confirmation, sends that invitation through the API service. OnNavigatedTo stores
 * the "siteInvitation" parameter, which has to be present before OK is pressed because the OK path
 * dereferences SiteInvitation. The button command first hides the keyboard. It then either simply
 * closes the dialog, or checks connectivity, trims and validates the address, calls SendInvitation
 * under a loading indicator and returns the integer result as "siteInvitationResult". An exception
 * returns 0 under the same key instead.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using TorreVia.Common.DependancyService;
using TorreVia.Interfaces;
using TorreVia.Model;
using MobileControls.Common.DependancyService;
using MobileControls.Common.Utils;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    public class DialogEmailAddressInputViewModel : BaseViewModel
    {
        #region private members

        private readonly IApiService _apiService;
        private DirectSiteInvitation _siteInvitation;
        private ICommand _buttonTappedCommand;

        #endregion

        #region constructor

        public DialogEmailAddressInputViewModel(INavigationService navigationService, IApiService apiService) : base(navigationService)
        {
            _apiService = apiService;
            ButtonTappedCommand = new Command(ExecuteButtonTappedCommand);
        }

        #endregion

        #region command related

        public ICommand ButtonTappedCommand
        {
            get => _buttonTappedCommand;
            set
            {
                if (Equals(_buttonTappedCommand, value))
                {
                    return;
                }

                _buttonTappedCommand = value;
                OnPropertyChanged(nameof(ButtonTappedCommand));
            }
        }

        public DirectSiteInvitation SiteInvitation
        {
            get => _siteInvitation;
            set
            {
                // Skips SetProperty when the same instance is assigned again.
                if (Equals(_siteInvitation, value))
                {
                    return;
                }

                SetProperty(ref _siteInvitation, value);
            }
        }
        #endregion

        #region navigation
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                // Without this key SiteInvitation keeps its previous value, which is null on first
                // navigation.
                if (parameters.ContainsKey("siteInvitation"))
                {
                    SiteInvitation = parameters.GetValue<DirectSiteInvitation>("siteInvitation");
                }
            }
            catch (Exception exception)
            {
                // A failure while reading the parameter is logged rather than thrown, and
                // SiteInvitation is left as it was.
                Logger.LogException(exception);
            }
        }
        #endregion

        #region command handling

        private async void ExecuteButtonTappedCommand(object obj)
        {
            // Logged before the CanNavigate check, so repeat taps that are ignored are still
            // recorded.
            Logger.LogEvent($"User has pressed the {obj} button. Email Address: {SiteInvitation?.EmailAddress}. Site Id: {SiteInvitation?.SiteId}.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    DependencyService.Get<IKeyboardHelper>().HideKeyboard();

                    // Any parameter other than "OK" closes the dialog without returning a result.
                    if (obj.ToString() == "OK")
                    {
                        var isConnected = Connectivity.NetworkAccess == NetworkAccess.Internet;

                        // Without internet the dialog stays open and shows a toast. The finally
                        // block still re-enables the buttons.
                        if (!isConnected)
                        {
                            var toast = DependencyService.Get<IToast>();
                            toast.ShowToast(TorreVia.Resx.LanguageResources.NoInternetTitle, MobileControls.Common.ToastDuration.Long, "#D7324F", MobileControls.Common.ToastLocation.Bottom);
                            return;
                        }

                        // Trimmed before validation, so leading and trailing spaces are neither
                        // validated nor sent.
                        SiteInvitation.EmailAddress = SiteInvitation.EmailAddress?.Trim();

                        // If validation fails, nothing is sent and the dialog stays open for
                        // correction.
                        if (SiteInvitation.ValidateProperty(nameof(DirectSiteInvitation.EmailAddress)))
                        {
                            // The loading indicator is disposed only after GoBackAsync returns, so
                            // it covers both the API call and the navigation back.
                            using (_dialogs.Loading(TorreVia.Resx.LanguageResources.Saving))
                            {
                                int result = await SendInvitation();

                                var param = new NavigationParameters
                                {
                                    { "siteInvitationResult", result }
                                };

                                await NavigationService.GoBackAsync(param);
                            }
                        }
                    }
                    else
                    {
                        await NavigationService.GoBackAsync();
                    }
                }
                catch (Exception ex)
                {
                    // On any failure, including one from the API call, the opening page still
                    // receives a result of 0 for the attempt.
                    HandleError(ex, nameof(ExecuteButtonTappedCommand), nameof(DialogEmailAddressInputViewModel), null, Guid.Empty);

                    var param = new NavigationParameters
                    {
                        { "siteInvitationResult", 0 }
                    };

                    await NavigationService.GoBackAsync(param);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
        /// <summary>
        /// Returns the API's integer unchanged. The cast to SiteInvitationResult is used only to
        /// log it as that enum.
        /// </summary>
        private async Task<int> SendInvitation()
        {
            Logger.LogEvent($"Calling API to invite user to site. Email Address: {SiteInvitation?.EmailAddress}. Site Id: {SiteInvitation?.SiteId}.");

            var result =  await _apiService.InviteUserToSite(SiteInvitation);

            Logger.LogEvent($"Successfully returned from API. Result: {(Common.Constants.SiteInvitationResult)result}. Email Address: {SiteInvitation?.EmailAddress}. Site Id: {SiteInvitation?.SiteId}.");

            return result;
        }
        #endregion
    }
}
