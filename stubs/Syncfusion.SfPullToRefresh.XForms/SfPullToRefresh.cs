// Stands in for Syncfusion's SfPullToRefresh (assembly Syncfusion.SfPullToRefresh.XForms): shows its
// PullableContent; StartRefreshing/EndRefreshing turn IsRefreshing on and off; Pull() is the phone's pull-down
// gesture: it raises Pulling and, unless a handler cancels, sets IsRefreshing and runs RefreshCommand.
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.SfPullToRefresh.XForms
{
    public class SfPullToRefresh : ContentView
    {
        public static readonly BindableProperty PullableContentProperty =
            BindableProperty.Create(nameof(PullableContent), typeof(View), typeof(SfPullToRefresh), null,
                propertyChanged: (bindable, oldValue, newValue) => ((SfPullToRefresh)bindable).Content = (View)newValue);
        public static readonly BindableProperty IsRefreshingProperty =
            BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(SfPullToRefresh), false, BindingMode.TwoWay);
        public static readonly BindableProperty RefreshCommandProperty =
            BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(SfPullToRefresh));
        /// <summary>
        /// The progress colours, stroke width, thresholds, refresh-content size and TransitionMode
        /// are stored, but nothing here reads them, whereas Syncfusion's control draws its progress
        /// indicator and moves the content by them.
        /// </summary>
        public static readonly BindableProperty ProgressBackgroundColorProperty =
            BindableProperty.Create(nameof(ProgressBackgroundColor), typeof(Color), typeof(SfPullToRefresh), Color.Default);
        public static readonly BindableProperty ProgressStrokeColorProperty =
            BindableProperty.Create(nameof(ProgressStrokeColor), typeof(Color), typeof(SfPullToRefresh), Color.Default);
        public static readonly BindableProperty ProgressStrokeWidthProperty =
            BindableProperty.Create(nameof(ProgressStrokeWidth), typeof(double), typeof(SfPullToRefresh), 0d);
        public static readonly BindableProperty PullingThresholdProperty =
            BindableProperty.Create(nameof(PullingThreshold), typeof(double), typeof(SfPullToRefresh), 0d);
        public static readonly BindableProperty RefreshContentHeightProperty =
            BindableProperty.Create(nameof(RefreshContentHeight), typeof(double), typeof(SfPullToRefresh), 0d);
        public static readonly BindableProperty RefreshContentWidthProperty =
            BindableProperty.Create(nameof(RefreshContentWidth), typeof(double), typeof(SfPullToRefresh), 0d);
        public static readonly BindableProperty RefreshContentThresholdProperty =
            BindableProperty.Create(nameof(RefreshContentThreshold), typeof(double), typeof(SfPullToRefresh), 0d);
        public static readonly BindableProperty TransitionModeProperty =
            BindableProperty.Create(nameof(TransitionMode), typeof(TransitionType), typeof(SfPullToRefresh), TransitionType.SlideOnTop);

        /// <summary>
        /// Only Pulling is raised here, whereas Syncfusion's control also raises Refreshing and
        /// Refreshed around a refresh.
        /// </summary>
        public event EventHandler<PullingEventArgs> Pulling;

        public View PullableContent { get => (View)GetValue(PullableContentProperty); set => SetValue(PullableContentProperty, value); }
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public ICommand RefreshCommand { get => (ICommand)GetValue(RefreshCommandProperty); set => SetValue(RefreshCommandProperty, value); }
        public Color ProgressBackgroundColor { get => (Color)GetValue(ProgressBackgroundColorProperty); set => SetValue(ProgressBackgroundColorProperty, value); }
        public Color ProgressStrokeColor { get => (Color)GetValue(ProgressStrokeColorProperty); set => SetValue(ProgressStrokeColorProperty, value); }
        public double ProgressStrokeWidth { get => (double)GetValue(ProgressStrokeWidthProperty); set => SetValue(ProgressStrokeWidthProperty, value); }
        public double PullingThreshold { get => (double)GetValue(PullingThresholdProperty); set => SetValue(PullingThresholdProperty, value); }
        public double RefreshContentHeight { get => (double)GetValue(RefreshContentHeightProperty); set => SetValue(RefreshContentHeightProperty, value); }
        public double RefreshContentWidth { get => (double)GetValue(RefreshContentWidthProperty); set => SetValue(RefreshContentWidthProperty, value); }
        public double RefreshContentThreshold { get => (double)GetValue(RefreshContentThresholdProperty); set => SetValue(RefreshContentThresholdProperty, value); }
        public TransitionType TransitionMode { get => (TransitionType)GetValue(TransitionModeProperty); set => SetValue(TransitionModeProperty, value); }

        // The app's pages clear this non-public flag by reflection; there is no shadow to draw here.
        bool HasShadow { get; set; } = true;

        public void StartRefreshing() => IsRefreshing = true;

        public void EndRefreshing() => IsRefreshing = false;

        /// <summary>The phone's pull-down gesture, pulled past the threshold.</summary>
        public void Pull()
        {
            if (!IsEnabled || IsRefreshing)
                return;
            // The pull is reported once, already complete at Progress 100, whereas Syncfusion's
            // control raises Pulling again and again during the drag, with Progress rising towards
            // 100.
            var args = new PullingEventArgs { Progress = 100 };
            Pulling?.Invoke(this, args);
            if (args.Cancel)
                return;
            IsRefreshing = true;
            var command = RefreshCommand;
            if (command != null && command.CanExecute(null))
                command.Execute(null);
        }
    }

    public class PullingEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
        public double Progress { get; set; }
    }

    public enum TransitionType
    {
        SlideOnTop,
        Push
    }
}
