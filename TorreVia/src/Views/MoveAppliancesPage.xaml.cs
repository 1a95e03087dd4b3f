/*
 * Xamarin.Forms page without a navigation bar whose hardware back button runs the view model's
 * NavigateBackToZoneCommand.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MoveAppliancesPage : ContentPage
	{
		public MoveAppliancesPage()
		{
			InitializeComponent();
			NavigationPage.SetHasNavigationBar(this, false);
		}

		protected override bool OnBackButtonPressed()
		{
			if (BindingContext is ViewModels.MoveAppliancesPageViewModel viewModel)
				viewModel.NavigateBackToZoneCommand.Execute(null);
			// Returning true suppresses the default page pop, even when no matching view model is
			// bound.
			return true;
		}
	}
}
