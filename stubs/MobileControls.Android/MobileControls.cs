// Stand-in for the Android part of the maker's MobileControls library, written from TorreVia's calls:
// Init (called last in MainActivity.OnCreate) keeps the activity and registers the Android toast and
// location services with Xamarin.Forms' DependencyService. The Android host stand-in has no toast
// widget, so a toast is kept on Toasts (newest last) for the phone to show.
using System;
using System.Collections.Generic;
using global::MobileControls.Common;
using global::MobileControls.Common.DependancyService;
using Xamarin.Forms;

namespace MobileControls.Android
{
    public static class MobileControls
    {
        static readonly List<Toast> toasts = new List<Toast>();

        /// <summary>The activity given to Init.</summary>
        public static global::Android.App.Activity Activity { get; private set; }

        /// <summary>The toasts shown so far, newest last.</summary>
        public static IReadOnlyList<Toast> Toasts { get { lock (toasts) return toasts.ToArray(); } }

        public static void Init(global::Android.App.Activity activity)
        {
            Activity = activity;
            DependencyService.Register<IToast, ToastService>();
            DependencyService.Register<ILocationService, LocationService>();
        }

        /// <summary>A toast as Android shows it: text, how long (2 s short, 3.5 s long), colour and place.</summary>
        public sealed class Toast
        {
            internal Toast(string message, ToastDuration duration, global::Android.Graphics.Color background, ToastLocation location)
            {
                Message = message;
                Duration = duration;
                Background = background;
                Location = location;
                Until = DateTime.UtcNow.AddMilliseconds(duration == ToastDuration.Long ? 3500 : 2000);
            }

            public string Message { get; }
            public ToastDuration Duration { get; }
            public global::Android.Graphics.Color Background { get; }
            public ToastLocation Location { get; }
            public DateTime Until { get; }
            public bool IsShowing => DateTime.UtcNow < Until;
            public override string ToString() => $"{Message} ({Location}, {Background})";
        }

        sealed class ToastService : IToast
        {
            public void ShowToast(string message, ToastDuration duration = ToastDuration.Short, string backgroundHex = "#323232",
                ToastLocation location = ToastLocation.Bottom)
            {
                var toast = new Toast(message ?? "", duration, global::Android.Graphics.Color.ParseColor(backgroundHex), location);
                lock (toasts) toasts.Add(toast);
                global::Android.Util.Log.Info("Toast", toast.ToString());
            }
        }

        /// <summary>The phone's location switch, from its LocationManager.</summary>
        sealed class LocationService : ILocationService
        {
            const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";

            public bool IsGlobalLocationServiceEnabled() =>
                (((global::Android.Content.Context)Activity ?? global::Android.App.Application.Context)?.GetSystemService(global::Android.Content.Context.LocationService)
                    as global::Android.Locations.LocationManager)?.IsLocationEnabled != false;

            public void EnableLocationService()
            {
                var context = (global::Android.Content.Context)Activity ?? global::Android.App.Application.Context;
                context.StartActivity(new global::Android.Content.Intent(ActionLocationSourceSettings)
                    .AddFlags(global::Android.Content.ActivityFlags.NewTask));
            }
        }
    }
}
