// Stands in for the phone's screen and the finger on it: it reads what the app shows through Xamarin.Forms'
// own types (the main page, its navigation, tab and modal stacks, Rg popups, Acr.UserDialogs' loading and
// toasts, Android's native dialogs and notifications) and writes it as text, one line per visible label,
// entry, button, switch, image and list item, each with a name to refer to it (its AutomationId or x:Name, else
// kind and number). Touches go where Android sends them: at the middle of what is named, to the topmost view
// there that takes it (a button's click, a view's tap gesture or touch effect, a list's row tap or selection, a
// switch's toggle), then to the views it sits in; typing into an entry; a touch on a view that takes none goes to
// the view it sits in, and one on an InputTransparent view to what lies under it. Everything here
// runs on the app's main thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Acr.UserDialogs;
using Android.App;
using AndroidX.Fragment.App;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Syncfusion.SfGauge.XForms;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ZXing.Net.Mobile.Forms;
using DatePickerDialog = Google.Android.Material.DatePicker.MaterialDatePicker;
using TimePickerDialog = Google.Android.Material.TimePicker.MaterialTimePicker;

namespace TorreVia.Phone
{
    public static class Screen
    {
        /// <summary>What a name on the last screen points at.</summary>
        sealed class Target
        {
            public object Element;      // the element, tab page, toolbar item, span, notification id or dialog
            public object Owner;        // the list or tabbed page of an item or tab; the label of a span
            public int Group = -1, Index;
            public string Text;         // what it shows, which also names it when no name does
        }

        static readonly Dictionary<string, Target> names = new Dictionary<string, Target>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, int> counters = new Dictionary<string, int>();
        static readonly HashSet<object> toastsSeen = new HashSet<object>();
        static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> itemViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();
        static List<string> lines;
        static int announcementsSeen;

        public static DialogFragment NativeDialog(Activity activity) =>
            (activity as AndroidX.AppCompat.App.AppCompatActivity)?.SupportFragmentManager.Fragments.OfType<DialogFragment>().LastOrDefault(d => d.IsShowing);

        // ---------------------------------------------------------------- reading the screen

        public static string Render()
        {
            names.Clear();
            counters.Clear();
            lines = new List<string>();
            if (PhoneOs.AtHome) lines.Add("== home screen (the app is in the background)");
            else if (PhoneOs.Front is Browser browser) lines.AddRange(browser.Lines());
            else if (PhoneOs.Front != null) lines.Add($"== another app: {PhoneOs.Front} (back returns to the app)");
            else if (PhoneOs.Top == null) lines.Add("== home screen (the app is closed)");
            else ReadApp(PhoneOs.Top);
            // The status bar's notifications; "notification" is the newest.
            foreach (var n in NotificationManager.FromContext(null).Active)
            {
                names["notification"] = names["notification" + n.Key] = new Target { Element = n.Key };
                Add(0, "notification" + n.Key, $"notification \"{n.Value.Title}\" {n.Value.Text}");
            }
            return string.Join(Environment.NewLine, lines);
        }

