// Stand-in for the maker's MobileControls library, written from TorreVia's calls: the controls
// the views use (xmlns mobilecontrols). Platform drawing (no overscroll, rounded corners,
// landscape, the delete key) is the platform part's; here they are the Forms elements.
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

[assembly: InternalsVisibleTo("MobileControls.Android")]

namespace MobileControls.Controls
{
    /// <summary>An Entry that reports the delete key, also when it is already empty.</summary>
    public class CustomEntryWithDeleteEvent : Entry
    {
        public event EventHandler OnBackspace;

        /// <summary>Called by the platform part when the delete key is pressed.</summary>
        internal void SendBackspace() => OnBackspace?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>A Label whose boldness can be bound.</summary>
    public class LabelWithBindableAttributes : Label
    {
        public static readonly BindableProperty IsBoldProperty = BindableProperty.Create(nameof(IsBold), typeof(bool),
            typeof(LabelWithBindableAttributes), false,
            propertyChanged: (b, o, n) => ((Label)b).FontAttributes = (bool)n ? FontAttributes.Bold : FontAttributes.None);

        public bool IsBold
        {
            get => (bool)GetValue(IsBoldProperty);
            set => SetValue(IsBoldProperty, value);
        }
    }

    /// <summary>A Label whose size does not follow the system font scale.</summary>
    public class StaticLabel : Label
    {
        public static readonly BindableProperty StaticSizeProperty = BindableProperty.Create(nameof(StaticSize), typeof(double),
            typeof(StaticLabel), -1d,
            propertyChanged: (b, o, n) => { if ((double)n > 0) ((Label)b).FontSize = (double)n; });

        public double StaticSize
        {
            get => (double)GetValue(StaticSizeProperty);
            set => SetValue(StaticSizeProperty, value);
        }
    }

    /// <summary>A ScrollView without overscroll bounce.</summary>
    public class ScrollViewNoBounce : ScrollView
    {
    }

    /// <summary>A container with rounded corners.</summary>
    public class RoundedCornerView : StackLayout
    {
    }

    /// <summary>A page painted with a vertical gradient from StartColor to EndColor.</summary>
    public class GradientContentPage : ContentPage
    {
        public static readonly BindableProperty StartColorProperty = BindableProperty.Create(nameof(StartColor), typeof(Color),
            typeof(GradientContentPage), Color.Default, propertyChanged: (b, o, n) => ((GradientContentPage)b).Paint());

        public static readonly BindableProperty EndColorProperty = BindableProperty.Create(nameof(EndColor), typeof(Color),
            typeof(GradientContentPage), Color.Default, propertyChanged: (b, o, n) => ((GradientContentPage)b).Paint());

        public Color StartColor
        {
            get => (Color)GetValue(StartColorProperty);
            set => SetValue(StartColorProperty, value);
        }

        public Color EndColor
        {
            get => (Color)GetValue(EndColorProperty);
            set => SetValue(EndColorProperty, value);
        }

        private void Paint()
        {
            Background = new LinearGradientBrush(new GradientStopCollection
            {
                new GradientStop(StartColor, 0f),
                new GradientStop(EndColor, 1f)
            }, new Point(0, 0), new Point(0, 1));
        }
    }

    /// <summary>A page shown in landscape (the platform part turns the screen while it shows).</summary>
    public class LandscapePage : ContentPage
    {
    }
}
