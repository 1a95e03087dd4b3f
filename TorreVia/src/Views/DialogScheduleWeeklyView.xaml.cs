/*
 * Landscape dialog page without a navigation bar that hands the hardware back button to its view
 * model's close command.
 */
using TorreVia.ViewModels;
using MobileControls.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
  [XamlCompilation (XamlCompilationOptions.Compile)]
  public partial class DialogScheduleWeeklyView: LandscapePage
  {
    public DialogScheduleWeeklyView ()
    {
      InitializeComponent();
      NavigationPage.SetHasNavigationBar(this, false);
    }
 
    protected override bool OnBackButtonPressed()
    {
      if (this.BindingContext is DialogScheduleWeeklyViewViewModel viewModel) {
        viewModel.CloseCommand.Execute(null);
      }
      // True consumes the press, so the page never pops itself, even without that view model.
      return true;
    }
  }
}
