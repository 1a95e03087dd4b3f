/*
 * Gives an attached Android control a white rounded-rectangle background with a colored outline,
 * and puts the control's earlier background back when the effect is removed. OnAttached stores
 * that background in a field before replacing it, and OnDetached restores from the same field, so
 * attach must run before detach. Errors in either step are written to the console rather than
 * thrown.
 */
using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using Android.Widget;
using Xamarin.Forms.Platform.Android;
using ColorExt = Xamarin.Forms.Platform.Android.ColorExtensions;
using Colors = Xamarin.Forms.Color;

[assembly: Xamarin.Forms.ResolutionGroupName("TorreVia.Common.Effects")]
[assembly: Xamarin.Forms.ExportEffect(typeof(TorreVia.Droid.Effects.BorderEffect), "BorderEffect")]
namespace TorreVia.Droid.Effects
{
    /// <summary>
    /// Shared code finds this effect by the resolution group name and the export name combined.
    /// </summary>
    public class BorderEffect : PlatformEffect
    {
        private Drawable originalBackground;
        
        protected override void OnAttached()
        {
            try
            {
                // The original background is kept so that OnDetached can restore it.
                originalBackground = Control.Background;
                GradientDrawable borderDrawable = new GradientDrawable();
                borderDrawable.SetShape(ShapeType.Rectangle);
                // Set the radius
                borderDrawable.SetCornerRadius(GetPixelSize((int)25));
                // The fill is always white, so the old background's look is hidden while the
                // effect is attached.
                borderDrawable.SetColor((int)ColorExt.ToAndroid(Colors.White));
                // Set the stroke
                borderDrawable.SetStroke(2, ColorExt.ToAndroid(Colors.FromHex("#FFE03676")));
                Control.SetBackground(borderDrawable);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Cannot set property on attached control. Error: " + ex.Message);
            }
        }

        protected override void OnDetached()
        {
            try
            {
                Control.Background = originalBackground;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Cannot set property on attached control. Error: " + ex.Message);
            }
        }

        /// <summary>
        /// The result depends on MainActivity.Instance already being set when the effect attaches.
        /// </summary>
        private static int GetPixelSize(int dp)
        {
            // Adding 0.5 before the cast rounds to the nearest pixel: 25 dp at density 2.625 gives
            // 66.
            return (int)((0.5f + (dp * MainActivity.Instance.Resources.DisplayMetrics.Density)));
        }
    }
}
