/*
 * Platform contract returning a Xamarin.Forms view's coordinates as a System.Drawing PointF.
 */
using System.Drawing;
using Xamarin.Forms;

namespace TorreVia.Common.DependancyService
{
    public interface ILocationFetcher
    {
        PointF GetCoordinates(VisualElement view);
    }
}
