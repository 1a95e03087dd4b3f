/*
 * Backs a page without a navigation bar whose back button runs the view model's back command
 * instead of navigating.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorreVia.ViewModels;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WifiList : ContentPage
    {
        public WifiList()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is WifiListViewModel viewModel)
            {
                viewModel.BackCommand.Execute(null);
            }
            // Returning true suppresses default back navigation, even when no WifiListViewModel is
            // bound.
            return true;
        }

        /// <summary>The network row (CreateWifiCell, in WifiList.WifiCell).</summary>
        sealed class ItemTemplateLoader
        {
            internal WifiList root;

            /// <summary>
            /// root must be assigned before this is called.
            /// </summary>
            internal object LoadDataTemplate() => root.CreateWifiCell();
        }
    }
}
