// Stands in for the Android-only parts of libraries that TorreVia.Droid calls and that need no other stand-in:
// Xamarin.Essentials' Platform (Init, the current activity, permission results), Plugin.CurrentActivity,
// ContextMenu's Android renderer hook, FFImageLoading's Android renderer init, ZXing.Net.Mobile's Android
// init, MSAL's Android AuthenticationContinuationHelper, and the SkiaSharp.Views.Forms namespace.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        static readonly List<(int requestCode, string[] permissions, Permission[] results)> results = new List<(int, string[], Permission[])>();

        public static Activity CurrentActivity { get; private set; }
        public static Context AppContext => Android.App.Application.Context ?? CurrentActivity;

        public static void Init(Activity activity, Bundle bundle) => CurrentActivity = activity;

        /// <summary>The permission dialogs' answers, as the activity hands them on.</summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            lock (results) results.Add((requestCode, permissions, grantResults));
        }

        /// <summary>The answers of a request that reached Essentials through the activity; null if none did.</summary>
        public static Permission[] ResultOf(int requestCode)
        {
            lock (results) return results.LastOrDefault(r => r.requestCode == requestCode).results;
        }
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new Implementation();

        sealed class Implementation : ICurrentActivity
        {
            public Activity Activity { get; set; }
        }
    }
}

namespace ContextMenu.Droid
{
    public static class ContextMenuViewRenderer
    {
        /// <summary>Keeps the renderer from the linker; nothing to do here.</summary>
        public static void Preserve() { }
    }
}

namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static bool IsInitialized { get; private set; }
        public static bool? FastRenderer { get; private set; }

        public static void Init(bool? enableFastRenderer)
        {
            FastRenderer = enableFastRenderer;
            IsInitialized = true;
        }
    }
}

namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        public static bool IsInitialized { get; private set; }
        public static void Init() => IsInitialized = true;
    }
}

namespace Microsoft.Identity.Client
{
    /// <summary>On Android MSAL's interactive sign-in runs in a browser activity whose result comes back through
    /// the app's OnActivityResult. Here no such activity exists (the shared MSAL build runs its own browser
    /// step), so a result handed on is only kept.</summary>
    public static class AuthenticationContinuationHelper
    {
        public static (int requestCode, Result resultCode, Intent data)? LastResult { get; private set; }

        public static void SetAuthenticationContinuationEventArgs(int requestCode, Result resultCode, Intent data) =>
            LastResult = (requestCode, resultCode, data);
    }
}

namespace SkiaSharp.Views.Forms
{
    /// <summary>Namespace marker (TorreVia.Droid imports SkiaSharp.Views.Forms and uses nothing from it).</summary>
    public static class NamespaceMarker { }
}
