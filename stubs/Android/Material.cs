// Stands in for Google's Material components for Android (Google.Android.Material.*): the bottom navigation
// bar with its menu and badges, buttons, chips, shape drawables, text fields, and the Material time and date
// pickers. A picker shown builds the view tree that its callers restyle (the named ids come from the app's
// Resource.Id, the others are the ids this Material build gives them), lays it out on the next main-thread
// turn, and is answered by the phone with Confirm or Cancel.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;

namespace Google.Android.Material.Badge
{
    public class BadgeDrawable : ColorDrawable
    {
        /// <summary>
        /// Fills with one fixed colour and draws no number or text, unlike Material's
        /// BadgeDrawable, which paints the badge shape and its count.
        /// </summary>
        internal BadgeDrawable() : base(unchecked((int)0xFFB3261E)) { }
    }
}

namespace Google.Android.Material.Navigation
{
    public class NavigationBarView : FrameLayout
    {
        readonly MenuImpl menu = new MenuImpl();
        readonly Dictionary<int, Badge.BadgeDrawable> badges = new Dictionary<int, Badge.BadgeDrawable>();

        public NavigationBarView(Context context) : base(context) { }

        public IMenu Menu => menu;
        public int LabelVisibilityMode { get; set; } = -1;
        public int SelectedItemId { get; private set; }
        public IReadOnlyCollection<int> BadgedItems => badges.Keys;

        /// <summary>Adds the menu item and, as the bar's menu view does, its item view with the item's id.</summary>
        public IMenuItem AddItem(int id, string title)
        {
            AddView(new BottomNavigation.BottomNavigationItemView(Context) { Id = id });
            return menu.Add(id, title);
        }

        public Badge.BadgeDrawable GetOrCreateBadge(int menuItemId)
        {
            if (!badges.TryGetValue(menuItemId, out var badge)) badges[menuItemId] = badge = new Badge.BadgeDrawable();
            return badge;
        }

        public void RemoveBadge(int menuItemId) => badges.Remove(menuItemId);

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        /// <summary>The listener set by the owner (used when no ItemSelected handler is attached, as the
        /// event replaces the listener).</summary>
        public IOnItemSelectedListener OnItemSelectedListener { get; set; }

        /// <summary>The user taps the item with this id.</summary>
        public void SelectItem(int itemId)
        {
            var item = menu.Items.FirstOrDefault(i => i.ItemId == itemId) ?? throw new ArgumentException("No menu item " + itemId);
            SelectedItemId = itemId;
            if (ItemSelected != null) ItemSelected(this, new ItemSelectedEventArgs(item));
            else OnItemSelectedListener?.OnNavigationItemSelected(item);
        }

        public interface IOnItemSelectedListener { bool OnNavigationItemSelected(IMenuItem item); }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(IMenuItem item) { Item = item; }
            public IMenuItem Item { get; }
            public bool Handled { get; set; } = true;
        }

        sealed class MenuImpl : Java.Lang.Object, IMenu
        {
            internal readonly List<MenuItem> Items = new List<MenuItem>();
            public int Size() => Items.Count;
            public IMenuItem GetItem(int index) => Items[index];
            internal IMenuItem Add(int id, string title) { var i = new MenuItem(id, title); Items.Add(i); return i; }
        }

        sealed class MenuItem : Java.Lang.Object, IMenuItem
        {
            public MenuItem(int id, string title) { ItemId = id; TitleFormatted = title; }
            public int ItemId { get; }
            public string TitleFormatted { get; }
        }
    }
}

namespace Google.Android.Material.BottomNavigation
{
    public class BottomNavigationView : Navigation.NavigationBarView
    {
        public BottomNavigationView(Context context) : base(context) { }
    }

    public class BottomNavigationItemView : FrameLayout
    {
        public BottomNavigationItemView(Context context) : base(context) { }
    }
}

namespace Google.Android.Material.Button
{
    public class MaterialButton : global::Android.Widget.Button
    {
        public MaterialButton(Context context) : base(context) { }
        public int StrokeColorResource { get; private set; }
        /// <summary>
        /// Only records the id, unlike Material, which resolves the resource to a colour state list
        /// and redraws the stroke with it.
        /// </summary>
        public void SetStrokeColorResource(int resourceId) => StrokeColorResource = resourceId;
    }

    public class MaterialButtonToggleGroup : LinearLayout
    {
        public MaterialButtonToggleGroup(Context context) : base(context) { }
    }
}

namespace Google.Android.Material.Chip
{
    public class Chip : TextView
    {
        public Chip(Context context) : base(context) { }
        public ColorStateList ChipBackgroundColor { get; set; }
    }
}

namespace Google.Android.Material.Shape
{
    public class MaterialShapeDrawable : ColorDrawable
    {
        public MaterialShapeDrawable() : base(0) { }
        public ColorStateList FillColor { get; set; }
    }
}

