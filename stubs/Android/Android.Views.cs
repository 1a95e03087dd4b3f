// Stands in for Android.Views (View, ViewGroup, MotionEvent, Window, menus, the property animator),
// Android.Views.Accessibility (the accessibility manager: settable by the phone, events it announces kept)
// and Android.Views.InputMethods (the soft keyboard's shown/hidden state). Views keep their tree, ids,
// bounds, padding, background and focus; there is no drawing.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        IOnTouchListener touchListener;
        IOnClickListener clickListener;
        Drawable background;

        public View(Context context) { Context = context; }

        public Context Context { get; }
        public int Id { get; set; } = -1;
        public ViewGroup Parent { get; internal set; }
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }
        public int Width => Right - Left;
        public int Height => Bottom - Top;
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public float TranslationX { get; set; }
        public float TranslationY { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public ColorStateList BackgroundTintList { get; set; }
        public bool IsFocused => Window?.Focused == this;
        public int BackgroundColor { get; private set; }

        public Drawable Background { get => background; set => background = value; }
        public void SetBackground(Drawable drawable) => background = drawable;
        public void SetBackgroundColor(Color color) { BackgroundColor = color; background = new ColorDrawable(color); }

        public IBinder WindowToken => Window?.Token;
        internal Window Window => (Context as Android.App.Activity)?.Window is Window w && w.Contains(this) ? w : null;

        public void SetPadding(int left, int top, int right, int bottom) { PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom; }
        public void SetPaddingRelative(int start, int top, int end, int bottom) => SetPadding(start, top, end, bottom);

        public void SetX(float x) => TranslationX = x - Left;
        public void SetY(float y) => TranslationY = y - Top;
        public float GetX() => Left + TranslationX;
        public float GetY() => Top + TranslationY;

        public ViewPropertyAnimator Animate() => new ViewPropertyAnimator(this);

        public bool RequestFocus()
        {
            var window = Window;
            if (window == null) return false;
            // Any view in the window takes focus here, with no check that it is focusable or
            // enabled; Android returns false for a view that cannot take focus.
            window.Focused = this;
            return true;
        }

        public void ClearFocus()
        {
            var window = Window;
            if (window == null) return;
            // Focus is left on no view; Android instead tries to give it to the first focusable
            // view from the top of the window.
            if (window.Focused != null && (window.Focused == this || (this is ViewGroup g && g.Contains(window.Focused)))) window.Focused = null;
        }

        public void GetLocationOnScreen(int[] location)
        {
            float x = 0, y = 0;
            for (View v = this; v != null; v = v.Parent) { x += v.GetX(); y += v.GetY(); }
            location[0] = (int)x;
            location[1] = (int)y;
        }

        public virtual View FindViewById(int id) => Id == id ? this : null;
        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        public void SetOnTouchListener(IOnTouchListener listener) => touchListener = listener;
        public void SetOnClickListener(IOnClickListener listener) => clickListener = listener;

        /// <summary>A touch: the touch listener first, then the view's own handling (an Up is a click).</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (touchListener != null && touchListener.OnTouch(this, e)) return true;
            return OnTouchEvent(e);
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            // Only an Up is consumed; Android's clickable view also returns true for the Down and
            // Move events before it.
            if (e.Action == MotionEventActions.Up && clickListener != null) { PerformClick(); return true; }
            return false;
        }

        public bool PerformClick()
        {
            if (clickListener == null) return false;
            clickListener.OnClick(this);
            return true;
        }

        /// <summary>Places the view (as the parent's layout pass does); LayoutChange is raised when the bounds change.</summary>
        public void Layout(int l, int t, int r, int b)
        {
            int ol = Left, ot = Top, or = Right, ob = Bottom;
            bool changed = l != ol || t != ot || r != or || b != ob;
            Left = l; Top = t; Right = r; Bottom = b;
            OnLayout(changed, l, t, r, b);
            if (changed) LayoutChange?.Invoke(this, new LayoutChangeEventArgs(l, t, r, b, ol, ot, or, ob));
        }

        protected virtual void OnLayout(bool changed, int l, int t, int r, int b) { }

        public event EventHandler<LayoutChangeEventArgs> LayoutChange;

        public class LayoutChangeEventArgs : EventArgs
        {
            public LayoutChangeEventArgs(int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom)
            { Left = left; Top = top; Right = right; Bottom = bottom; OldLeft = oldLeft; OldTop = oldTop; OldRight = oldRight; OldBottom = oldBottom; }
            public int Left { get; } public int Top { get; } public int Right { get; } public int Bottom { get; }
            public int OldLeft { get; } public int OldTop { get; } public int OldRight { get; } public int OldBottom { get; }
        }

        public interface IOnClickListener { void OnClick(View v); }
        public interface IOnTouchListener { bool OnTouch(View v, MotionEvent e); }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public int ChildCount => children.Count;
        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public void AddView(View child) => AddView(child, -1);

        public void AddView(View child, int index)
        {
            if (child.Parent != null) throw new Java.Lang.IllegalStateException("The specified child already has a parent.");
            child.LayoutParameters ??= GenerateDefaultLayoutParams();
            child.Parent = this;
            if (index < 0 || index > children.Count) children.Add(child); else children.Insert(index, child);
        }

        public void RemoveView(View child) { if (children.Remove(child)) child.Parent = null; }
        public void RemoveAllViews() { foreach (var c in children) c.Parent = null; children.Clear(); }

        protected virtual LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

        internal bool Contains(View view)
        {
            for (var v = view; v != null; v = v.Parent) if (v == this) return true;
            return false;
        }

        public override View FindViewById(int id)
        {
            if (Id == id) return this;
            foreach (var c in children) { var found = c.FindViewById(id); if (found != null) return found; }
            return null;
        }

        /// <summary>A touch goes to the deepest child under it that takes it, then to this group.</summary>
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            // Each event, Up and Move included, is hit-tested on its own; Android sends the rest
            // of a gesture to the child that took its Down, even when the pointer has left that
            // child.
            for (int i = children.Count - 1; i >= 0; i--)
            {
                var c = children[i];
                float x = e.GetX() - c.GetX(), y = e.GetY() - c.GetY();
                if (x < 0 || y < 0 || x >= c.Width || y >= c.Height) continue;
                if (c.DispatchTouchEvent(e.Offset(-c.GetX(), -c.GetY()))) return true;
            }
            return base.DispatchTouchEvent(e);
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
            public void SetMargins(int left, int top, int right, int bottom) { LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom; }
        }
    }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3 }

    public class MotionEvent : Java.Lang.Object
    {
        readonly float x, y;
        public MotionEvent(MotionEventActions action, float x, float y) { Action = action; this.x = x; this.y = y; }
        public MotionEventActions Action { get; }
        public float GetX() => x;
        public float GetY() => y;
        internal MotionEvent Offset(float dx, float dy) => new MotionEvent(Action, x + dx, y + dy);
    }

    /// <summary>The activity's window: its decor view (the root of what it shows) and the focused view.</summary>
    public class Window : Java.Lang.Object
    {
        internal Window(Context context) { DecorView = new Android.Widget.FrameLayout(context); }
        public View DecorView { get; }
        internal View Focused { get; set; }
        internal IBinder Token { get; } = new Binder();
        public View CurrentFocus => Focused;

        internal void SetContentView(View view)
        {
            ((ViewGroup)DecorView).RemoveAllViews();
            ((ViewGroup)DecorView).AddView(view);
        }

        internal bool Contains(View view) => ((ViewGroup)DecorView).Contains(view);
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        string TitleFormatted { get; }
    }

    public interface IMenu
    {
        int Size();
        IMenuItem GetItem(int index);
    }

    public class ViewPropertyAnimator : Java.Lang.Object
    {
        readonly View view;
        internal ViewPropertyAnimator(View view) { this.view = view; }
        /// <summary>
        /// The value is set at once; Android's animator moves the view to it over a duration after
        /// starting.
        /// </summary>
        public ViewPropertyAnimator TranslationX(float value) { view.TranslationX = value; return this; }
    }
}

