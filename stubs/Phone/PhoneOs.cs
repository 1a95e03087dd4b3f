// Stands in for the phone's Android system (the part outside the app): it starts the app's process (the
// Application subclass that the app's manifest attribute names), launches the MainLauncher activity, keeps the
// task's activities and moves them through their lifecycle at Android's times (a start from the app or from a
// tapped notification, back, home, return), and shows other apps (the browser, the settings, the store) in
// front of the app until back. Every lifecycle call runs on the app's main thread (Android.Host.MainLoop).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Runtime.Loader;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.Runtime;
using Activity = Android.App.Activity;

namespace TorreVia.Phone
{
    enum Life { Created, Started, Resumed, Paused, Stopped }

    public static class PhoneOs
    {
        static readonly List<Activity> task = new List<Activity>();            // the app's activities, top last
        static readonly Dictionary<Activity, Life> life = new Dictionary<Activity, Life>();
        static Type launcher;

        /// <summary>Another app shown in front of the app (the browser, the settings...), or null.</summary>
        public static object Front { get; private set; }
        /// <summary>The user went to the home screen (sleep) and did not come back yet.</summary>
        public static bool AtHome { get; private set; }

        public static Activity Top { get { lock (task) return task.LastOrDefault(); } }
        public static bool AppOnScreen => !AtHome && Front == null && Top != null;

