/*
 * A page whose layout is built from compiled XAML and which hides its navigation bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectDayPage : ContentPage
	{
		public SelectDayPage()
		{
			InitializeComponent();

            // Hides the bar that a hosting NavigationPage would otherwise show above this page.
            NavigationPage.SetHasNavigationBar(this, false);
        }
	}
}
