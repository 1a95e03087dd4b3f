/*
 * Code-behind for a page without a navigation bar; back presses go to the bound view model's close
 * command, and the site name entry keeps only ASCII letters and spaces.
 */
using TorreVia.ViewModels;
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddEditSite : ContentPage
    {
        Grid grdHeader;
        Entry txtSiteName;

        public AddEditSite()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is AddEditSiteViewModel vm) {
                vm.CloseCommand.Execute(null);
            }
            // Returning true stops the default back navigation, so closing is left to
            // CloseCommand.
            return true;
        }
        private void TxtSiteName_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Other characters are stripped, so "Ab3 c" becomes "Ab c"; setting Text raises
                // this handler again, and the cleaned text then matches.
                if (!Regex.IsMatch(e.NewTextValue, @"^[a-zA-Z ]+$", RegexOptions.CultureInvariant))
                {
                    ((Entry)sender).Text = Regex.Replace(e.NewTextValue, @"[^a-zA-Z ]", string.Empty);
                }
            }
            catch
            {
            }
        }
    }
}