        static void ReadApp(Activity activity)
        {
            var app = (activity as FormsAppCompatActivity)?.FormsApplication ?? Xamarin.Forms.Application.Current;
            var main = app?.MainPage;
            if (main == null) { lines.Add($"== {activity.GetType().Name} (no page)"); return; }
            Page page = main.Navigation.ModalStack.LastOrDefault() ?? main;
            var path = new List<string>();
            if (main.Navigation.ModalStack.Count > 0)
                path.Add("modal over " + string.Join(" > ", new[] { main }.Concat(main.Navigation.ModalStack.Take(main.Navigation.ModalStack.Count - 1)).Select(PageName)));
            var chain = new List<Page> { page };
            while (true)
            {
                if (page is NavigationPage nav)
                {
                    path.Add(string.Join(" > ", nav.Navigation.NavigationStack.Select(PageName)));
                    page = nav.CurrentPage;
                }
                else if (page is TabbedPage tabs)
                {
                    var row = new List<string>();
                    var bar = Descendants(Platform.GetRenderer(tabs)?.View).OfType<Google.Android.Material.Navigation.NavigationBarView>().FirstOrDefault();
                    for (int i = 0; i < tabs.Children.Count; i++)
                        row.Add((tabs.Children[i] == tabs.CurrentPage ? "*" : "") + Name("tab", tabs.Children[i], tabs, index: i, text: tabs.Children[i].Title) + " " + Quote(tabs.Children[i].Title)
                            + (bar?.BadgedItems.Contains(i) == true ? " (badge)" : ""));
                    path.Add("tabs: " + string.Join("  ", row));
                    page = tabs.CurrentPage;
                }
                else if (page is FlyoutPage flyout) page = flyout.IsPresented ? flyout.Flyout : flyout.Detail;
                else break;
                if (page == null) return;
                chain.Add(page);
            }
            lines.Add($"== {PageName(page)}" + (page.Title != null ? " " + Quote(page.Title) : ""));
            lines.AddRange(path.Where(p => p.Contains(" > ") || p.StartsWith("tabs") || p.StartsWith("modal")).Select(p => "   " + p));
            var popups = PopupNavigation.Instance.PopupStack;
            var dialog = NativeDialog(activity);
            if (dialog != null)
            {
                // A native dialog is modal: only it takes touches.
                names.Clear();
                names[dialog is TimePickerDialog ? "timepicker" : dialog is DatePickerDialog ? "datepicker" : "dialog"] = new Target { Element = dialog };
                if (dialog is TimePickerDialog time) lines.Add($"== time picker {time.Hour:00}:{time.Minute:00} (type timepicker HH:MM, tap timepicker for OK; back cancels)");
                else if (dialog is DatePickerDialog date) lines.Add($"== date picker {(date.Selection is long ms ? DateTimeOffset.FromUnixTimeMilliseconds(ms).ToString("yyyy-MM-dd") : "")} (type datepicker YYYY-MM-DD, tap datepicker for OK; back cancels)");
                else lines.Add("== dialog " + dialog.GetType().Name + " (back closes it)");
            }
            else if (popups.Count == 0)
            {
                foreach (var item in chain.SelectMany(p => p.ToolbarItems).Where(t => t.IsEnabled))
                    Add(1, Name("toolbar", item, text: item.Text), $"toolbar [{item.Text}]");
                Walk(page, 1, null);
            }
            else
            {
                var top = popups[popups.Count - 1];
                lines.Add($"== popup {PageName(top)}" + (popups.Count > 1 ? $" (over {string.Join(", ", popups.Take(popups.Count - 1).Select(PageName))})" : "") + Position(top));
                names["outside"] = new Target { Element = top };
                Add(1, "outside", top.CloseWhenBackgroundIsClicked ? "(a tap outside the popup closes it)" : "(a tap outside the popup does not close it)");
                Walk(top, 1, null);
            }
            if (UserDialogs.Instance is UserDialogsState acr)
            {
                foreach (var title in acr.LoadingTitles) lines.Add($"   (loading{(string.IsNullOrEmpty(title) ? "" : ": " + title)})");
                foreach (var toast in acr.Toasts.Where(t => toastsSeen.Add(t))) lines.Add($"   (toast: {toast.Message})");
            }
            foreach (var toast in MobileControls.Android.MobileControls.Toasts.Where(t => t.IsShowing && toastsSeen.Add(t))) lines.Add($"   (toast: {toast.Message})");
            var spoken = Android.Host.SystemServices.Accessibility.Announced;
            foreach (var text in spoken.Skip(announcementsSeen)) lines.Add($"   (screen reader: {text})");
            announcementsSeen = spoken.Count;
            if (Android.Host.SystemServices.InputMethod.IsSoftInputShown) lines.Add("   (keyboard up)");
        }

        static string PageName(Page p) => p.GetType().Name;

        /// <summary>Where the popup's content stands on the screen: its box (the content, or the one view inside it
        /// where the content fills the popup as its background), its top in dp with its translation.</summary>
        static string Position(PopupPage popup)
        {
            var box = popup.Content;
            while (box is Layout && box.Height >= popup.Height
                   && ((IElementController)box).LogicalChildren.OfType<View>().Where(Visible).ToList() is { Count: 1 } inner) box = inner[0];
            if (box == null) return "";
            double top = 0;
            for (Element x = box; x is VisualElement v && x != popup; x = x.Parent) top += v.Y + v.TranslationY;
            return $" (content top {top:0} dp, translation {box.TranslationY:0})";
        }

        static string Quote(string s) => s == null ? "" : "\"" + s.Replace("\r", "").Replace("\n", " / ").Trim() + "\"";

        static void Add(int depth, string name, string text) => lines.Add(new string(' ', depth * 2 + 1) + name.PadRight(14) + " " + text);

        /// <summary>A name for the element: its AutomationId or x:Name, else kind and number; made unique.</summary>
        static string Name(string kind, object element, object owner = null, int group = -1, int index = 0, string text = null)
        {
            string name = (element as Element)?.AutomationId ?? (element as Element)?.StyleId;
            if (string.IsNullOrWhiteSpace(name) || names.ContainsKey(name))
            {
                var stem = string.IsNullOrWhiteSpace(name) ? kind : name + ".";
                do { counters[stem] = counters.TryGetValue(stem, out var n) ? n + 1 : (stem == kind ? 1 : 2); name = stem + counters[stem]; }
                while (names.ContainsKey(name));
            }
            names[name] = new Target { Element = element, Owner = owner, Group = group, Index = index, Text = text };
            return name;
        }

