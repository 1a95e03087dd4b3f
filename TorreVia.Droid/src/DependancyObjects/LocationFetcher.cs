/*
 * Returns a Xamarin.Forms element's on-screen position in density-independent units, read from its
 * Android renderer's native view.
 */
using Android.Views;
using TorreVia.Common.DependancyService;
using System.Drawing;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.Dependency(typeof(TorreVia.Droid.DependancyObjects.LocationFetcher))]
namespace TorreVia.Droid.DependancyObjects
{
    public class LocationFetcher : ILocationFetcher
    {
        public PointF GetCoordinates(VisualElement view)
        {
            IVisualElementRenderer renderer = Platform.GetRenderer(view);
            Android.Views.View nativeView = renderer.View;
            int[] locations = new int[2];
            float density = nativeView.Context.Resources.DisplayMetrics.Density;
            nativeView.GetLocationOnScreen(locations);
            // GetLocationOnScreen gives pixels, and dividing by density converts them; e.g. x =
            // 300 px at density 2.0 becomes 150.
            return new PointF(locations[0] / density, locations[1] / density);
        }
    }
}
