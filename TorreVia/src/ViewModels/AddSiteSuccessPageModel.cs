/*
 * Backs a confirmation screen shown after a site is added, offering two ways to leave it. Both
 * commands share the IsBusy flag: it disables their buttons and stops a second navigation from
 * starting while one is still being awaited. Close either opens the sites list (when IsCreate is
 * set) or goes back. AddToSite restarts navigation at the sites list, passing a caption and view
 * type. When the page is left by any route, SiteName, if set, is added to the outgoing navigation
 * parameters.
 */
using System;
using System.Windows.Input;
using TorreVia.Common.Localization;
using TorreVia.Common.Utils;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Forms;

namespace TorreVia.ViewModels
{
    public class AddSiteSuccessPageModel : RalbenorBaseViewModel
    {
        #region "Commands"
        public ICommand CloseCommand { get; set; }
        public ICommand AddToSiteCommand { get; set; }
        #endregion


        #region "Public Properties"
        public string SiteName { get; set; }
        public bool IsCreate { get; set; }

        public ImageSource ImageName
        {
            get
            {
                return ImageSource.FromResource(ImageConstants.InfoCloudHubImage);
            }
        }
        #endregion


        #region "Constructor"

        public AddSiteSuccessPageModel(INavigationService navigationService) : base(navigationService)
        {
            Title = "AddNewSite";
            // ObservesProperty re-runs IsNotBusy whenever IsBusy changes, so both buttons are
            // disabled during navigation and re-enabled after it.
            CloseCommand = new DelegateCommand(CloseAsyncCommand, IsNotBusy).ObservesProperty(() => IsBusy);
            AddToSiteCommand = new DelegateCommand(AddToSiteAsyncCommand, IsNotBusy).ObservesProperty(() => IsBusy);
            IsBusy = false;
        }
        #endregion


        #region "Overridden Methods"
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);

            // The key is added only when a name exists, so the receiving page may find it absent.
            if (SiteName != null)
            {
                parameters.Add(Constants.NavKeys.NewSiteName, SiteName);
            }
        } 
        #endregion


        #region Private Methods
        private async void CloseAsyncCommand()
        {
            // Repeated taps that arrive before the command refreshes CanExecute are ignored here.
            if (!IsBusy)
            {
                IsBusy = true;
                // A new site moves forward to the list; otherwise the previous page is restored.
                if (IsCreate)
                {
                    await NavigationService.NavigateAsync("SitesListPage");
                }
                else
                {
                    await NavigationService.GoBackAsync();
                }

                IsBusy = false;
            }
        }

        async void AddToSiteAsyncCommand()
        {
            if (!IsBusy)
            {
                IsBusy = true;
                var nav = new NavigationParameters();
                nav.Add(Constants.NavKeys.Caption, AppResources.SelectNewSiteToBook);
                nav.Add(Constants.NavKeys.ViewType, Constants.Views.SitesListView);
                // The leading slash makes this an absolute Prism URI, which resets the navigation
                // stack to this path.
                await NavigationService.NavigateAsync("/NavigationPage/SitesListPage", nav);
                IsBusy = false;
            }
        }

        private Boolean IsNotBusy()
        {
            return !IsBusy;
        }
        #endregion


    }
}
