// Stands in for FFImageLoading's TintTransformation (assembly FFImageLoading.Transformations): tints an image
// with HexColor (solid when EnableSolidColor). The colour is kept as set; this host draws no pixels.
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    public class TintTransformation : ITransformation
    {
        public string HexColor { get; set; }
        public bool EnableSolidColor { get; set; }
    }
}
