/*
 * Code-behind for a zone selection page. It builds the item templates for both lists, hides the
 * navigation bar, and connects to a SelectZoneViewModel found in its BindingContext. It subscribes
 * to the view model's load event and hooks a selection callback that scrolls the zone list to the
 * chosen item. A pill slides between x offsets 0 and 140 to show the current option.
 */
using TorreVia.Common;
using TorreVia.ViewModels;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectZone : ContentPage, IInitialize
    {
        public SelectZone()
        {
            InitializeComponent();
            lstZones.ItemTemplate = CreateZoneItemTemplate();
            lstPredefinedZones.ItemTemplate = new DataTemplate(CreateZoneCell);
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
        }

        public void Initialize(INavigationParameters parameters)
        {
            if (BindingContext is SelectZoneViewModel vm)
            {
                // The callback is attached only if the view model is already the binding context
                // when Initialize runs. Null selections are ignored.
                vm.OnSelected = obj =>
                {
                    if (obj != null)
                    {
                        // The scroll is marshalled to the UI thread, so the callback can be raised
                        // from any thread.
                        Device.BeginInvokeOnMainThread(() =>
                      {
                          lstZones.ScrollTo(obj, ScrollToPosition.Start, false);
                      });

                    }

                };
            }
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is SelectZoneViewModel vm)
            {
                vm.CloseCommand.Execute(null);
            }

            // Returning true suppresses default back navigation, leaving closing to the view
            // model's command.
            return true;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is SelectZoneViewModel vm)
            {
                vm.LoadComplete += Vm_LoadComplete;
            }
        }

        void Vm_LoadComplete(object sender, EventArgs e)
        {
            var vm = (SelectZoneViewModel)sender;

            // With no zones, the pill moves to x 140, the position used for the create option.
            if (vm.HasNoZones)
            {
                _ = pill.TranslateTo(140, 0);
            }
        }

        async void OptionTapped(object sender, System.EventArgs e)
        {
            await Task.Delay(10);
            var d = BindingContext;

            if (d is SelectZoneViewModel vm)
            {
                // CreateZone slides the pill to x 140; any other mode returns it to 0.
                if (vm.SelectOrCreateZone == Common.Constants.ESelectOrCreateZone.CreateZone)
                {
                    _ = pill.TranslateTo(140, 0);
                }
                else
                {
                    _ = pill.TranslateTo(0, 0);
                }
            }
        }
    }
}
