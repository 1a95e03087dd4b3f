// Stands in for the pointer types of Syncfusion's gauge (assembly Syncfusion.SfGauge.XForms): the schedule
// view models describe each day's periods as bar pointers (end value in minutes, colour, rounded ends).
using Xamarin.Forms;

namespace Syncfusion.SfGauge.XForms
{
    public abstract class LinearPointer
    {
        public double Value { get; set; }
    }

    public class BarPointer : LinearPointer
    {
        public Color Color { get; set; }
        public CornerRadiusType CornerRadiusType { get; set; }
        public double CornerRadius { get; set; }
        public double Thickness { get; set; }
    }

    public enum CornerRadiusType
    {
        None,
        Start,
        End,
        Both,
        OnlyLeft,
        OnlyRight
    }
}
