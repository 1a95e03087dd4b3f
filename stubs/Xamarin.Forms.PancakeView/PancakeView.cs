// Stands in for PancakeView (assembly Xamarin.Forms.PancakeView): a content view with per-corner radii and a
// drop shadow (given in XAML through ShadowMarkup). It shows its Content; corners and shadow are kept as set.
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms.PancakeView
{
    /// <summary>
    /// Only CornerRadius and Shadow exist here, whereas PancakeView also offers border and gradient
    /// background properties.
    /// </summary>
    public class PancakeView : ContentView
    {
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(PancakeView), default(CornerRadius));
        public static readonly BindableProperty ShadowProperty =
            BindableProperty.Create(nameof(Shadow), typeof(DropShadow), typeof(PancakeView));

        public CornerRadius CornerRadius { get => (CornerRadius)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public DropShadow Shadow { get => (DropShadow)GetValue(ShadowProperty); set => SetValue(ShadowProperty, value); }
    }

    public class DropShadow
    {
        public Color Color { get; set; }
        public Point Offset { get; set; }
        public float BlurRadius { get; set; }
        public float Opacity { get; set; }
    }

    [AcceptEmptyServiceProvider]
    public class ShadowMarkup : IMarkupExtension<DropShadow>
    {
        public Color Color { get; set; } = Color.Black;
        public Point Offset { get; set; }
        public float BlurRadius { get; set; }
        public float Opacity { get; set; }

        public DropShadow ProvideValue(System.IServiceProvider serviceProvider) =>
            new DropShadow { Color = Color, Offset = Offset, BlurRadius = BlurRadius, Opacity = Opacity };

        object IMarkupExtension.ProvideValue(System.IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
