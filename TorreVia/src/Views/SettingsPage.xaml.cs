/*
 * A settings page shown without a navigation bar whose view model can hide or show the parent
 * MainPage: Prism's Initialize subscribes to the view model's event, and the handler flips the
 * parent's visibility.
 */
using System;
using TorreVia.Common.Utils;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage, IInitialize
    {
        public SettingsPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        public void Initialize(INavigationParameters parameters)
        {
            // With any other binding context, no handler is attached and the parent is never
            // toggled.
            if (BindingContext is ViewModels.SettingsPageViewModel vm)
            {
                vm.HideMainPageEvent += Settings_HideMainPageEvent;
            }
        }

        void Settings_HideMainPageEvent(object sender, System.EventArgs e)
        {
            // A direct cast, so event args of another type throw InvalidCastException.
            var args = (HideMainPageEventArgs)e;
            if (Parent is MainPage mp)
            {
                // HideMainPage true hides the parent; false shows it again.
                mp.IsVisible = !args.HideMainPage;
            }
        }
    }
}
