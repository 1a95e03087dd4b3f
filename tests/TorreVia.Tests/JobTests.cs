// One test per job, through the app as the phone starts it, against the cloud stand-in.
using System.Linq;
using System.Threading.Tasks;
using Prism.Ioc;
using TorreVia.Interfaces;
using TorreVia.ViewModels;
using TorreVia.Views;
using Xunit;

namespace TorreVia.Tests
{
    /// <summary>
    /// Tests in one xUnit collection share the AppFixture and never run in parallel with each
    /// other, so each test here starts from whatever screen the previous test in the "app"
    /// collection left the single running app on.
    /// </summary>
    [Collection("app")]
    public class JobTests(AppFixture app)
    {
        [Fact]
        public void The_app_starts_on_the_login_screen() => Assert.Equal(typeof(LoginSignup), app.StartPage);

        [Fact]
        public void A_new_user_signs_in_and_reaches_the_sites_tab_of_the_main_page()
        {
            Ui.SignIn(Ui.NewEmail());
            // MainPage is read on the main thread because Xamarin.Forms pages belong to it;
            // CurrentPage is the tab it has selected, which after sign-in is expected to be the
            // sites tab.
            Assert.IsType<SitesPageNew>(Ui.OnMain(() => Ui.Stack.OfType<MainPage>().Single().CurrentPage));
            Assert.False(string.IsNullOrEmpty(Ui.App.CurrentUserId));
        }

        [Fact]
        public void A_site_added_through_the_add_site_screens_is_created_in_the_cloud()
        {
            Ui.SignIn(Ui.NewEmail());
            // The add-site command belongs to the selected tab's view model, so the cast takes it
            // from that tab's BindingContext on the main thread before tapping it.
            Ui.Tap(Ui.OnMain(() => (SitesPageNewViewModel)Ui.Stack.OfType<MainPage>().Single().CurrentPage.BindingContext).OpenAddSiteCommand);
            Ui.Tap(Ui.ViewModel<InfoCardPageViewModel>().CloseCommand); // a new user sees the add-site cards first
            var site = Ui.ViewModel<AddEditSiteViewModel>();
            Ui.OnMain(() => site.SiteDetails.Name = "Beach House");
            Ui.Tap(site.NextCommand);
            var zones = Ui.ViewModel<TimeZonePickerViewModel>();
            // The picker fills ListItems after it appears, so the test polls until the list exists
            // and holds at least one item; the null-conditional keeps a still-null list from
            // throwing.
            Ui.Until(() => zones.ListItems?.Count > 0, "the time zones");
            Ui.Tap(zones.TimeZoneSelectedCommand, Ui.OnMain(() => zones.ListItems.First(z => z.TimeZone == "GMT Standard Time")));
            Ui.Tap(zones.OKCommand);
            Ui.Until(() => Ui.Top is AddSiteSuccess, "the site-added screen");
            // Task.Run moves the async call off the calling thread before blocking on .Result, so
            // the call's continuations never need the thread that is waiting.
            var listed = Task.Run(() => Ui.App.Container.Resolve<IApiService>().GetSites()).Result;
            // Assert.Single fails unless the new user owns exactly one site and returns that site,
            // so the name check runs on the site the screens created.
            Assert.Equal("Beach House", Assert.Single(listed).Name);
        }
    }
}