namespace Google.Android.Material.TextField
{
    public class TextInputLayout : LinearLayout
    {
        public TextInputLayout(Context context) : base(context) { }
    }

    public class TextInputEditText : EditText
    {
        public TextInputEditText(Context context) : base(context) { Background = new Shape.MaterialShapeDrawable(); }
    }
}

namespace Google.Android.Material.DatePicker
{
    public interface IMaterialPickerOnPositiveButtonClickListener
    {
        void OnPositiveButtonClick(Java.Lang.Object selection);
    }

    public class CalendarConstraints : Java.Lang.Object
    {
        public long Start { get; private set; }
        public long End { get; private set; }
        public long OpenAt { get; private set; }
        public IDateValidator Validator { get; private set; }

        public interface IDateValidator : global::Android.OS.IParcelable
        {
            bool IsValid(long date);
        }

        public class Builder : Java.Lang.Object
        {
            readonly CalendarConstraints c = new CalendarConstraints();
            public Builder SetStart(long month) { c.Start = month; return this; }
            public Builder SetEnd(long month) { c.End = month; return this; }
            public Builder SetOpenAt(long month) { c.OpenAt = month; return this; }
            public Builder SetValidator(IDateValidator validator) { c.Validator = validator; return this; }
            /// <summary>
            /// Returns the builder's own instance, so later Set calls still change it, and checks
            /// nothing; unset months stay 0. Material's build makes a new object, defaults to
            /// January 1900 through December 2100, and rejects a start after the end.
            /// </summary>
            public CalendarConstraints Build() => c;
        }
    }

    public class MaterialDatePicker : DialogFragment
    {
        public const int InputModeCalendar = 0;
        public const int InputModeText = 1;

        readonly List<IMaterialPickerOnPositiveButtonClickListener> positive = new List<IMaterialPickerOnPositiveButtonClickListener>();
        readonly List<IDialogInterfaceOnDismissListener> dismiss = new List<IDialogInterfaceOnDismissListener>();

        public CalendarConstraints Constraints { get; private set; }
        public int InputMode { get; private set; }
        public int Theme { get; private set; }
        public long? Selection { get; private set; }

        public bool AddOnPositiveButtonClickListener(IMaterialPickerOnPositiveButtonClickListener l) { positive.Add(l); return true; }
        public bool AddOnDismissListener(IDialogInterfaceOnDismissListener l) { dismiss.Add(l); return true; }

        protected override View OnCreateView(Context context) => PickerViews.DatePicker(context, this);
        protected override void OnShown() => PickerViews.LayOutSoon(View);
        protected override void OnDismissed() { foreach (var l in dismiss.ToList()) l.OnDismiss(this); }

        /// <summary>The user picks <paramref name="date"/> and taps OK: a date the constraints' validator refuses
        /// cannot be picked (false); otherwise the listeners get it (UTC midnight, in ms) and the dialog closes.</summary>
        public bool Confirm(DateTime date)
        {
            long ms = new DateTimeOffset(date.Year, date.Month, date.Day, 0, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds();
            if (Constraints?.Validator != null && !Constraints.Validator.IsValid(ms)) return false;
            Selection = ms;
            foreach (var l in positive.ToList()) l.OnPositiveButtonClick(ms);
            Dismiss();
            return true;
        }

        public void Cancel() => Dismiss();

        public class Builder : Java.Lang.Object
        {
            readonly MaterialDatePicker p = new MaterialDatePicker();
            public static Builder DatePicker() => new Builder();
            public Builder SetCalendarConstraints(CalendarConstraints constraints) { p.Constraints = constraints; return this; }
            public Builder SetInputMode(int mode) { p.InputMode = mode; return this; }
            public Builder SetSelection(Java.Lang.Object selection) { p.Selection = (long)selection; return this; }
            public Builder SetTheme(int theme) { p.Theme = theme; return this; }
            /// <summary>
            /// Hands back the builder's one picker, so building twice gives the same dialog, unlike
            /// Material's build, which makes a new picker each time.
            /// </summary>
            public MaterialDatePicker Build() => p;
        }
    }
}

namespace Google.Android.Material.TimePicker
{
    public static class TimeFormat
    {
        public const int Clock12h = 0;
        public const int Clock24h = 1;
    }

    public class MaterialTimePicker : DialogFragment
    {
        public const int InputModeClock = 0;
        public const int InputModeKeyboard = 1;

        readonly List<View.IOnClickListener> positive = new List<View.IOnClickListener>();
        readonly List<IDialogInterfaceOnDismissListener> dismiss = new List<IDialogInterfaceOnDismissListener>();

        public int Hour { get; private set; }
        public int Minute { get; private set; }
        public int InputMode { get; private set; }
        public int Format { get; private set; }

