/*
 * Implements Prism's INavigationAware with empty callbacks, so navigating to or from a page bound
 * to this view model triggers nothing here.
 */
using Prism.Navigation;
using Prism.Services;

namespace TorreVia.ViewModels
{
    public class NavigationPageViewModel : INavigationAware {
        public NavigationPageViewModel()
        {
         
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
          
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
         
        }
    }
}
