/*
 * Code-behind for a XAML page, compiled at build time, that builds its markup and hides the
 * navigation bar.
 */
namespace TorreVia.Views
{
    using TorreVia.Common.Behaviors;
    using TorreVia.Common.Utils;
    using TorreVia.ViewModels;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <inheritdoc cref="ContentPage" />
    /// <summary>
    /// Select Zone Multi page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectZoneMulti : ContentPage
    {
        #region Constructors

        /// <inheritdoc/>
        public SelectZoneMulti()
        {
            this.InitializeComponent();
            // The attached property only takes effect when this page is hosted inside a
            // NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }

        #endregion
    }
}
