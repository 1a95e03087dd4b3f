/*
 * Schedule-options popup page: it hides the navigation bar, can move its content grid vertically
 * to line up with a Frame passed as a navigation parameter, and sends the hardware back button to
 * the view model's close command.
 */
using TorreVia.Common.DependancyService;
using TorreVia.ViewModels;
using MobileControls.Common.Utils;
using Prism.Navigation;
using System;
using System.Drawing;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    /// <summary>
    /// Dialog Schedule Options View
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogScheduleOptions : Controls.CustomPopupPage, Prism.Navigation.IInitialize
    {
        public DialogScheduleOptions()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        public virtual void Initialize(INavigationParameters parameters)
        {
            try
            {
                // Without a "frame" parameter the grid keeps its XAML position.
                if (parameters.ContainsKey("frame"))
                {
                    var frame = parameters.GetValue<Frame>("frame");
                    PointF point = DependencyService.Get<ILocationFetcher>(DependencyFetchTarget.GlobalInstance).GetCoordinates(frame);
                    grid.TranslationY = point.Y;
                }
            }
            catch (Exception exception)
            {
                // Failures are logged and not rethrown, so the dialog still opens unshifted.
                Logger.LogException(exception, nameof(Initialize), typeof(DialogScheduleOptions).ToString());
            }
        }
        protected override bool OnBackButtonPressed()
        {
            if (this.BindingContext is DialogScheduleOptionsViewModel viewModel)
            {
                viewModel.CloseCommand.Execute(null);
            }
            // Returning true marks the press as handled, so the default back navigation does not
            // run, even when BindingContext is not the expected view model.
            return true;
        }
    }
}