namespace Android.Views.Accessibility
{
    [Flags] public enum EventTypes { Announcement = 0x4000 }

    public class AccessibilityEvent : Java.Lang.Object
    {
        public static AccessibilityEvent Obtain() => new AccessibilityEvent();
        public EventTypes EventType { get; set; }
        public IList<Java.Lang.ICharSequence> Text { get; } = new List<Java.Lang.ICharSequence>();
    }

    /// <summary>A screen reader is on when the phone says so (Enabled/TouchExploration); what the app announces is kept.</summary>
    public class AccessibilityManager : Java.Lang.Object
    {
        readonly List<string> announced = new List<string>();

        public bool IsEnabled { get; set; }
        public bool IsTouchExplorationEnabled { get; set; }

        /// <summary>
        /// The feedback flags are ignored: one service info when enabled, none otherwise; Android
        /// lists only services whose feedback types match the flags.
        /// </summary>
        public IList<Android.AccessibilityServices.AccessibilityServiceInfo> GetEnabledAccessibilityServiceList(Android.AccessibilityServices.FeedbackFlags feedbackTypeFlags) =>
            IsEnabled ? new List<Android.AccessibilityServices.AccessibilityServiceInfo> { new Android.AccessibilityServices.AccessibilityServiceInfo() }
                      : new List<Android.AccessibilityServices.AccessibilityServiceInfo>();

        public void SendAccessibilityEvent(AccessibilityEvent e)
        {
            if (!IsEnabled) throw new Java.Lang.IllegalStateException("Accessibility off. Did you forget to check that?");
            lock (announced) announced.Add(string.Join(" ", e.Text.Select(t => t.ToString())));
        }

        public IReadOnlyList<string> Announced { get { lock (announced) return announced.ToArray(); } }
    }
}

namespace Android.AccessibilityServices
{
    [Flags] public enum FeedbackFlags { All = -1, Spoken = 1 }
    public class AccessibilityServiceInfo : Java.Lang.Object { }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }
    public enum ShowFlags { Implicit = 1, Forced = 2 }

    /// <summary>The soft keyboard: shown for a view, hidden for a window.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        public bool IsSoftInputShown { get; private set; }
        public View Target { get; private set; }

        /// <summary>
        /// Shows the keyboard for any non-null view, focused or not; Android returns false when the
        /// view is not the one the input method is serving.
        /// </summary>
        public bool ShowSoftInput(View view, ShowFlags flags)
        {
            if (view == null) return false;
            Target = view;
            IsSoftInputShown = true;
            return true;
        }

        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            // Any non-null token hides the keyboard here; Android hides it only when the token
            // belongs to the window that holds the served view.
            if (windowToken == null || !IsSoftInputShown) return false;
            IsSoftInputShown = false;
            Target = null;
            return true;
        }

        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags)
        {
            if (IsSoftInputShown && hideFlags == HideSoftInputFlags.ImplicitOnly && showFlags != ShowFlags.Forced) { IsSoftInputShown = false; Target = null; }
            else IsSoftInputShown = true;
        }
    }
}
