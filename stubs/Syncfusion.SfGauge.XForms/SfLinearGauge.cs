// Stands in for Syncfusion's linear gauge (assembly Syncfusion.SfGauge.XForms), written from the schedule views:
// a view holding scales, each a range (Minimum to Maximum) with the bar pointers bound to it. There is no drawing
// here: the phone prints a gauge as its pointers.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.SfGauge.XForms
{
    public class SfLinearGauge : View
    {
        public SfLinearGauge()
        {
            // A scale binds against the gauge's binding context, as the gauge's children do.
            Scales.CollectionChanged += (s, e) => OnBindingContextChanged();
        }

        public ObservableCollection<LinearScale> Scales { get; } = new ObservableCollection<LinearScale>();

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var scale in Scales) SetInheritedBindingContext(scale, BindingContext);
        }
    }

    public class LinearScale : BindableObject
    {
        public static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(Minimum), typeof(double), typeof(LinearScale), 0d);
        public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(double), typeof(LinearScale), 100d);
        public static readonly BindableProperty PointersProperty = BindableProperty.Create(nameof(Pointers), typeof(IList<LinearPointer>), typeof(LinearScale));

        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }

        /// <summary>Bars from Minimum to each one's Value, drawn in order: a later bar covers an earlier one.</summary>
        public IList<LinearPointer> Pointers { get => (IList<LinearPointer>)GetValue(PointersProperty); set => SetValue(PointersProperty, value); }
    }
}