        static bool Visible(Element e) => !(e is VisualElement v) || (v.IsVisible && v.Opacity > 0);

        static bool Tappable(Element e) =>
            e is IButtonController || e.GetValue(TouchEffect.CommandProperty) != null ||
            (e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any());

        static string TextOf(Label l)
        {
            var text = l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text;
            return string.IsNullOrWhiteSpace(text) ? null : text.Replace("\r", "").Replace("\n", " / ").Trim();
        }

        static string ImageOf(Element e) =>
            (e.GetType().GetProperty("Source")?.GetValue(e) as ImageSource) switch
            {
                FileImageSource f => f.File,
                UriImageSource u => u.Uri?.ToString(),
                FontImageSource g => "glyph " + g.Glyph,
                null => null,
                var s => s.GetType().Name,
            };

        /// <summary>A gauge as it is drawn: per scale its range, then each stretch of it that a bar shows, with that
        /// bar's colour (every bar runs from the scale's start to its value; a later bar covers an earlier one).</summary>
        static string GaugeOf(SfLinearGauge gauge) => string.Join("; ", gauge.Scales.Select(scale =>
        {
            var bars = scale.Pointers?.OfType<BarPointer>().ToList() ?? new List<BarPointer>();
            var edges = bars.Select(b => Math.Clamp(b.Value, scale.Minimum, scale.Maximum)).Append(scale.Minimum).Distinct().OrderBy(v => v).ToList();
            var stretches = new List<(double From, double To, BarPointer Bar)>();
            for (int i = 1; i < edges.Count; i++)
            {
                var top = bars.LastOrDefault(b => b.Value >= edges[i]);
                if (stretches.Count > 0 && stretches[^1].Bar == top) stretches[^1] = (stretches[^1].From, edges[i], top);
                else stretches.Add((edges[i - 1], edges[i], top));
            }
            string Hex(Color c) => "#" + string.Concat(new[] { c.R, c.G, c.B }.Select(x => ((int)Math.Round(x * 255)).ToString("X2")));
            return $"bar {scale.Minimum}-{scale.Maximum}: " + (stretches.Count == 0 ? "(empty)"
                : string.Join(", ", stretches.Select(t => $"{t.From}-{t.To} {(t.Bar == null ? "(none)" : Hex(t.Bar.Color))}")));
        }));

        static string State(Element e) => e is VisualElement v && !v.IsEnabled ? " (disabled)" : "";

        /// <summary>Writes the element's lines; inside a touchable view or a list item, plain texts and images go
        /// to that line (<paramref name="texts"/>) instead of lines of their own.</summary>
        static void Walk(Element e, int depth, List<string> texts)
        {
            if (e == null || !Visible(e)) return;
            if (e is ListView list) { WalkList(list, depth); return; }
            if (e is ItemsView items) { WalkItems(items, depth); return; }
            if (!(e is Page) && Tappable(e)) { Group(e, e is IButtonController ? "button" : "tap", depth, ""); return; }
            switch (e)
            {
                case Label label:
                    var text = TextOf(label);
                    if (text == null) return;
                    if (texts != null) texts.Add(text);
                    else Add(depth, Name("label", label, text: text), Quote(text));
                    if (label.FormattedText != null)
                        foreach (var span in label.FormattedText.Spans.Where(s => s.GestureRecognizers.OfType<TapGestureRecognizer>().Any()))
                            Add(depth + 1, Name("link", span, label, text: span.Text), "link " + Quote(span.Text));
                    return;
                case Entry _:
                case Editor _:
                case SearchBar _:
                    var input = (InputView)e;
                    var edit = NativeEntry(input); // an entry's text as its native view shows it (dots while hidden), and its end icon
                    var value = edit != null ? edit.DisplayedText : input is Entry { IsPassword: true } && !string.IsNullOrEmpty(input.Text) ? new string('•', input.Text.Length) : input.Text;
                    var icon = edit?.GetCompoundDrawables()[2] is Android.Graphics.Drawables.ResourceDrawable end ? $" <{Android.Host.AppResources.Name(end.ResourceId)}>" : "";
                    var hint = e is Entry en ? en.Placeholder : e is Editor ed ? ed.Placeholder : ((SearchBar)e).Placeholder;
                    Add(depth, Name("entry", e), $"entry \"{value}\"" + icon + (string.IsNullOrEmpty(hint) ? "" : $" ({hint})") + State(e)
                        + (e.Parent?.Parent?.GetType().GetProperty("HasError")?.GetValue(e.Parent.Parent) is true ? " (error)" : "")); // a text input layout's error state
                    return;
                case Switch sw: Add(depth, Name("switch", e), "switch " + (sw.IsToggled ? "on" : "off") + State(e)); return;
                case CheckBox cb: Add(depth, Name("check", e), "checkbox " + (cb.IsChecked ? "[x]" : "[ ]") + State(e)); return;
                case RadioButton rb: Add(depth, Name("radio", e), "radio " + (rb.IsChecked ? "(o) " : "( ) ") + Quote(rb.ContentAsString())); return;
                case Picker picker: Add(depth, Name("picker", e), $"picker {Quote(picker.Items.ElementAtOrDefault(picker.SelectedIndex) ?? "")} of [{string.Join(", ", picker.Items)}]"); return;
                case DatePicker dp: Add(depth, Name("date", e), "date " + dp.Date.ToString("yyyy-MM-dd")); return;
                case TimePicker tp: Add(depth, Name("time", e), "time " + tp.Time.ToString(@"hh\:mm")); return;
                case ActivityIndicator ai: if (ai.IsRunning) Add(depth, Name("busy", e), "(busy)"); return;
                case ZXingScannerView camera: Add(depth, Name("camera", e), "camera " + (camera.IsScanning ? "(scanning: scan TEXT)" : "(off)")); return;
                case SfLinearGauge gauge:
                    if (texts != null) texts.Add(GaugeOf(gauge));
                    else Add(depth, Name("gauge", e), "gauge " + GaugeOf(gauge));
                    return;
            }
            if (ImageOf(e) is string image)
            {
                if (texts != null) texts.Add($"<{image}>");
                else Add(depth, Name("image", e), $"image <{image}>");
                return;
            }
            if (e.GetType().GetMethod("Pull", System.Type.EmptyTypes) != null)
            {
                var name = Name("pull", e);
                Add(depth++, name, $"(pull {name} refreshes)" + (e.GetType().GetProperty("IsRefreshing")?.GetValue(e) is true ? " (refreshing)" : ""));
            }
            foreach (var child in ((IElementController)e).LogicalChildren.ToList()) Walk(child, depth, texts);
        }

