using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorreVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestVoiceReadiness : ContentPage
    {
        public TestVoiceReadiness()
        {
            // Builds the XAML tree; named elements are null before this runs.
            InitializeComponent();
            // The result row is built by LoadDataTemplate (TestVoiceReadiness.ResultTemplate).
            lstVoiceTestResults.ItemTemplate = LoadDataTemplate();
        }

        /// <summary>
        /// A new site name keeps letters and spaces only, as on AddEditSite.
        /// </summary>
        private void TxtSiteName_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!System.Text.RegularExpressions.Regex.IsMatch(e.NewTextValue, @"^[a-zA-Z ]+$", System.Text.RegularExpressions.RegexOptions.CultureInvariant))
                {
                    ((Entry)sender).Text = System.Text.RegularExpressions.Regex.Replace(e.NewTextValue, @"[^a-zA-Z ]", string.Empty);
                }
            }
            catch
            {
            }
        }
    }
}
