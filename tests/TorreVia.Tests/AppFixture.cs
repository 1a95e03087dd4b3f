// The app as the phone starts it, shared by every test: the cloud stand-in on 127.0.0.1 (the ports the app's
// config.json names), a fresh data folder (a newly installed app), then TorreVia.Droid's MainApplication and MainActivity
// through Android's lifecycle on the main loop. Helpers drive the app through its own view models' commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Android.Content;
using Android.Host;
using Android.Runtime;
using Microsoft.Identity.Client.Extensibility;
using Rg.Plugins.Popup.Services;
using TorreVia.Droid;
using TorreVia.ViewModels;
using TorreVia.Views;
using Xamarin.Forms;
using Xunit;

[assembly: Dependency(typeof(TorreVia.Tests.SignInPage))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorreVia.Tests
{
    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture> { }

    public sealed class AppFixture
    {
        /// <summary>The page the start-up routing showed (null when it showed none within the wait).</summary>
        public Type StartPage { get; }

        public AppFixture()
        {
            Environment.SetEnvironmentVariable("TORREVIA_DATA_DIR", Directory.CreateTempSubdirectory("torrevia-tests-").FullName);
            Environment.SetEnvironmentVariable("TORREVIA_LOCATION", "51.5,-0.12");
            StartCloud();
            // As Android preloads the app's assemblies: Forms registers the [assembly: Dependency] of those loaded.
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                try { AssemblyLoadContext.Default.LoadFromAssemblyName(AssemblyName.GetAssemblyName(file)); } catch { }
            new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer).PerformCreate();
            var activity = new MainActivity { Intent = new Intent(Intent.ActionMain) };
            activity.PerformCreate();
            activity.PerformStart();
            activity.PerformResume();
            if (Ui.TryUntil(() => Ui.Top != null && Ui.Top is not LoadingPage)) StartPage = Ui.OnMain(() => Ui.Top.GetType());
        }

        /// <summary>The cloud stand-in in this process (one that already answers on the port is used as it is).</summary>
        static void StartCloud()
        {
            Environment.SetEnvironmentVariable("TORREVIA_CLOUD_PORT", "5080");
            Environment.SetEnvironmentVariable("TORREVIA_CLOUD_HTTPS_PORT", "5443");
            if (Answers()) return;
            Exception error = null;
            var server = new Thread(() =>
            {
                try { typeof(TorreVia.Cloud.Identity).Assembly.EntryPoint.Invoke(null, new object[] { Array.Empty<string>() }); }
                catch (Exception e) { error = e; }
            }) { IsBackground = true };
            server.Start();
            for (int i = 0; i < 300 && server.IsAlive && !Answers(); i++) Thread.Sleep(100);
            if (!Answers()) throw new InvalidOperationException("The cloud stand-in does not answer on 127.0.0.1:5080.", error);
        }

        static bool Answers()
        {
            try { using var c = new TcpClient(); c.Connect("127.0.0.1", 5080); return true; } catch { return false; }
        }
    }

    /// <summary>The browser step of MSAL's sign-in: the cloud's sign-in page answered with <see cref="Answer"/>
    /// (email=ADDRESS, or action=cancel...), following its redirects back to the app's redirect address.</summary>
    public class SignInPage : ICustomWebUi
    {
        public static string Answer = "";
        static readonly HttpClient http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

        public async Task<Uri> AcquireAuthorizationCodeAsync(Uri authorizationUri, Uri redirectUri, CancellationToken cancellationToken)
        {
            var address = new Uri(authorizationUri + "&" + Answer);
            while (!address.ToString().StartsWith(redirectUri.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                using var response = await http.GetAsync(address, cancellationToken);
                address = response.Headers.Location is Uri next ? new Uri(address, next)
                    : throw new InvalidOperationException($"The sign-in page answered {(int)response.StatusCode} without a redirect.");
            }
            return address;
        }
    }

    /// <summary>The screen as the user meets it, read and driven on the main loop.</summary>
    public static class Ui
    {
        public static App App => (App)Xamarin.Forms.Application.Current;

        public static T OnMain<T>(Func<T> f) => MainLoop.Run(f);

        /// <summary>Runs a view model's command on the main thread, as a tap does.</summary>
        public static void Tap(ICommand command, object parameter = null) => MainLoop.Run(() => command.Execute(parameter));

        /// <summary>The top popup, else the top modal page, else the navigation page's current page.</summary>
        public static Page Top => MainLoop.Run(() =>
        {
            var main = Xamarin.Forms.Application.Current?.MainPage;
            Page page = PopupNavigation.Instance.PopupStack.LastOrDefault() ?? main?.Navigation.ModalStack.LastOrDefault() ?? main;
            return page is NavigationPage nav ? nav.CurrentPage : page;
        });

        /// <summary>An element and every element it holds, depth first.</summary>
        public static IEnumerable<Xamarin.Forms.Element> Inside(Xamarin.Forms.Element e) =>
            new[] { e }.Concat(((Xamarin.Forms.IElementController)e).LogicalChildren.SelectMany(Inside));

        public static Page[] Stack => MainLoop.Run(() => (Xamarin.Forms.Application.Current?.MainPage as NavigationPage)?.Navigation.NavigationStack.ToArray() ?? Array.Empty<Page>());

        /// <summary>The view model of the page on top, once a page of that view model is there.</summary>
        public static T ViewModel<T>()
        {
            Until(() => Top?.BindingContext is T, typeof(T).Name + " on top");
            return (T)OnMain(() => Top.BindingContext);
        }

        /// <summary>Lets the app settle (queued main-thread work, web calls) until the condition, checked on the main thread, holds.</summary>
        public static bool TryUntil(Func<bool> condition, int seconds = 30)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            do
            {
                MainLoop.WaitUntilIdle(TimeSpan.FromSeconds(5), TimeSpan.FromMilliseconds(100));
                if (MainLoop.Run(condition)) return true;
                Thread.Sleep(50);
            } while (DateTime.UtcNow < end);
            return false;
        }

        public static void Until(Func<bool> condition, string what, int seconds = 30)
        {
            if (!TryUntil(condition, seconds))
                Assert.Fail($"Waited {seconds} s for {what}. Screen: {Describe()}\nApp log (end):\n{LogTail()}");
        }

        public static string Describe() => OnMain(() =>
            string.Join(" > ", Stack.Select(p => p.GetType().Name + (p is TabbedPage t ? $"[{t.CurrentPage?.GetType().Name}]" : "")))
            + " | modal: " + string.Join(",", Xamarin.Forms.Application.Current?.MainPage?.Navigation.ModalStack.Select(p => p.GetType().Name) ?? new string[0])
            + " | popups: " + string.Join(",", PopupNavigation.Instance.PopupStack.Select(p => p.GetType().Name)));

        static string LogTail()
        {
            var log = Path.Combine(Environment.GetEnvironmentVariable("TORREVIA_DATA_DIR"), "torrevia.log");
            return File.Exists(log) ? string.Join("\n", File.ReadLines(log).TakeLast(25)) : "(no log)";
        }

        public static string NewEmail(string name = "user") => $"{name}.{Guid.NewGuid():N}@example.com";

        /// <summary>Signs a user in from the login screen (signing the current user out first, through the app),
        /// answering the country picker and the terms as they come; returns when the main page is shown.</summary>
        public static void SignIn(string email)
        {
            if (OnMain(() => Top is not LoginSignup))
            {
                OnMain(() => App.SignOutUser());
                Until(() => Top is LoginSignup, "the login screen after signing out");
            }
            SignInPage.Answer = "email=" + Uri.EscapeDataString(email);
            Tap(ViewModel<LoginSignupViewModel>().UserSignInSignUpCommand);
            Page answered = null;
            Until(() =>
            {
                var top = Top;
                if (top == answered) return false;
                if (top?.BindingContext is CountryPickerViewModel picker && picker.ListItems?.Count > 0)
                {
                    picker.CountrySelectedCommand.Execute(picker.ListItems.First(c => c.Name == "United Kingdom"));
                    picker.OKCommand.Execute(null);
                    answered = top;
                }
                else if (top?.BindingContext is DialogMessageTermsViewModel terms)
                {
                    terms.AcceptButtonCommand.Execute(null);
                    answered = top;
                }
                return Stack.Any(p => p is MainPage);
            }, "the main page after signing in " + email);
        }
    }
}