        /// <summary>One line for a touchable view or a list item, holding the texts inside it; what can be used
        /// inside it on its own (an entry, a switch, another button) follows on lines of its own.</summary>
        static void Group(Element e, string kind, int depth, string mark, object owner = null, int group = -1, int index = 0)
        {
            var name = Name(kind, e, owner, group, index);
            var at = lines.Count;
            var texts = new List<string>();
            if (e is Cell cell) WalkCell(cell, depth + 1, texts);
            else Inside(e, depth + 1, texts);
            var text = string.Join(" | ", texts.Where(t => !string.IsNullOrWhiteSpace(t)));
            names[name].Text = text;
            lines.Insert(at, new string(' ', depth * 2 + 1) + name.PadRight(14) + " " + mark + (kind == "item" ? "item " : "button ") + "[" + text + "]" + State(e));
        }

        static void WalkCell(Cell cell, int depth, List<string> texts)
        {
            switch (cell)
            {
                case ViewCell vc: if (vc.View != null) Inside(vc.View, depth, texts); break;
                case TextCell tc: texts.Add(tc.Text); texts.Add(tc.Detail); break;
                case SwitchCell sc: texts.Add(sc.Text + (sc.On ? " (on)" : " (off)")); break;
                case EntryCell ec: texts.Add(ec.Label + " \"" + ec.Text + "\""); break;
            }
        }

        /// <summary>The texts of a touchable view or item: its own, then those of what is inside it.</summary>
        static void Inside(Element e, int depth, List<string> texts)
        {
            if (!Tappable(e)) { Walk(e, depth, texts); return; }
            if (e is Button b) texts.Add(b.Text);
            else if (e is Label l) texts.Add(TextOf(l));
            else if (ImageOf(e) is string image) texts.Add($"<{image}>");
            foreach (var child in ((IElementController)e).LogicalChildren.ToList()) Walk(child, depth, texts);
        }

        static void WalkList(ListView list, int depth)
        {
            var controller = (IListViewController)list;
            Walk(controller.HeaderElement, depth, null);
            var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.IsGroupingEnabled)
                for (int g = 0; g < cells.Count; g++)
                {
                    var groupCells = cells.GetGroup(g);
                    var header = new List<string>();
                    if (groupCells.HeaderContent != null) WalkCell(groupCells.HeaderContent, depth, header);
                    lines.Add(new string(' ', depth * 2 + 1) + "-- " + string.Join(" | ", header.Where(t => !string.IsNullOrWhiteSpace(t))));
                    for (int i = 0; i < groupCells.Count; i++) Item(list, groupCells[i], groupCells[i].BindingContext, depth, g, i);
                }
            else
                for (int i = 0; i < cells.Count; i++) Item(list, cells[i], cells[i].BindingContext, depth, -1, i);
            if (cells.Count == 0) lines.Add(new string(' ', depth * 2 + 1) + "(empty list)");
            Walk(controller.FooterElement, depth, null);
        }

