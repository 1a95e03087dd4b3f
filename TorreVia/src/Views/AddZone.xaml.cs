/*
 * Code-behind for a zone list page: it builds the list's item template in code, hides the
 * navigation bar, and routes selection callbacks and the back button to its view model.
 */
using TorreVia.ViewModels;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddZone : ContentPage, IInitialize
    {
        public AddZone()
        {
            InitializeComponent();
            lstZones.ItemTemplate = new DataTemplate(CreateZoneItemCell);
            NavigationPage.SetHasNavigationBar(this, false);
        }

        public void Initialize(INavigationParameters parameters)
        {
            if (BindingContext is AddZoneViewModel vm)
            {
                vm.OnSelected = (obj) =>
                {
                    if (obj != null)
                    {
                        // Clearing the selection lets the same item be picked again; the item is
                        // then centred without animation.
                        lstZones.SelectedItem = null;
                        lstZones.ScrollTo(obj, ScrollToPosition.Center, false);
                    }
                };
            }
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is AddZoneViewModel vm)
            {
                vm.CloseCommand.Execute(null);
            }
            // Returning true always consumes the press, so the system never pops the page itself.
            return true;
        }
    }
}
