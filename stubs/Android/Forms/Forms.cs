// Stands in for Xamarin.Forms' Android platform start-up (Xamarin.Forms.Forms.Init and the platform services
// it installs): the main thread is Android.Host.MainLoop, timers and the animation ticker run on it, the
// device info comes from the display metrics, the system text styles are served, and every
// [assembly: Dependency/ExportRenderer/ExportEffect] of the loaded assemblies is registered through
// Xamarin.Forms' own Registrar; Plugin.BLE's devices get their Android BluetoothDevice.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Host;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.Dependency(typeof(SystemResourcesProvider))]
[assembly: Xamarin.Forms.Dependency(typeof(PropertiesDeserializer))]

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }
        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            if (IsInitialized) return;
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo(activity);
            // The idiom is always Phone here. Xamarin.Forms picks Tablet on Android when the
            // smallest screen width reaches 600 dp.
            Device.SetIdiom(TargetIdiom.Phone);
            // The flow direction is fixed to left to right, whatever the device's layout
            // direction, which Xamarin.Forms reads from the Android configuration.
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            // Plugin.BLE's Android build gives each device its BluetoothDevice; the address is the last 12 hex
            // digits of the device's id (Plugin.BLE builds the id from the address).
            Plugin.BLE.CrossBluetoothLE.NativeDeviceFactory = d => new global::Android.Bluetooth.BluetoothDevice(
                string.Join(":", Enumerable.Range(0, 6).Select(i => d.Id.ToString("N").Substring(20 + 2 * i, 2).ToUpperInvariant())), d.Name);
            Plugin.BLE.CrossBluetoothLE.IsBonded = d => (d.NativeDevice as global::Android.Bluetooth.BluetoothDevice)?.BondState == global::Android.Bluetooth.Bond.Bonded;
            IsInitialized = true;
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    sealed class AndroidPlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();

        public bool IsInvokeRequired => !MainLoop.IsMainThread;
        /// <summary>
        /// The theme is always Light here. Xamarin.Forms reads the night mode from the Android
        /// configuration, so dark-theme paths never run.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => MainLoop.Post(action);
        public Ticker CreateTicker() => new LoopTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using var md5 = MD5.Create();
            return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        /// <summary>Sizes in dp, after Android's text appearances (Small, Medium, Large...).</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 18,
            NamedSize.Large => 22,
            NamedSize.Body => 16,
            NamedSize.Caption => 12,
            NamedSize.Header => 96,
            NamedSize.Title => 24,
            NamedSize.Subtitle => 16,
            _ => 14,
        };

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStore(Path.Combine(Package.DataDirectory, "files"));

        public void OpenUriAction(Uri uri) =>
            (Forms.Context ?? global::Android.App.Application.Context).StartActivity(
                new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(uri.OriginalString)).AddFlags(ActivityFlags.NewTask));

        /// <summary>As Android's Handler.PostDelayed: the callback runs on the main thread after each interval
        /// while it returns true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => MainLoop.Post(() =>
            {
                bool again;
                try { again = callback(); }
                catch { timer.Dispose(); throw; }
                if (again) timer.Change(interval, Timeout.InfiniteTimeSpan); else timer.Dispose();
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => (Forms.Context as global::Android.App.Activity)?.Finish();

        /// <summary>The size a view's text needs (there is no native view to measure): characters by an
        /// average glyph width of half the font size, lines by 1.2 times it; an input view, like an EditText, has a
        /// line even while empty.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var text = view.GetType().GetProperty("Text")?.GetValue(view) as string ?? "";
            var fontSize = view.GetType().GetProperty("FontSize")?.GetValue(view) is double f && f > 0 ? f : 14;
            double lineWidth = text.Length * fontSize * 0.5;
            double width = double.IsInfinity(widthConstraint) || widthConstraint <= 0 ? lineWidth : Math.Min(lineWidth, widthConstraint);
            int lines = text.Length == 0 ? (view is InputView ? 1 : 0) : Math.Max(1, (int)Math.Ceiling(lineWidth / Math.Max(1, width)));
            var size = new Size(width, lines * fontSize * 1.2);
            return new SizeRequest(size, size);
        }

        sealed class LoopTicker : Ticker
        {
            Timer timer;
            protected override void EnableTimer() =>
                timer = new Timer(_ => MainLoop.Post(() => SendSignals()), null, 0, 16);
            protected override void DisableTimer() { timer?.Dispose(); timer = null; }
        }

        sealed class FolderStore : IIsolatedStorageFile
        {
            readonly string root;
            public FolderStore(string root) { this.root = root; Directory.CreateDirectory(root); }
            string Full(string path) => Path.Combine(root, path);
            public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }

    sealed class AndroidDeviceInfo : DeviceInfo
    {
        readonly global::Android.Util.DisplayMetrics metrics;
        /// <summary>
        /// The orientation is set once to portrait and never updated. Xamarin.Forms follows the
        /// configuration's orientation and reports changes on rotation.
        /// </summary>
        public AndroidDeviceInfo(Context context) { metrics = context.Resources.DisplayMetrics; CurrentOrientation = DeviceOrientation.Portrait; }
        public override Size PixelScreenSize => new Size(metrics.WidthPixels, metrics.HeightPixels);
        public override Size ScaledScreenSize => new Size(metrics.WidthPixels / metrics.Density, metrics.HeightPixels / metrics.Density);
        public override double ScalingFactor => metrics.Density;
    }

    /// <summary>Application.Properties, kept in the app's files as a data contract.</summary>
    sealed class PropertiesDeserializer : IDeserializer
    {
        const string File = "PropertyStore.forms";

        public async Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            var store = Device.PlatformServices.GetUserStoreForApplication();
            if (!await store.GetFileExistsAsync(File).ConfigureAwait(false)) return null;
            using var stream = await store.OpenFileAsync(File, FileMode.Open, FileAccess.Read).ConfigureAwait(false);
            try { return (IDictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>)).ReadObject(stream); }
            catch (SerializationException) { return null; }
        }

        public async Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            var store = Device.PlatformServices.GetUserStoreForApplication();
            using var stream = await store.OpenFileAsync(File, FileMode.Create, FileAccess.Write).ConfigureAwait(false);
            new DataContractSerializer(typeof(Dictionary<string, object>)).WriteObject(stream, new Dictionary<string, object>(properties));
        }
    }

    /// <summary>The device's text styles (Device.Styles), after Android's text appearances.</summary>
    sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            Style Text(double size, FontAttributes attributes = FontAttributes.None)
            {
                var style = new Style(typeof(Label));
                style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = size });
                style.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = attributes });
                return style;
            }
            return new ResourceDictionary
            {
                [Device.Styles.TitleStyleKey] = Text(20, FontAttributes.Bold),
                [Device.Styles.SubtitleStyleKey] = Text(16),
                [Device.Styles.BodyStyleKey] = Text(14),
                [Device.Styles.CaptionStyleKey] = Text(12),
                [Device.Styles.ListItemTextStyleKey] = Text(16),
                [Device.Styles.ListItemDetailTextStyleKey] = Text(14),
            };
        }
    }
}