        static void Item(ListView list, Cell cell, object item, int depth, int group, int index)
        {
            if (cell is ViewCell vc && vc.View != null && !Visible(vc.View)) return;
            Group(cell, "item", depth, item != null && Equals(list.SelectedItem, item) ? "*" : "", list, group, index);
        }

        /// <summary>A CollectionView or CarouselView: as its Android renderer does, a view per item from the item
        /// template, bound to the item and made a logical child of the view (kept while the item is there).</summary>
        static void WalkItems(ItemsView view, int depth)
        {
            var items = (view.ItemsSource as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();
            var made = itemViews.GetValue(view, v =>
            {
                // A carousel scrolled by the app (ScrollTo) comes to rest on that item, as its renderer's scroll ends.
                if (v is CarouselView c) c.ScrollToRequested += (s, e) => ((IElementController)c).SetValueFromRenderer(CarouselView.PositionProperty, e.Index);
                return new Dictionary<object, View>();
            });
            foreach (var gone in made.Keys.Where(k => !items.Contains(k)).ToList()) { view.RemoveLogicalChild(made[gone]); made.Remove(gone); }
            if (view is CarouselView carousel) items = items.Skip(Math.Max(0, carousel.Position)).Take(1).ToList();
            if (items.Count == 0)
            {
                if (view.EmptyView is View empty) Walk(empty, depth, null);
                else lines.Add(new string(' ', depth * 2 + 1) + "(empty list" + (view.EmptyView is string s ? ": " + s : "") + ")");
            }
            var selected = (view as SelectableItemsView)?.SelectionMode == SelectionMode.Multiple
                ? ((SelectableItemsView)view).SelectedItems : new List<object> { (view as SelectableItemsView)?.SelectedItem };
            int index = 0;
            foreach (var item in items)
            {
                if (!made.TryGetValue(item, out var itemView))
                {
                    var template = view.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, view) : view.ItemTemplate;
                    itemView = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                    itemView.BindingContext = item;
                    view.AddLogicalChild(itemView);
                    made[item] = itemView;
                }
                if (Visible(itemView)) Group(itemView, "item", depth, selected.Contains(item) ? "*" : "", view, -1, index);
                index++;
            }
        }

        // ---------------------------------------------------------------- the finger

        /// <summary>By name, else by what it shows (when only one thing shows that); else why not.</summary>
        static string Find(string name, out Target target)
        {
            if (names.TryGetValue(name, out target)) return null;
            var shown = names.Values.Where(t => string.Equals(t.Text?.Trim(), name, StringComparison.OrdinalIgnoreCase)).Distinct().ToList();
            if (shown.Count == 0) // else a text after a " | " (an icon's, a row's)
                shown = names.Values.Where(t => t.Text?.Split(" | ").Skip(1).Any(x => string.Equals(x.Trim(), name, StringComparison.OrdinalIgnoreCase)) == true).Distinct().ToList();
            target = shown.Count == 1 ? shown[0] : null;
            return shown.Count > 1 ? $"(more than one thing shows '{name}': use its name)" : target == null ? $"(nothing called '{name}' on the screen)" : null;
        }

        /// <summary>A tap on what the name points at: a touch at its middle where it shows, else (nothing native there)
        /// on it, going up to the views it sits in.</summary>
        public static string Tap(string name)
        {
            if (Find(name, out var t) is string missing) return missing;
            switch (t.Element)
            {
                case int id: return NotificationManager.FromContext(null).Tap(id) ? null : "(the notification is gone)";
                case Page tab when t.Owner is TabbedPage tabs: SelectTab(tabs, t.Index); return null;
                case ToolbarItem item: ((IMenuItemController)item).Activate(); return null;
                case Span span: foreach (var r in span.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) r.SendTapped((View)t.Owner); return null;
                case PopupPage popup: return TapOutside(popup);
                case TimePickerDialog time: time.Confirm(time.Hour, time.Minute); return null;
                case DatePickerDialog date: return date.Confirm(date.Selection is long ms ? DateTimeOffset.FromUnixTimeMilliseconds(ms).UtcDateTime : DateTime.Today) ? null : "(that date cannot be picked)";
                case Cell cell when t.Owner is ListView list:
                    if (cell is ViewCell vc && vc.View != null)
                    {
                        if (TouchMiddle(vc.View) is string said) return Said(said);
                        if (TapOne(vc.View)) return null;
                    }
                    if (t.Group >= 0) list.NotifyRowTapped(t.Group, t.Index, cell); else list.NotifyRowTapped(t.Index, cell);
                    return null;
                case Element e: return TouchMiddle(e) is string touched ? Said(touched) : TapUp(e);
            }
            return "(that cannot be tapped)";
        }

