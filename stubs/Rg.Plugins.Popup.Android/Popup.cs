// Stands in for Rg.Plugins.Popup's Android part: Popup.Init, Popup.SendBackPressed (the back button closes the
// top popup first: it stays open only when its OnBackButtonPressed returns true) and the popup page renderer
// (a touch outside the popup's content is a tap on its background), which the popup platform creates when a
// popup is pushed and puts over the activity's content at the screen's size.
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Views;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Droid.Renderers;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(PopupPage), typeof(PopupPageRenderer))]
[assembly: Xamarin.Forms.Dependency(typeof(Rg.Plugins.Popup.Droid.Impl.PopupPlatformDroid))]

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static bool IsInitialized { get; private set; }
        public static Context Context { get; private set; }

        public static void Init(Context context)
        {
            Context = context;
            IsInitialized = true;
        }

        /// <summary>True when a popup took the back press; otherwise the handler runs (the page's own back).</summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var top = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (top != null)
            {
                if (!top.SendBackButtonPressed()) _ = PopupNavigation.Instance.RemovePageAsync(top);
                return true;
            }
            backPressedHandler?.Invoke();
            return false;
        }
    }
}

namespace Rg.Plugins.Popup.Droid.Renderers
{
    public class PopupPageRenderer : PageRenderer
    {
        public PopupPageRenderer(Context context) : base(context) { }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            if (base.DispatchTouchEvent(e)) return true;
            if (e.Action != MotionEventActions.Up || !(Element is PopupPage page)) return false;
            var content = page.Content == null ? null : Xamarin.Forms.Platform.Android.Platform.GetRenderer(page.Content)?.View;
            bool inside = content != null && e.GetX() >= content.GetX() && e.GetX() < content.GetX() + content.Width
                          && e.GetY() >= content.GetY() && e.GetY() < content.GetY() + content.Height;
            if (!inside) _ = page.SendBackgroundClick();
            return !inside;
        }
    }
}

namespace Rg.Plugins.Popup.Droid.Impl
{
    /// <summary>A pushed popup gets its renderer (the one registered for its type), over the activity's content.</summary>
    public class PopupPlatformDroid : IPopupPlatform
    {
        public Task AddAsync(PopupPage page)
        {
            if (Popup.Context == null) return Task.CompletedTask;
            var renderer = Platform.GetRenderer(page) ?? Platform.CreateRendererWithContext(page, Popup.Context);
            if (renderer.View.Parent is ViewGroup parent) parent.RemoveView(renderer.View);
            if ((Popup.Context as Android.App.Activity)?.Window?.DecorView is ViewGroup decor) decor.AddView(renderer.View);
            var display = Popup.Context.Resources.DisplayMetrics;
            renderer.View.Layout(0, 0, display.WidthPixels, display.HeightPixels);
            return Task.CompletedTask;
        }

        public Task RemoveAsync(PopupPage page)
        {
            var view = Platform.GetRenderer(page)?.View;
            if (view?.Parent is ViewGroup parent) parent.RemoveView(view);
            return Task.CompletedTask;
        }
    }
}
