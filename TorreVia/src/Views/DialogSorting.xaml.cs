/*
 * Shows a sorting popup. When it is opened through Prism navigation with a "frame" parameter, it
 * moves its grid down to that frame's screen Y coordinate, which a platform ILocationFetcher
 * service supplies. The hardware back button runs the view model's close command instead of the
 * default pop.
 */
using TorreVia.Common.DependancyService;
using TorreVia.Controls;
using TorreVia.ViewModels;
using MobileControls.Common.Utils;
using Prism.Common;
using Prism.Navigation;
using System;
using Xamarin.Forms;

namespace TorreVia.Views
{
    public partial class DialogSorting : CustomPopupPage, Prism.Navigation.IInitialize
    {
        #region Constructor
        public DialogSorting()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }
        #endregion

        #region IInitialize implementation
        public virtual void Initialize(INavigationParameters parameters)
        {
            try
            {
                if (parameters.ContainsKey("frame"))
                {
                    Frame frame = parameters.GetValue<Frame>("frame");
                    System.Drawing.PointF point = DependencyService.Get<ILocationFetcher>().GetCoordinates(frame);
                    // Only Y is applied, so the grid keeps its horizontal layout.
                    grid.TranslationY = point.Y;
                }
            }
            catch (Exception ex)
            {
                // Positioning errors are logged and the grid stays where it was.
                Logger.LogException(ex, nameof(Initialize), typeof(DialogSorting).ToString(), string.Empty);
            }
        }
        #endregion

        #region Backbutton override
        protected override bool OnBackButtonPressed()
        {
            DialogSortingViewModel dialogSortingViewModel = BindingContext as DialogSortingViewModel;

            if(dialogSortingViewModel != null)
            {
                dialogSortingViewModel.CloseCommand.Execute(null);
            }
            // Returning true marks the press as handled, so the back button does nothing when the
            // binding context is not a DialogSortingViewModel.
            return true;
        }
        #endregion
    }
}