        /// <summary>A touch at the screen's top-left corner, through the popup's renderer as Android sends it: the
        /// renderer takes a touch outside the popup's content as a tap on its background.</summary>
        static string TapOutside(PopupPage popup)
        {
            var view = Platform.GetRenderer(popup)?.View;
            if (view == null) return "(the popup is not on the screen)";
            view.DispatchTouchEvent(new Android.Views.MotionEvent(Android.Views.MotionEventActions.Down, 0, 0));
            view.DispatchTouchEvent(new Android.Views.MotionEvent(Android.Views.MotionEventActions.Up, 0, 0));
            return null;
        }

        /// <summary>The bottom navigation bar's item, through the tabbed page's renderer as Android does.</summary>
        static void SelectTab(TabbedPage tabs, int index)
        {
            var bar = Descendants(Platform.GetRenderer(tabs)?.View).OfType<Google.Android.Material.Navigation.NavigationBarView>().FirstOrDefault();
            if (bar != null) bar.SelectItem(index);
            else tabs.CurrentPage = tabs.Children[index];
        }

        static IEnumerable<Android.Views.View> Descendants(Android.Views.View view)
        {
            if (view == null) yield break;
            yield return view;
            if (view is Android.Views.ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    foreach (var d in Descendants(group.GetChildAt(i))) yield return d;
        }

        /// <summary>A touch goes to the view under the finger, and up to the views it sits in until one takes it; a
        /// view that takes no touch (InputTransparent) passes it to what lies under it.</summary>
        static string TapUp(Element e)
        {
            for (var x = e; x != null && !(x is Page); x = TakesNoTouch(x) ? Under(x) : x.Parent)
                if (!TakesNoTouch(x) && TakeTouch(x) is string said) return Said(said);
            return "(nothing happens)";
        }

        /// <summary>What the phone says of a touch that TakeTouch or Touch answered: nothing when a view acted on it.</summary>
        static string Said(string answer) => answer == "" ? null : answer;

        /// <summary>How a view takes a touch: "" when it acts on it, a message when it keeps it and nothing happens,
        /// null when it passes it on.</summary>
        static string TakeTouch(Element x)
        {
            if (x is VisualElement v && !v.IsEnabled) return "(disabled: nothing happens)";
            if (TapOne(x)) return "";
            if (x is Cell cell && x.Parent is ListView list)
            {
                var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                if (!list.IsGroupingEnabled) list.NotifyRowTapped(cells.IndexOf(cell), cell);
                else { var (group, index) = cells.GetGroupAndIndexOfItem(cell.BindingContext); list.NotifyRowTapped(group, index, cell); }
                return "";
            }
            if (x.Parent is SelectableItemsView items && items.SelectionMode != SelectionMode.None)
            {
                var item = x.BindingContext;
                if (items.SelectionMode == SelectionMode.Single) items.SelectedItem = item;
                else if (items.SelectedItems.Contains(item)) items.SelectedItems.Remove(item);
                else items.SelectedItems.Add(item);
                return "";
            }
            return null;
        }

        /// <summary>A touch at the middle of the view where it shows (its native view, inside each view it sits in),
        /// given from the top of its window as Android dispatches it; null when nothing native is there.</summary>
        static string TouchMiddle(Element e)
        {
            var view = e is VisualElement v ? Platform.GetRenderer(v)?.View : null;
            if (view == null || view.Width <= 0 || view.Height <= 0) return null;
            float x = view.Width / 2f, y = view.Height / 2f;
            for (; view.Parent != null; view = view.Parent)
            {
                x += view.GetX(); y += view.GetY();
                if (view.Parent.Parent != null && (x < 0 || y < 0 || x >= view.Parent.Width || y >= view.Parent.Height)) return null;
            }
            return Touch(view, x, y) ?? "(nothing happens)";
        }

        /// <summary>A touch at (x, y) in the view, passed on as Android's views do: to the topmost child under it first,
        /// then to the view. A renderer's view takes it as its element does (a hidden one, a page's tab or page not
        /// shown, or one that takes no touch passes it on; a disabled one keeps it; a page ends it); another native
        /// view through its own touch handling.</summary>
        static string Touch(Android.Views.View view, float x, float y)
        {
            var element = (view as IVisualElementRenderer)?.Element;
            if (element == null && !Descendants(view).Skip(1).OfType<IVisualElementRenderer>().Any())
                return view.DispatchTouchEvent(new Android.Views.MotionEvent(Android.Views.MotionEventActions.Down, x, y))
                    | view.DispatchTouchEvent(new Android.Views.MotionEvent(Android.Views.MotionEventActions.Up, x, y)) ? "" : null;
            if (element != null && (!element.IsVisible || element.Parent is IPageContainer<Page> pages && pages.CurrentPage != element)) return null;
            if (element != null && !TakesNoTouch(element) && !element.IsEnabled) return "(disabled: nothing happens)";
            if (view is Android.Views.ViewGroup group)
                for (int i = group.ChildCount - 1; i >= 0; i--)
                {
                    var c = group.GetChildAt(i);
                    float cx = x - c.GetX(), cy = y - c.GetY();
                    if (cx >= 0 && cy >= 0 && cx < c.Width && cy < c.Height && Touch(c, cx, cy) is string said) return said;
                }
            if (element == null || TakesNoTouch(element)) return null;
            if (element is Page) return "(nothing happens)";
            return TakeTouch(element) ?? (element.Parent is Cell cell ? TakeTouch(cell) : null);
        }

        /// <summary>InputTransparent, or inside a layout whose InputTransparent its children take too (CascadeInputTransparent).</summary>
        static bool TakesNoTouch(Element x)
        {
            for (var a = x; a != null && !(a is Page); a = a.Parent)
                if (a is VisualElement v && v.InputTransparent && (a == x || (a is Layout l && l.CascadeInputTransparent))) return true;
            return false;
        }

        /// <summary>What lies under a view at its centre: in the view it sits in, the topmost of the views drawn
        /// before it that covers that point (the deepest there that takes touches), else the view it sits in.</summary>
        static Element Under(Element x)
        {
            if (x is VisualElement v && x.Parent is VisualElement)
                foreach (var below in ((IElementController)x.Parent).LogicalChildren.TakeWhile(c => c != x).Reverse())
                    if (At(below, v.Bounds.Center) is Element hit) return hit;
            return x.Parent;
        }

        /// <summary>The deepest view at the point (in the coordinates of the view it sits in) that takes touches.</summary>
        static Element At(Element e, Point p)
        {
            if (!(e is VisualElement v) || !Visible(v) || !v.Bounds.Contains(p)) return null;
            foreach (var child in ((IElementController)v).LogicalChildren.Reverse())
                if (At(child, new Point(p.X - v.X, p.Y - v.Y)) is Element hit) return hit;
            return TakesNoTouch(v) ? null : v;
        }

        static bool TapOne(Element x)
        {
            var controller = (IElementController)x;
            switch (x)
            {
                case IButtonController button: button.SendClicked(); return true;
                case Switch sw: controller.SetValueFromRenderer(Switch.IsToggledProperty, !sw.IsToggled); return true;
                case CheckBox cb: controller.SetValueFromRenderer(CheckBox.IsCheckedProperty, !cb.IsChecked); return true;
                case RadioButton _: controller.SetValueFromRenderer(RadioButton.IsCheckedProperty, true); return true;
            }
            if (x.GetValue(TouchEffect.CommandProperty) != null) { TouchEffect.Tap(x); return true; }
            if (x is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Where(r => r.NumberOfTapsRequired <= 1).ToList() is { Count: > 0 } taps)
            {
                foreach (var tap in taps) tap.SendTapped(view);
                return true;
            }
            return false;
        }

        /// <summary>Typing into an entry (focus and the keyboard, text, Enter when the text ends in \n, then the entry
        /// is unfocused; the keyboard stays up until the app hides it or back closes it),
        /// choosing in a picker, or setting a native picker dialog and tapping its OK.</summary>
        public static string Type(string name, string text)
        {
            if (Find(name, out var t) is string missing) return missing;
            bool enter = text.EndsWith("\\n");
            if (enter) text = text.Substring(0, text.Length - 2);
            switch (t.Element)
            {
                case TimePickerDialog time:
                    return TimeSpan.TryParse(text, out var ts) ? Do(() => time.Confirm(ts.Hours, ts.Minutes)) : "(the time is HH:MM)";
                case DatePickerDialog date:
                    return DateTime.TryParse(text, out var d) ? (date.Confirm(d) ? null : "(that date cannot be picked)") : "(the date is YYYY-MM-DD)";
                case InputView input when input is Entry || input is Editor || input is SearchBar:
                    if (!input.IsEnabled || input.IsReadOnly) return "(the entry takes no text)";
                    if (text.Length > input.MaxLength) text = text.Substring(0, input.MaxLength); // as Android's length filter
                    var controller = (IVisualElementController)input;
                    controller.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                    // Android focuses the entry's view and shows the keyboard, which stays up until the app hides it.
                    var native = Platform.GetRenderer(input)?.View;
                    if (native != null && native.RequestFocus()) Android.Host.SystemServices.InputMethod.ShowSoftInput(native, Android.Views.InputMethods.ShowFlags.Implicit);
                    controller.SetValueFromRenderer(input is Entry ? Entry.TextProperty : input is Editor ? Editor.TextProperty : SearchBar.TextProperty, text);
                    if (enter)
                    {
                        if (input is Entry entry) entry.SendCompleted();
                        else if (input is Editor editor) editor.SendCompleted();
                        else ((ISearchBarController)input).OnSearchButtonPressed();
                    }
                    controller.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                    return null;
                case Picker picker:
                    var i = picker.Items.IndexOf(picker.Items.FirstOrDefault(x => string.Equals(x, text, StringComparison.OrdinalIgnoreCase)));
                    if (i < 0) return $"(no '{text}' in the picker)";
                    ((IElementController)picker).SetValueFromRenderer(Picker.SelectedIndexProperty, i);
                    return null;
                case DatePicker dp when DateTime.TryParse(text, out var day): ((IElementController)dp).SetValueFromRenderer(DatePicker.DateProperty, day.Date); return null;
                case TimePicker tp when TimeSpan.TryParse(text, out var time2): ((IElementController)tp).SetValueFromRenderer(TimePicker.TimeProperty, time2); return null;
            }
            return "(that takes no typing)";
        }

        static string Do(Action action) { action(); return null; }

        static Android.Widget.EditText NativeEntry(InputView input) => (Platform.GetRenderer(input) as ViewRenderer<Entry, Android.Widget.EditText>)?.Control;

        /// <summary>A touch at the end of an entry, where its end icon is (the middle of the icon, else the last
        /// pixel), given to the entry's native view as Android gives it: its touch listener first.</summary>
        public static string TapEnd(string name)
        {
            if (Find(name, out var t) is string missing) return missing;
            var edit = t.Element is Entry entry ? NativeEntry(entry) : null;
            if (edit == null || edit.Width <= 0) return "(that is no entry on the screen)";
            var icon = edit.GetCompoundDrawables()[2]?.Bounds.Width() ?? 2;
            float x = edit.GetX() + edit.Width - edit.PaddingRight - icon / 2, y = edit.GetY() + edit.Height / 2;
            var view = (Android.Views.View)edit.Parent;
            view.DispatchTouchEvent(new Android.Views.MotionEvent(Android.Views.MotionEventActions.Down, x, y));
            view.DispatchTouchEvent(new Android.Views.MotionEvent(Android.Views.MotionEventActions.Up, x, y));
            return null;
        }

        /// <summary>Back closes a keyboard that the app left up (and, here, goes back too).</summary>
        public static void DismissKeyboard()
        {
            var keyboard = Android.Host.SystemServices.InputMethod;
            if (!keyboard.IsSoftInputShown) return;
            var view = keyboard.Target;
            if (!keyboard.HideSoftInputFromWindow(view?.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.None))
                keyboard.ToggleSoftInput(0, Android.Views.InputMethods.HideSoftInputFlags.ImplicitOnly);
            view?.ClearFocus();
        }

        /// <summary>The pull-down gesture on a refreshable view (the named one, else the first on the screen).</summary>
        public static string Pull(string name)
        {
            var target = string.IsNullOrEmpty(name) ? names.Values.FirstOrDefault(t => t.Element?.GetType().GetMethod("Pull", System.Type.EmptyTypes) != null)
                : Find(name, out var t) == null ? t : null;
            var pull = target?.Element?.GetType().GetMethod("Pull", System.Type.EmptyTypes);
            if (pull == null) return "(nothing to pull)";
            pull.Invoke(target.Element, null);
            return null;
        }

        /// <summary>A swipe across the named view: the swipeable row it sits in opens (its context area then shows
        /// beside the row, to be tapped) or closes.</summary>
        public static string Swipe(string name)
        {
            if (Find(name, out var t) is string missing) return missing;
            for (var x = t.Element as Element; x != null && !(x is Page); x = x.Parent)
                if (x.GetType().GetMethod("Swipe", System.Type.EmptyTypes) is System.Reflection.MethodInfo swipe) { swipe.Invoke(x, null); return null; }
            return "(nothing there moves with a swipe)";
        }

        /// <summary>The camera sees a QR code: the scanner view on the screen gets it.</summary>
        public static string Scan(string text)
        {
            var camera = names.Values.Select(t => t.Element).OfType<ZXingScannerView>().FirstOrDefault();
            if (camera == null) return "(no camera view on the screen)";
            return camera.RaiseScanResult(new ZXing.Result(text, null, null, ZXing.BarcodeFormat.QR_CODE)) ? null : "(the camera is not scanning)";
        }
    }
}
