/*
 * Popup renderer for CustomPopupPage that catches any exception raised while dispatching a touch.
 */
using Android.Views;
using Rg.Plugins.Popup.Droid.Renderers;

[assembly: Xamarin.Forms.ExportRenderer(typeof(TorreVia.Controls.CustomPopupPage), typeof(TorreVia.Droid.Renderers.CustomPopupPageRenderer))]
namespace TorreVia.Droid.Renderers
{
    using System;
    using Android.Content;
    
    public class CustomPopupPageRenderer : PopupPageRenderer
    {
        public CustomPopupPageRenderer(Context context) : base(context)
        {
        }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            try
            {
                return base.DispatchTouchEvent(e);
            }
            catch (Exception)
            {
                // False tells Android the touch was not handled.
                return false;
            }
        }
    }
}
