// Stand-in for ContextMenu's swipe views, written from TorreVia's calls (the notification row in NotificationsPage):
// a row (View) beside which a swipe reveals a context area made from ContextTemplate, with the touch events that
// the page's handlers take. Swipe() is the finger's swipe across the row; it opens a closed row, closes an open one.
using System;
using Xamarin.Forms;

namespace ContextMenu
{
    public class BaseContextMenuView : ContentView
    {
        public static readonly BindableProperty ViewProperty = BindableProperty.Create(nameof(View), typeof(View), typeof(BaseContextMenuView),
            propertyChanged: (b, o, n) => ((BaseContextMenuView)b).SetView((View)o, (View)n));

        public static readonly BindableProperty ContextTemplateProperty = BindableProperty.Create(nameof(ContextTemplate), typeof(DataTemplate), typeof(BaseContextMenuView));

        readonly StackLayout layout = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
        View context;

        public BaseContextMenuView() => Content = layout;

        public View View { get => (View)GetValue(ViewProperty); set => SetValue(ViewProperty, value); }

        public DataTemplate ContextTemplate { get => (DataTemplate)GetValue(ContextTemplateProperty); set => SetValue(ContextTemplateProperty, value); }

        public event Action<BaseContextMenuView> TouchStarted;
        public event Action<BaseContextMenuView> TouchEnded;

        public bool IsOpen => context != null;

        public void Swipe()
        {
            TouchStarted?.Invoke(this);
            if (IsOpen) ForceClose(); else Open();
            TouchEnded?.Invoke(this);
        }

        /// <summary>Shows the context area, made from the template and bound to the row's item, beside the row.</summary>
        protected virtual void Open()
        {
            context = ContextTemplate?.CreateContent() as View;
            if (context != null) layout.Children.Add(context);
        }

        public void ForceClose()
        {
            if (context != null) layout.Children.Remove(context);
            context = null;
        }

        protected View ContextView => context;

        void SetView(View old, View view)
        {
            if (old != null) layout.Children.Remove(old);
            if (view != null) layout.Children.Insert(0, view);
        }
    }

    /// <summary>A swipe view whose revealed area is its action: a tap on it closes the row and runs SwipeCommand with
    /// the row's item.</summary>
    public class SwipeActionContextMenuView : BaseContextMenuView
    {
        public static readonly BindableProperty SwipeCommandProperty = BindableProperty.Create(nameof(SwipeCommand), typeof(System.Windows.Input.ICommand), typeof(SwipeActionContextMenuView));

        public System.Windows.Input.ICommand SwipeCommand { get => (System.Windows.Input.ICommand)GetValue(SwipeCommandProperty); set => SetValue(SwipeCommandProperty, value); }

        protected override void Open()
        {
            base.Open();
            ContextView?.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() =>
            {
                var item = BindingContext;
                ForceClose();
                SwipeCommand?.Execute(item);
            }) });
        }
    }
}
