// Stands in for Xamarin.Forms.Platform.Android's renderers and effects: Platform (a renderer per shown
// element, made through the Registrar: what [assembly: ExportRenderer] registered, else a plain one),
// VisualElementRenderer/ViewRenderer/LabelRenderer/EntryRenderer/ListViewRenderer/PageRenderer, the AppCompat TabbedPageRenderer with its
// bottom navigation bar, PlatformEffect (attached by the renderer as Android does) and ColorExtensions. A page is laid
// out through Xamarin.Forms at the size of its native view, and each native view follows its element's bounds (a
// view renderer's native control fills it).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using Google.Android.Material.BottomNavigation;
using Xamarin.Forms.Internals;
using AColor = Android.Graphics.Color;
using AView = Android.Views.View;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Entry), typeof(Xamarin.Forms.Platform.Android.EntryRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.ListView), typeof(Xamarin.Forms.Platform.Android.ListViewRenderer))]

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Turns a Xamarin.Forms element tree into native views. Platform.Show picks the top page, gets
    /// its renderer (a stored one, else a new one from the Registrar) and lays it out over the
    /// whole display. SetElement then builds a renderer for each logical child, so the native tree
    /// follows the element tree. A layout pass converts pixels to dp in OnLayout and hands the page
    /// to Xamarin.Forms. Each view's X/Y/Width/Height change then comes back through UpdateBounds
    /// as pixel bounds. PageVisibility's static sets and its one pending flag are shared by every
    /// application it tracks. They batch Appearing and Disappearing into a single main-thread
    /// refresh.
    /// </summary>
    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }
        AView View { get; }
        ViewGroup ViewGroup { get; }
        void SetElement(VisualElement element);
    }

    public static class Platform
    {
        public static readonly BindableProperty RendererProperty =
            BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), null);

        public static IVisualElementRenderer GetRenderer(VisualElement element) => (IVisualElementRenderer)element.GetValue(RendererProperty);
        public static void SetRenderer(VisualElement element, IVisualElementRenderer renderer)
        {
            element.SetValue(RendererProperty, renderer);
            element.IsPlatformEnabled = renderer != null; // Xamarin.Forms measures and lays out what the platform shows
        }

        /// <summary>The renderer registered for the element's type (or a plain one), with the element set.</summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, context)
                           ?? new DefaultRenderer(context);
            renderer.SetElement(element);
            return renderer;
        }

        static Page TopPage(Application application) => application.MainPage?.Navigation.ModalStack.LastOrDefault() ?? application.MainPage;

        /// <summary>Shows the app's top page (the last modal page, else the main page) in the activity.</summary>
        internal static void Show(global::Android.App.Activity activity, Application application)
        {
            var page = TopPage(application);
            if (page == null) return;
            var renderer = GetRenderer(page) ?? CreateRendererWithContext(page, activity);
            if (renderer.View.Parent is ViewGroup parent) parent.RemoveView(renderer.View);
            activity.SetContentView(renderer.View);
            var display = activity.Resources.DisplayMetrics;
            renderer.View.Layout(0, 0, display.WidthPixels, display.HeightPixels);
            if ((activity as FormsAppCompatActivity)?.HasResumed != false) PageVisibility.Track(application);
        }

        /// <summary>Appearing and Disappearing, sent as Android's page renderers send them when they are
        /// attached and detached: to the pages on screen (the top page and, down from it, each navigation or
        /// tabbed page's current page) as they come and go.</summary>
        static class PageVisibility
        {
            static readonly HashSet<object> watched = new HashSet<object>();
            static List<Page> shown = new List<Page>();
            static bool pending;

            internal static void Track(Application application)
            {
                if (watched.Add(application))
                {
                    application.DescendantAdded += (s, e) => Schedule(application);
                    application.DescendantRemoved += (s, e) => Schedule(application);
                }
                Schedule(application);
            }

            static void Schedule(Application application)
            {
                if (pending) return;
                pending = true;
                Device.BeginInvokeOnMainThread(() => { pending = false; Refresh(application); });
            }

            static void Refresh(Application application)
            {
                var now = new List<Page>();
                for (var page = TopPage(application); page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
                {
                    now.Add(page);
                    if (page is IPageContainer<Page> && watched.Add(page))
                        page.PropertyChanged += (s, e) => { if (e.PropertyName == "CurrentPage") Schedule(application); };
                }
                foreach (var gone in shown.Where(p => !now.Contains(p)).Reverse().ToList()) ((IPageController)gone).SendDisappearing();
                foreach (var come in now.Where(p => !shown.Contains(p))) ((IPageController)come).SendAppearing();
                shown = now;
            }
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    /// <summary>A renderer is the element's native view group; it holds its children's renderers, follows the
    /// element's property changes, and attaches the element's effects.</summary>
    public abstract class VisualElementRenderer<TElement> : FrameLayout, IVisualElementRenderer, IEffectControlProvider where TElement : VisualElement
    {
        readonly Dictionary<VisualElement, IVisualElementRenderer> children = new Dictionary<VisualElement, IVisualElementRenderer>();

        protected VisualElementRenderer(Context context) : base(context) { }

        public TElement Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        public AView View => this;
        public ViewGroup ViewGroup => this;

        /// <summary>The native view that effects get as their Control.</summary>
        protected virtual AView ControlView => this;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null)
            {
                old.PropertyChanged -= OnPropertyChanged;
                old.ChildAdded -= OnChildAdded;
                old.ChildRemoved -= OnChildRemoved;
            }
            Element = (TElement)element;
            Platform.SetRenderer(element, this);
            element.PropertyChanged += OnPropertyChanged;
            element.ChildAdded += OnChildAdded;
            element.ChildRemoved += OnChildRemoved;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
            foreach (var child in ((IElementController)element).LogicalChildren.OfType<VisualElement>()) AddChild(child);
            UpdateBounds();
            ((IElementController)element).EffectControlProvider = this;
        }

        void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "X" || e.PropertyName == "Y" || e.PropertyName == "Width" || e.PropertyName == "Height"
                || e.PropertyName == "TranslationX" || e.PropertyName == "TranslationY") UpdateBounds();
            OnElementPropertyChanged(sender, e);
        }

        float Density => Context?.Resources?.DisplayMetrics.Density ?? 1;

        /// <summary>As Android's element tracker: a view's native bounds (in pixels, in the view it sits in) and
        /// translation follow its Xamarin.Forms layout (in dp); a page fills the view it sits in.</summary>
        void UpdateBounds()
        {
            if (Element == null || Element is Page || Element.Width < 0 || Element.Height < 0) return;
            float d = Density;
            TranslationX = (float)(Element.TranslationX * d);
            TranslationY = (float)(Element.TranslationY * d);
            Layout((int)(Element.X * d), (int)(Element.Y * d), (int)((Element.X + Element.Width) * d), (int)((Element.Y + Element.Height) * d));
        }
        void OnChildAdded(object sender, ElementEventArgs e) { if (e.Element is VisualElement v) AddChild(v); }

        void OnChildRemoved(object sender, ElementEventArgs e)
        {
            if (e.Element is VisualElement v && children.TryGetValue(v, out var r)) { children.Remove(v); RemoveView(r.View); }
        }

        void AddChild(VisualElement child)
        {
            if (children.ContainsKey(child)) return;
            var renderer = Platform.GetRenderer(child) ?? Platform.CreateRendererWithContext(child, Context);
            children[child] = renderer;
            if (renderer.View.Parent is ViewGroup parent) parent.RemoveView(renderer.View);
            AddView(renderer.View);
            if (child is Page && Width > 0) renderer.View.Layout(0, 0, Width, Height); // the next layout pass
        }

        /// <summary>The layout pass: a page fills the renderer it sits in, and Xamarin.Forms lays it out at that size.</summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            if (Element is Page page) page.Layout(new Rectangle(0, 0, (r - l) / Density, (b - t) / Density));
            foreach (var child in children) if (child.Key is Page) child.Value.View.Layout(0, 0, r - l, b - t);
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }

        /// <summary>A touch on a view with tap gestures is a tap (on Up), as Android's gesture handling gives it.</summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (!(Element is View view) || !view.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) return base.OnTouchEvent(e);
            // Every tap recognizer on the view fires on each Up, whatever its NumberOfTapsRequired
            // and however far the finger moved. Xamarin.Forms' Android gesture handling fires a
            // recognizer only after the number of taps it asks for.
            if (e.Action == MotionEventActions.Up)
                foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) tap.SendTapped(view);
            return true;
        }

        void IEffectControlProvider.RegisterEffect(Effect effect)
        {
            if (effect is PlatformEffect platformEffect)
            {
                platformEffect.SetContainer(this);
                platformEffect.SetControl(ControlView);
            }
        }
    }

    sealed class DefaultRenderer : VisualElementRenderer<VisualElement>
    {
        public DefaultRenderer(Context context) : base(context) { }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context) { }
        public TNativeView Control { get; private set; }
        protected override AView ControlView => (AView)Control ?? this;

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null) RemoveView(Control);
            Control = control;
            AddView(control, 0);
            if (Width > 0) control.Layout(0, 0, Width, Height);
        }

        /// <summary>The native control fills the renderer.</summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            Control?.Layout(0, 0, r - l, b - t);
        }
    }

    public class LabelRenderer : ViewRenderer<Label, TextView>
    {
        public LabelRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null) return;
            if (Control == null) SetNativeControl(new TextView(Context));
            Update();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Label.TextProperty.PropertyName || e.PropertyName == Label.FontSizeProperty.PropertyName ||
                e.PropertyName == Label.TextColorProperty.PropertyName || e.PropertyName == Label.FormattedTextProperty.PropertyName)
                Update();
        }

        void Update()
        {
            if (Control == null || Element == null) return;
            // A FormattedText is reduced to its plain string here, so its spans' fonts and colors
            // are lost, unlike Xamarin.Forms, which builds a styled native string from the spans.
            // Only text, font size and text color follow the label in this stub.
            Control.Text = Element.FormattedText?.ToString() ?? Element.Text ?? "";
            Control.SetTextSize(global::Android.Util.ComplexUnitType.Sp, (float)Element.FontSize);
            if (Element.TextColor != Color.Default) Control.SetTextColor(Element.TextColor.ToAndroid());
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, EditText>
    {
        public EntryRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null) return;
            // Typing into the EditText never reaches Element.Text in this stub, because no text
            // listener is attached. Xamarin.Forms' EntryRenderer writes each edit back to the
            // Entry and raises its TextChanged and Completed events.
            if (Control == null) SetNativeControl(new EditText(Context));
            Control.Text = Element.Text ?? "";
            UpdatePassword();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (Control == null) return;
            if (e.PropertyName == Entry.TextProperty.PropertyName) Control.Text = Element.Text ?? "";
            else if (e.PropertyName == Entry.IsPasswordProperty.PropertyName) UpdatePassword();
        }

        void UpdatePassword() => Control.TransformationMethod = Element.IsPassword ? global::Android.Text.Method.PasswordTransformationMethod.Instance : null;
    }

    /// <summary>A list as Android's list view shows it: its header, each group's header and each cell's view, then its
    /// footer, one row under the other from its top, each laid out through Xamarin.Forms at the list's width (a row is
    /// the cell's height, else its view's measured height, else the list's row height when rows are even). The rows
    /// follow the list's items and their views' size changes.</summary>
    public class ListViewRenderer : VisualElementRenderer<ListView>
    {
        /// <summary>
        /// Unlike Xamarin.Forms, whose ListViewRenderer wraps a native Android ListView whose
        /// adapter reuses cell views, this stub keeps one renderer per row for every item and lays
        /// out all rows itself, with no scrolling or row reuse.
        /// </summary>
        readonly List<View> rows = new List<View>();
        bool pending;

        public ListViewRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null) return;
            var items = ((ITemplatedItemsView<Cell>)e.NewElement).TemplatedItems;
            items.CollectionChanged += (s, a) => Schedule();
            items.GroupedCollectionChanged += (s, a) => Schedule();
        }

        void OnRowMeasureInvalidated(object sender, EventArgs e) => Schedule();

        void Schedule()
        {
            if (pending) return;
            pending = true;
            Device.BeginInvokeOnMainThread(() => { pending = false; LayoutRows(); });
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            LayoutRows();
        }

        IEnumerable<View> Rows()
        {
            var controller = (IListViewController)Element;
            yield return controller.HeaderElement as View;
            var cells = ((ITemplatedItemsView<Cell>)Element).TemplatedItems;
            if (Element.IsGroupingEnabled)
                for (int g = 0; g < cells.Count; g++)
                {
                    var group = cells.GetGroup(g);
                    yield return (group.HeaderContent as ViewCell)?.View;
                    for (int i = 0; i < group.Count; i++) yield return (group[i] as ViewCell)?.View;
                }
            else
                for (int i = 0; i < cells.Count; i++) yield return (cells[i] as ViewCell)?.View;
            yield return controller.FooterElement as View;
        }

        void LayoutRows()
        {
            if (Element == null || Element.Width <= 0) return;
            var now = Rows().Where(v => v != null).ToList();
            foreach (var gone in rows.Except(now).ToList())
            {
                rows.Remove(gone);
                gone.MeasureInvalidated -= OnRowMeasureInvalidated;
                if (Platform.GetRenderer(gone)?.View is AView v && v.Parent == this) RemoveView(v);
            }
            double width = Element.Width, y = 0;
            foreach (var view in now)
            {
                var renderer = Platform.GetRenderer(view) ?? Platform.CreateRendererWithContext(view, Context);
                if (renderer.View.Parent != this) { (renderer.View.Parent as ViewGroup)?.RemoveView(renderer.View); AddView(renderer.View); }
                if (!rows.Contains(view)) { rows.Add(view); view.MeasureInvalidated += OnRowMeasureInvalidated; }
                if (!view.IsVisible) continue;
                var cell = view.Parent as Cell;
                double height = cell?.Height > 0 ? cell.Height : cell != null && !Element.HasUnevenRows && Element.RowHeight > 0 ? Element.RowHeight
                    : view.Measure(width, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request.Height;
                view.Layout(new Rectangle(0, y, width, height));
                y += height;
            }
        }
    }

    public class PageRenderer : VisualElementRenderer<Page>
    {
        public PageRenderer(Context context) : base(context) { }
    }

    public abstract class PlatformEffect : PlatformEffect<ViewGroup, AView>
    {
        protected PlatformEffect() { }
    }

    public static class ColorExtensions
    {
        public static AColor ToAndroid(this Color self) =>
            self == Color.Default ? AColor.Transparent
                : new AColor((int)(self.R * 255), (int)(self.G * 255), (int)(self.B * 255), (int)(self.A * 255));
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
    using TabbedPage = Xamarin.Forms.TabbedPage;

    /// <summary>A tabbed page: with the toolbar at the bottom, a bottom navigation bar with one item per
    /// child page (its id is the page's index); selecting an item shows that page.</summary>
    public class TabbedPageRenderer : VisualElementRenderer<TabbedPage>, Google.Android.Material.Navigation.NavigationBarView.IOnItemSelectedListener
    {
        BottomNavigationView bottomNavigation;

        public TabbedPageRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<TabbedPage> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null || bottomNavigation != null) return;
            if (e.NewElement.On<global::Xamarin.Forms.PlatformConfiguration.Android>().GetToolbarPlacement() != ToolbarPlacement.Bottom) return;
            bottomNavigation = new BottomNavigationView(Context) { OnItemSelectedListener = this };
            for (int i = 0; i < e.NewElement.Children.Count; i++)
            {
                bottomNavigation.AddItem(i, e.NewElement.Children[i].Title);
                bottomNavigation.AddView(new BottomNavigationItemView(Context) { Id = i });
            }
            AddView(bottomNavigation);
        }

        public virtual bool OnNavigationItemSelected(IMenuItem item)
        {
            if (Element == null || item.ItemId < 0 || item.ItemId >= Element.Children.Count) return false;
            Element.CurrentPage = Element.Children[item.ItemId];
            return true;
        }

        /// <summary>Lays the bar out at the bottom, its items side by side.</summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            if (bottomNavigation == null) return;
            int width = r - l, height = (int)(56 * Context.Resources.DisplayMetrics.Density);
            bottomNavigation.Layout(0, b - t - height, width, b - t);
            int count = bottomNavigation.ChildCount, x = 0;
            for (int i = 0; i < count; i++)
            {
                var item = bottomNavigation.GetChildAt(i);
                if (!(item is BottomNavigationItemView)) continue;
                int w = width / Math.Max(1, Element?.Children.Count ?? 1);
                item.Layout(x, 0, x + w, height);
                x += w;
            }
        }
    }
}
