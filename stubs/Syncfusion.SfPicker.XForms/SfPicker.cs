// Stands in for Syncfusion's SfPicker (assembly Syncfusion.SfPicker.XForms): a one-column picker shown as a
// list of its items (ItemsSource, each shown by DisplayMemberPath). Choosing a row sets SelectedItem;
// SelectedItem and SelectedIndex follow each other, and every change of selection raises SelectionChanged.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfPicker.XForms
{
    /// <summary>
    /// This picker is a list view of text rows in a single column, whereas Syncfusion's picker lays
    /// its items out in picker columns and can show several of them.
    /// </summary>
    public class SfPicker : ListView
    {
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfPicker), -1,
                propertyChanged: (bindable, oldValue, newValue) => ((SfPicker)bindable).SelectIndex((int)newValue));
        public static readonly BindableProperty DisplayMemberPathProperty =
            BindableProperty.Create(nameof(DisplayMemberPath), typeof(string), typeof(SfPicker), null,
                propertyChanged: (bindable, oldValue, newValue) => ((SfPicker)bindable).ShowItemsBy((string)newValue));
        /// <summary>
        /// PickerMode is only stored, so the list shows inline in Dialog mode too, whereas
        /// Syncfusion's picker in Dialog mode appears only in a popup opened through IsOpen.
        /// </summary>
        public static readonly BindableProperty PickerModeProperty =
            BindableProperty.Create(nameof(PickerMode), typeof(PickerMode), typeof(SfPicker), PickerMode.Default);
        /// <summary>
        /// PickerHeight, PickerWidth and the header, footer, border, font size and text colour
        /// properties are stored, but nothing here reads them, whereas Syncfusion's picker sizes
        /// and draws itself by them.
        /// </summary>
        public static readonly BindableProperty PickerHeightProperty =
            BindableProperty.Create(nameof(PickerHeight), typeof(double), typeof(SfPicker), -1d);
        public static readonly BindableProperty PickerWidthProperty =
            BindableProperty.Create(nameof(PickerWidth), typeof(double), typeof(SfPicker), -1d);
        public static readonly BindableProperty ShowHeaderProperty =
            BindableProperty.Create(nameof(ShowHeader), typeof(bool), typeof(SfPicker), true);
        public static readonly BindableProperty ShowFooterProperty =
            BindableProperty.Create(nameof(ShowFooter), typeof(bool), typeof(SfPicker), false);
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(SfPicker), Color.Default);
        public static readonly BindableProperty SelectedItemFontSizeProperty =
            BindableProperty.Create(nameof(SelectedItemFontSize), typeof(double), typeof(SfPicker), -1d);
        public static readonly BindableProperty UnSelectedItemFontSizeProperty =
            BindableProperty.Create(nameof(UnSelectedItemFontSize), typeof(double), typeof(SfPicker), -1d);
        public static readonly BindableProperty SelectedItemTextColorProperty =
            BindableProperty.Create(nameof(SelectedItemTextColor), typeof(Color), typeof(SfPicker), Color.Default);

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public SfPicker() => ShowItemsBy(null);

        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public string DisplayMemberPath { get => (string)GetValue(DisplayMemberPathProperty); set => SetValue(DisplayMemberPathProperty, value); }
        public PickerMode PickerMode { get => (PickerMode)GetValue(PickerModeProperty); set => SetValue(PickerModeProperty, value); }
        public double PickerHeight { get => (double)GetValue(PickerHeightProperty); set => SetValue(PickerHeightProperty, value); }
        public double PickerWidth { get => (double)GetValue(PickerWidthProperty); set => SetValue(PickerWidthProperty, value); }
        public bool ShowHeader { get => (bool)GetValue(ShowHeaderProperty); set => SetValue(ShowHeaderProperty, value); }
        public bool ShowFooter { get => (bool)GetValue(ShowFooterProperty); set => SetValue(ShowFooterProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public double SelectedItemFontSize { get => (double)GetValue(SelectedItemFontSizeProperty); set => SetValue(SelectedItemFontSizeProperty, value); }
        public double UnSelectedItemFontSize { get => (double)GetValue(UnSelectedItemFontSizeProperty); set => SetValue(UnSelectedItemFontSizeProperty, value); }
        public Color SelectedItemTextColor { get => (Color)GetValue(SelectedItemTextColorProperty); set => SetValue(SelectedItemTextColorProperty, value); }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == SelectedItemProperty.PropertyName)
            {
                SelectedIndex = IndexOf(SelectedItem);
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(SelectedItem));
            }
            else if (propertyName == ItemsSourceProperty.PropertyName)
                SelectedIndex = IndexOf(SelectedItem);
        }

        void SelectIndex(int index)
        {
            if (index < 0 || IndexOf(SelectedItem) == index)
                return;
            var i = 0;
            foreach (var item in ItemsSource ?? new object[0])
                if (i++ == index)
                {
                    SelectedItem = item;
                    return;
                }
        }

        int IndexOf(object item)
        {
            if (item == null || ItemsSource == null)
                return -1;
            var i = 0;
            foreach (var candidate in ItemsSource)
            {
                if (Equals(candidate, item))
                    return i;
                i++;
            }
            return -1;
        }

        // Each row shows its item's DisplayMemberPath value (or the item itself when there is none).
        void ShowItemsBy(string path) => ItemTemplate = new DataTemplate(() =>
        {
            var cell = new TextCell();
            if (string.IsNullOrEmpty(path))
                cell.BindingContextChanged += (sender, e) => cell.Text = cell.BindingContext?.ToString();
            else
                cell.SetBinding(TextCell.TextProperty, path);
            return cell;
        });
    }

    /// <summary>
    /// These arguments carry only NewValue, whereas Syncfusion's also give OldValue, the selection
    /// before the change.
    /// </summary>
    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(object newValue) => NewValue = newValue;

        public object NewValue { get; }
    }

    public enum PickerMode
    {
        Default,
        Dialog
    }
}