        /// <summary>The process starts: the app's assemblies are loaded (as Android preloads them), the
        /// Application subclass is made and created, and the launcher activity is launched.</summary>
        public static void Boot()
        {
            Network.Watch();
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                try { AssemblyLoadContext.Default.LoadFromAssemblyName(AssemblyName.GetAssemblyName(file)); } catch { }
            var types = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == "Android"))
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                .Where(t => !t.IsAbstract).ToList();
            var appType = types.FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && t.GetCustomAttribute<ApplicationAttribute>() != null);
            launcher = types.FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                       ?? throw new InvalidOperationException("The app has no MainLauncher activity.");

            Intents.ActivityStartRequested += (from, intent) => MainLoop.Post(() => Start(intent));
            Intents.ActivityFinished += activity => MainLoop.Post(() => Finished(activity));

            var application = appType == null ? new Application()
                : appType.GetConstructor(new[] { typeof(IntPtr), typeof(JniHandleOwnership) }) is ConstructorInfo c
                    ? (Application)c.Invoke(new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer })
                    : (Application)Activator.CreateInstance(appType, true);
            Guard("Application.OnCreate", application.PerformCreate);
            LaunchFromHome();
        }

        /// <summary>The user taps the app's icon on the home screen.</summary>
        static void LaunchFromHome() => MainLoop.Post(() =>
        {
            AtHome = false;
            var top = Top;
            if (top != null) { Show(top); return; }
            var intent = new Intent(Intent.ActionMain) { Component = launcher }.AddCategory(Intent.CategoryLauncher).AddFlags(ActivityFlags.NewTask);
            Start(intent);
        });

        /// <summary>An activity start (on the main thread): the app's own activity is made, or brought to front
        /// with OnNewIntent when single-top or cleared to; any other intent opens another app in front.</summary>
        static void Start(Intent intent)
        {
            var type = intent.Component;
            if (type == null || !typeof(Activity).IsAssignableFrom(type)) { OpenOtherApp(intent); return; }
            if (intent.Flags.HasFlag(ActivityFlags.NewTask))
            {
                // Started from outside (a notification, the launcher): the app comes to the front.
                (Front as Browser)?.Cancel();
                Front = null;
                AtHome = false;
            }
            var attribute = type.GetCustomAttribute<ActivityAttribute>();
            var existing = task.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
            bool singleTop = attribute?.LaunchMode == LaunchMode.SingleTop || intent.Flags.HasFlag(ActivityFlags.SingleTop);
            bool clearTop = intent.Flags.HasFlag(ActivityFlags.ClearTop);
            if (existing != null && singleTop && (existing == Top || clearTop))
            {
                foreach (var above in task.SkipWhile(a => a != existing).Skip(1).Reverse().ToList()) Destroy(above);
                var was = life[existing];
                if (was == Life.Resumed) Move(existing, Life.Paused);
                if (was == Life.Stopped) Move(existing, Life.Started);
                Guard("OnNewIntent", () => existing.PerformNewIntent(intent));
                if (!AtHome && Front == null) Move(existing, Life.Resumed);
                return;
            }
            if (existing != null && clearTop)
                foreach (var gone in task.SkipWhile(a => a != existing).Reverse().ToList()) Destroy(gone);

            var below = Top;
            if (below != null && life[below] == Life.Resumed) Move(below, Life.Paused);
            var activity = (Activity)Activator.CreateInstance(type, true);
            activity.Intent = intent;
            lock (task) task.Add(activity);
            life[activity] = Life.Created;
            Guard(type.Name + ".OnCreate", () => activity.PerformCreate(null));
            AtHome = false;
            Front = null;
            Move(activity, Life.Resumed);
            if (below != null && task.Contains(below))
            {
                Move(below, Life.Stopped);
                if (below.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true) Destroy(below);
            }
        }

        /// <summary>An activity called Finish: it goes, and the one below comes back if it was on top.</summary>
        static void Finished(Activity activity)
        {
            if (!task.Contains(activity)) return;
            bool wasTop = activity == Top;
            if (life[activity] == Life.Resumed) Move(activity, Life.Paused);
            lock (task) task.Remove(activity);
            if (wasTop && Top != null && !AtHome && Front == null) Move(Top, Life.Resumed);
            Move(activity, Life.Stopped);
            Guard("OnDestroy", activity.PerformDestroy);
            life.Remove(activity);
        }

        static void Destroy(Activity activity)
        {
            if (life[activity] == Life.Resumed) Move(activity, Life.Paused);
            Move(activity, Life.Stopped);
            lock (task) task.Remove(activity);
            Guard("OnDestroy", activity.PerformDestroy);
            life.Remove(activity);
        }

        /// <summary>Walks the activity through Android's lifecycle steps up or down to <paramref name="to"/>.</summary>
        static void Move(Activity a, Life to)
        {
            while (life.TryGetValue(a, out var now) && now != to)
            {
                bool up = to == Life.Resumed || (to == Life.Started && now == Life.Stopped);
                switch (now)
                {
                    case Life.Created: Step(a, Life.Started, "OnStart", a.PerformStart); break;
                    case Life.Started: if (up) Step(a, Life.Resumed, "OnResume", a.PerformResume); else Step(a, Life.Stopped, "OnStop", a.PerformStop); break;
                    case Life.Resumed: Step(a, Life.Paused, "OnPause", a.PerformPause); break;
                    case Life.Paused: if (up) Step(a, Life.Resumed, "OnResume", a.PerformResume); else Step(a, Life.Stopped, "OnStop", a.PerformStop); break;
                    case Life.Stopped: if (!up) return; Guard("OnRestart", a.PerformRestart); Step(a, Life.Started, "OnStart", a.PerformStart); break;
                }
            }
        }

        static void Step(Activity a, Life next, string name, Action call)
        {
            life[a] = next;
            Guard(a.GetType().Name + "." + name, call);
        }

        static void Show(Activity a) { if (task.Contains(a)) Move(a, Life.Resumed); }

        static void Guard(string what, Action call)
        {
            try { call(); }
            catch (Exception ex) { Console.Error.WriteLine($"!! {what} threw: {ex}"); }
        }

        // ---- what the user does with the system ----

        /// <summary>Home: the app goes to the background (OnPause, OnStop).</summary>
        public static void Home() => MainLoop.Run(() =>
        {
            AtHome = true;
            var top = Top;
            if (top != null) Move(top, Life.Stopped);
        });

        /// <summary>The user comes back to the app (its icon, or the recent apps).</summary>
        public static void Return()
        {
            if (Front != null) { AtHome = false; return; }
            LaunchFromHome();
        }

        /// <summary>Back: closes another app shown in front, else a native dialog, else goes to the activity.</summary>
        public static string Back() => MainLoop.Run(() =>
        {
            if (AtHome) return "(the home screen: back does nothing)";
            if (Front is Browser browser) { CloseFront(() => browser.Cancel()); return null; }
            if (Front != null) { CloseFront(null); return null; }
            var top = Top;
            if (top == null) return "(the app is closed)";
            var dialog = Screen.NativeDialog(top);
            if (dialog != null) { dialog.Dismiss(); return null; }
            Guard("OnBackPressed", top.PerformBackPressed);
            return null;
        });

        /// <summary>Another app's screen comes in front of the app, which is paused and stopped.</summary>
        static void OpenOtherApp(Intent intent)
        {
            var uri = intent.Data?.ToString();
            OpenFront(uri != null && intent.Action == Intent.ActionView && (uri.StartsWith("http://") || uri.StartsWith("https://"))
                ? new Browser(new Uri(uri), null, null) : (object)intent);
        }

        public static void OpenFront(object screen) => MainLoop.Run(() =>
        {
            Front = screen;
            var top = Top;
            if (top != null && !AtHome) Move(top, Life.Stopped);
        });

        /// <summary>The app in front closes; the app comes back (OnRestart, OnStart), <paramref name="beforeResume"/>
        /// runs (as an activity result arrives before OnResume), then OnResume.</summary>
        public static void CloseFront(Action beforeResume) => MainLoop.Run(() =>
        {
            Front = null;
            var top = Top;
            if (top != null && !AtHome) Move(top, Life.Started);
            beforeResume?.Invoke();
            if (top != null && !AtHome && task.Contains(top)) Move(top, Life.Resumed);
        });

        static Uri seenUri;
        static Xamarin.Essentials.EmailMessage seenMail;

        /// <summary>What the app handed to the browser or the mail app through Xamarin.Essentials comes in front.</summary>
        static bool OpenedByEssentials()
        {
            var uri = Xamarin.Essentials.Browser.LastOpenedUri;
            var mail = Xamarin.Essentials.Email.LastMessage;
            if (!ReferenceEquals(uri, seenUri)) { seenUri = uri; MainLoop.Run(() => OpenOtherApp(new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri.ToString())))); return true; }
            if (mail != seenMail) { seenMail = mail; OpenFront("mail to " + string.Join(", ", mail.To)); return true; }
            return false;
        }

        /// <summary>Lets the app settle: queued main-thread work done, no web request under way, no loading
        /// indicator up (unless another app such as the browser is in front), quiet for a moment; at most 20 s.</summary>
        public static void Settle()
        {
            var watch = Stopwatch.StartNew();
            var quiet = TimeSpan.FromMilliseconds(600);
            while (watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                if (!MainLoop.WaitUntilIdle(TimeSpan.FromSeconds(20) - watch.Elapsed, quiet)) break;
                if (OpenedByEssentials()) continue;
                bool loading = Front == null && (Acr.UserDialogs.UserDialogs.Instance as Acr.UserDialogs.UserDialogsState)?.LoadingTitles.Count > 0;
                if (Network.InFlight == 0 && !loading) return;
                Thread.Sleep(50);
            }
            Console.WriteLine("(the app is still busy after 20 s)");
        }
    }
}
