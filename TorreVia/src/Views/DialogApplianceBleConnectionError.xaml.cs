#pragma warning disable RCS1110 // Declare type inside namespace.

using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    /// <summary>
    /// Appliance connection error.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogApplianceBleConnectionError : TorreVia.Controls.CustomPopupPage
    {
        /// <summary>
        /// Dialog appliance BLE connection error.
        /// </summary>
        public DialogApplianceBleConnectionError()
        {
            // Builds the XAML layout, including the full-screen transparent frame behind the card
            // whose tap runs CancelCommand; that tap is the only shown way to close the popup.
            InitializeComponent();

            // Hides the navigation bar so the popup shows no header.
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
        }

        /// <summary>
        /// On the back button pressed.
        /// </summary>
        /// <returns><c>true</c>, if back button pressed was oned, <c>false</c> otherwise.</returns>
        protected override bool OnBackButtonPressed()
        {
            //override OnBackButtonPressed
            //so we can decide if popup can be closed
            //by default it is not possible to prevent popup closing
            return true;
        }
    }
}
