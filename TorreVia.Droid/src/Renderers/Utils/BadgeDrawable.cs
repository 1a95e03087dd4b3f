/*
 * Paints a filled circle in the top-right corner of the canvas clip bounds, but only after
 * SetVisible(true); SetVisible also asks for a redraw.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace TorreVia.Droid.Renderers.Utils
{
    public class BadgeDrawable : Drawable
    {
        private readonly Paint mbadgePaint;
        private bool mwillDraw;
        
        public BadgeDrawable(Context context)
        {
            mbadgePaint = new Paint()
            {
                Color = Color.ParseColor("#E43E5C"),
                AntiAlias = true,
            };
            mbadgePaint.SetStyle(Paint.Style.Fill);
        }

        public override int Opacity { get { return 100; } }

        public override void Draw(Canvas canvas)
        {
            if (!mwillDraw)
            {
                return;
            }

            Rect bounds = canvas.ClipBounds;

            float width = bounds.Right - bounds.Left;
            float height = bounds.Bottom - bounds.Top;

            // Position the badge in the top-right corner of the drawable
            float radius = (System.Math.Min(width, height) / 2 - 10) / 2;
            // Bounds of 100 by 80 give a radius of (40 − 10) / 2 = 15 and a centre at (85, 15).
            float centerX = width - radius;
            float centerY = radius;

            // Draw badge circle
            canvas.DrawCircle(centerX, centerY, radius, mbadgePaint);
        }

        public override void SetAlpha(int alpha)
        {
        }

        public override void SetColorFilter(ColorFilter colorFilter)
        {
        }

        public void SetVisible(bool visible)
        {
            mwillDraw = visible;
            InvalidateSelf();
        }
    }
}
