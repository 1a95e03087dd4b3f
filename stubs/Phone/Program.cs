// Stands in for the phone itself: it boots Android with the app installed (PhoneOs), shows the screen as text
// after each step (Screen), and takes the user's actions, one command a line on stdin:
//   tap NAME | tapend NAME (the end of an entry, where its end icon is) | type NAME TEXT (TEXT ending in \n presses
//   Enter) | back | scan TEXT | push KEY=VALUE... | pull [NAME] | swipe NAME | sleep | resume | wait SECONDS | show |
//   quit | set NAME on|off (the phone's settings: Settings.cs)
// After each command it lets the app settle: queued main-thread work done, no web request under way, no
// loading indicator up (the browser waiting for the user aside), quiet for a moment; at most 20 s.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Android.Host;
using TorreVia.Phone;

Console.OutputEncoding = System.Text.Encoding.UTF8;
var data = Package.DataDirectory;
Console.WriteLine($"phone: data folder {data}" + (System.IO.Directory.Exists(data) ? "" : " (new: the app is newly installed)"));
System.IO.Directory.CreateDirectory(data);
DeviceSettings.Install();
PhoneOs.Boot();
PhoneOs.Settle();
Show();

string line;
while ((line = Console.ReadLine()) != null)
{
    line = line.Trim();
    if (line.Length == 0 || line.StartsWith("#")) continue;
    Console.WriteLine("> " + line);
    var parts = line.Split(' ', 2);
    string verb = parts[0].ToLowerInvariant(), rest = parts.Length > 1 ? parts[1].Trim() : "";
    string said = null;
    switch (verb)
    {
        case "tap": said = PhoneOs.Front is Browser page ? page.Tap(rest) : OnMain(() => Screen.Tap(rest)); break;
        case "tapend": said = OnMain(() => Screen.TapEnd(rest)); break;
        case "type":
            var words = rest.Split(' ', 2);
            string name = words[0], text = words.Length > 1 ? words[1] : "";
            said = PhoneOs.Front is Browser form ? form.Type(name, text) : OnMain(() => Screen.Type(name, text));
            break;
        case "back": MainLoop.Run(Screen.DismissKeyboard); said = PhoneOs.Back(); break;
        case "scan": said = OnMain(() => Screen.Scan(rest)); break;
        case "pull": said = OnMain(() => Screen.Pull(rest)); break;
        case "swipe": said = OnMain(() => Screen.Swipe(rest)); break;
        case "push": said = Push(rest); break;
        case "sleep": PhoneOs.Home(); break;
        case "resume": PhoneOs.Return(); break;
        case "wait": Thread.Sleep(TimeSpan.FromSeconds(double.TryParse(rest, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var s) ? s : 1)); break;
        case "show": break;
        case "set": said = DeviceSettings.Set(rest); break;
        case "quit": Quit(); return;
        default: said = "(commands: tap NAME, tapend NAME, type NAME TEXT, back, scan TEXT, push KEY=VALUE..., pull [NAME], swipe NAME, sleep, resume, wait SECONDS, show, set NAME on|off, quit)"; break;
    }
    if (said != null) Console.WriteLine(said);
    PhoneOs.Settle();
    Show();
}
Quit();

// The finger's action runs on the main thread as an input event; what it throws is the app's crash there.
static string OnMain(Func<string> action)
{
    string result = null;
    using var done = new ManualResetEventSlim();
    MainLoop.Post(() => { try { result = action(); } finally { done.Set(); } });
    done.Wait();
    return result;
}

static void Show()
{
    try { Console.WriteLine(MainLoop.Run(Screen.Render)); }
    catch (Exception ex) { Console.WriteLine("(the screen could not be read: " + ex.GetBaseException().Message + ")"); }
    Console.WriteLine();
}

/// A push message from Firebase: KEY=VALUE pairs (a value with spaces in double quotes) make its data.
static string Push(string args)
{
    var data = new Dictionary<string, string>();
    foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(args, "(\\w+)=(?:\"([^\"]*)\"|(\\S*))"))
        data[m.Groups[1].Value] = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value;
    if (data.Count == 0) return "(push KEY=VALUE..., e.g. push title=Hello body=\"Heater on\" type=1 subtype=2)";
    Firebase.Messaging.FirebaseMessagingService.Deliver(new Firebase.Messaging.RemoteMessage("fcm", data));
    return null;
}

// The user leaves the app (OnPause, OnStop: the app saves what it keeps), then the system ends the process.
static void Quit()
{
    if (PhoneOs.AppOnScreen) { PhoneOs.Home(); PhoneOs.Settle(); }
    Environment.Exit(0);
}

namespace TorreVia.Phone
{
    /// <summary>Counts the web requests under way (HttpClient's diagnostic events), so the phone waits for them.</summary>
    public static class Network
    {
        static int inFlight;
        public static int InFlight => Volatile.Read(ref inFlight);

        public static void Watch() => DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(new Observer<KeyValuePair<string, object>>(e =>
                {
                    if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref inFlight);
                    else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref inFlight);
                }), (name, a, b) => name.StartsWith("System.Net.Http.HttpRequestOut"));
        }));

        sealed class Observer<T> : IObserver<T>
        {
            readonly Action<T> next;
            public Observer(Action<T> next) { this.next = next; }
            public void OnNext(T value) => next(value);
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }
    }
}
