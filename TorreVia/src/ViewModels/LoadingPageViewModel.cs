using Prism.Navigation;

namespace TorreVia.ViewModels
{
    /// <summary>
    /// Loading View model page class
    /// </summary>
    public class LoadingPageViewModel : BaseViewModel
    {
        #region Constructors
        /// <summary>
        /// Constructor with the services to pass through
        /// </summary>
        public LoadingPageViewModel(INavigationService navigationService) : base(navigationService)
        {
        }
        #endregion
    }
}