        public bool AddOnPositiveButtonClickListener(View.IOnClickListener l) { positive.Add(l); return true; }
        public bool AddOnDismissListener(IDialogInterfaceOnDismissListener l) { dismiss.Add(l); return true; }

        protected override View OnCreateView(Context context) => PickerViews.TimePicker(context);
        protected override void OnShown() => PickerViews.LayOutSoon(View);
        protected override void OnDismissed() { foreach (var l in dismiss.ToList()) l.OnDismiss(this); }

        /// <summary>The user sets the time (0-23 h) and taps OK: the listeners are called and the dialog closes.</summary>
        public void Confirm(int hour, int minute)
        {
            if (hour < 0 || hour > 23 || minute < 0 || minute > 59) throw new ArgumentOutOfRangeException(nameof(hour));
            Hour = hour; Minute = minute;
            var ok = View?.FindViewById(PickerViews.OkButtonId) ?? View;
            foreach (var l in positive.ToList()) l.OnClick(ok);
            Dismiss();
        }

        public void Cancel() => Dismiss();

        public class Builder : Java.Lang.Object
        {
            readonly MaterialTimePicker p = new MaterialTimePicker();
            public Builder SetHour(int hour) { p.Hour = hour; return this; }
            public Builder SetMinute(int minute) { p.Minute = minute; return this; }
            public Builder SetInputMode(int mode) { p.InputMode = mode; return this; }
            public Builder SetTimeFormat(int format) { p.Format = format; return this; }
            /// <summary>
            /// Also returns the builder's one picker rather than the new one Material's build
            /// makes.
            /// </summary>
            public MaterialTimePicker Build() => p;
        }
    }
}

namespace Google.Android.Material
{
    /// <summary>The pickers' view trees.</summary>
    static class PickerViews
    {
        internal const int OkButtonId = 2131231041;

        static int Named(string name) => AppResources.Id(name);

        static T With<T>(T view, int id, params View[] children) where T : View
        {
            view.Id = id;
            if (view is ViewGroup g) foreach (var c in children) g.AddView(c);
            return view;
        }

        internal static View TimePicker(Context c) =>
            With(new LinearLayout(c), -1,
                With(new TextView(c) { Text = "Enter time" }, Named("header_title")),
                With(new FrameLayout(c), 2131231037,
                    With(new LinearLayout(c), -1,
                        With(new FrameLayout(c), 2131231032, new Chip.Chip(c)),
                        With(new FrameLayout(c), 2131231035, new Chip.Chip(c))),
                    With(new LinearLayout(c), 2131231043,
                        With(new Button.MaterialButtonToggleGroup(c), Named("material_clock_period_toggle"),
                            new Button.MaterialButton(c) { Text = "AM" }, new Button.MaterialButton(c) { Text = "PM" }),
                        With(new LinearLayout(c), 2131231026,
                            With(new Chip.Chip(c), 2131231033), With(new Chip.Chip(c), 2131231036)))),
                With(new global::Android.Widget.Button(c) { Text = "Cancel" }, Named("material_timepicker_cancel_button")),
                With(new global::Android.Widget.Button(c) { Text = "OK" }, OkButtonId));

        internal static View DatePicker(Context c, DatePicker.MaterialDatePicker picker) =>
            With(new LinearLayout(c), 2131230884,
                With(new TextView(c) { Text = "Select date" }, -1),
                With(new FrameLayout(c), Named("mtrl_calendar_frame"),
                    With(new FrameLayout(c), 2131231065,
                        With(new TextField.TextInputLayout(c), Named("mtrl_picker_text_input_date"),
                            With(new FrameLayout(c), -1,
                                new TextView(c) { Text = "Date" },
                                new TextField.TextInputEditText(c) { Text = picker.Selection is long ms ? DateTimeOffset.FromUnixTimeMilliseconds(ms).UtcDateTime.ToString("d") : "" })))));

        /// <summary>A dialog is laid out on the next frame: stacked rows of 48dp across the screen.</summary>
        internal static void LayOutSoon(View root)
        {
            if (root == null) return;
            MainLoop.Post(() =>
            {
                var m = root.Context.Resources.DisplayMetrics;
                // Each leaf gets one 48dp row across the full screen width and each group the sum
                // of its children's heights, whatever their content, with no measure pass as
                // Android runs; at density 2 a row is 96 pixels.
                int row = (int)(48 * m.Density);
                Place(root, 0, 0, m.WidthPixels, row);
            });
        }

        static int Place(View v, int left, int top, int width, int row)
        {
            int height = row;
            if (v is ViewGroup g && g.ChildCount > 0)
            {
                height = 0;
                for (int i = 0; i < g.ChildCount; i++) height += Place(g.GetChildAt(i), 0, height, width, row);
            }
            v.Layout(left, top, left + width, top + height);
            return height;
        }
    }
}
