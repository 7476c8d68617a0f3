// Stand-in for Syncfusion.SfPicker.XForms.SfPicker: a ContentView with a header, one Xamarin.Forms
// Picker per column of ItemsSource (a collection of columns, or one column of plain items) and a
// footer with OK and Cancel. SelectedItem holds the picked value of each column; setting it, or
// picking in a column, raises SelectionChanged with the old and new value; the footer buttons raise
// OkButtonClicked / CancelButtonClicked.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Resources;
using Xamarin.Forms;
using XPicker = Xamarin.Forms.Picker;

namespace Syncfusion.SfPicker.XForms
{
    public static class PickerResourceManager
    {
        /// <summary>
        /// Nothing in this stub reads Manager, unlike Syncfusion's SfPicker, which takes its
        /// localised texts from it.
        /// </summary>
        public static ResourceManager Manager { get; set; }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public object OldValue { get; internal set; }
        public object NewValue { get; internal set; }
    }

    public class SfPicker : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(SfPicker), null,
            propertyChanged: (b, o, n) => ((SfPicker)b).OnItemsSourceChanged(o, n));
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfPicker), null,
            BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfPicker)b).OnSelectedItemChanged(o, n));
        public static readonly BindableProperty ColumnHeaderTextProperty = Prop<object>(nameof(ColumnHeaderText));
        public static readonly BindableProperty HeaderTextProperty = Prop<string>(nameof(HeaderText));
        public static readonly BindableProperty ShowHeaderProperty = Prop<bool>(nameof(ShowHeader), true);
        public static readonly BindableProperty ShowFooterProperty = Prop<bool>(nameof(ShowFooter));
        public static readonly BindableProperty ShowColumnHeaderProperty = Prop<bool>(nameof(ShowColumnHeader));
        public static readonly BindableProperty HeaderTextColorProperty = Prop<Color>(nameof(HeaderTextColor), Color.Default);
        public static readonly BindableProperty HeaderBackgroundColorProperty = Prop<Color>(nameof(HeaderBackgroundColor), Color.Default);
        public static readonly BindableProperty OKButtonTextColorProperty = Prop<Color>(nameof(OKButtonTextColor), Color.Default);
        public static readonly BindableProperty CancelButtonTextColorProperty = Prop<Color>(nameof(CancelButtonTextColor), Color.Default);
        public static readonly BindableProperty SelectedItemTextColorProperty = Prop<Color>(nameof(SelectedItemTextColor), Color.Default);

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
        public event EventHandler<SelectionChangedEventArgs> OkButtonClicked;
        public event EventHandler<SelectionChangedEventArgs> CancelButtonClicked;

        readonly Label header = new Label();
        readonly StackLayout columnHeaders = new StackLayout { Orientation = StackOrientation.Horizontal };
        readonly StackLayout columns = new StackLayout { Orientation = StackOrientation.Horizontal };
        /// <summary>
        /// The footer captions are fixed English text in this stub rather than localised through
        /// PickerResourceManager as in Syncfusion's SfPicker.
        /// </summary>
        readonly Button ok = new Button { Text = "OK" };
        readonly Button cancel = new Button { Text = "Cancel" };
        readonly StackLayout footer;
        bool syncing;

        public SfPicker()
        {
            ok.Clicked += (s, e) => OkButtonClicked?.Invoke(this, new SelectionChangedEventArgs { OldValue = SelectedItem, NewValue = SelectedItem });
            cancel.Clicked += (s, e) => CancelButtonClicked?.Invoke(this, new SelectionChangedEventArgs { OldValue = SelectedItem, NewValue = SelectedItem });
            footer = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { cancel, ok } };
            Content = new StackLayout { Children = { header, columnHeaders, columns, footer } };
            Refresh();
        }

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public object ColumnHeaderText { get => GetValue(ColumnHeaderTextProperty); set => SetValue(ColumnHeaderTextProperty, value); }
        public string HeaderText { get => (string)GetValue(HeaderTextProperty); set => SetValue(HeaderTextProperty, value); }
        public bool ShowHeader { get => (bool)GetValue(ShowHeaderProperty); set => SetValue(ShowHeaderProperty, value); }
        public bool ShowFooter { get => (bool)GetValue(ShowFooterProperty); set => SetValue(ShowFooterProperty, value); }
        public bool ShowColumnHeader { get => (bool)GetValue(ShowColumnHeaderProperty); set => SetValue(ShowColumnHeaderProperty, value); }
        public Color HeaderTextColor { get => (Color)GetValue(HeaderTextColorProperty); set => SetValue(HeaderTextColorProperty, value); }
        public Color HeaderBackgroundColor { get => (Color)GetValue(HeaderBackgroundColorProperty); set => SetValue(HeaderBackgroundColorProperty, value); }
        public Color OKButtonTextColor { get => (Color)GetValue(OKButtonTextColorProperty); set => SetValue(OKButtonTextColorProperty, value); }
        public Color CancelButtonTextColor { get => (Color)GetValue(CancelButtonTextColorProperty); set => SetValue(CancelButtonTextColorProperty, value); }
        public Color SelectedItemTextColor { get => (Color)GetValue(SelectedItemTextColorProperty); set => SetValue(SelectedItemTextColorProperty, value); }

        static BindableProperty Prop<T>(string name, T defaultValue = default) =>
            BindableProperty.Create(name, typeof(T), typeof(SfPicker), defaultValue, propertyChanged: (b, o, n) => ((SfPicker)b).Refresh());

        bool MultiColumn => ItemsSource is IEnumerable src && src.Cast<object>().FirstOrDefault() is IEnumerable first && !(first is string);

        IList[] Columns() => ItemsSource is IEnumerable src
            ? (MultiColumn ? src.Cast<IEnumerable>().Select(c => (IList)c.Cast<object>().ToList()).ToArray() : new IList[] { src.Cast<object>().ToList() })
            : new IList[0];

        void OnItemsSourceChanged(object oldValue, object newValue)
        {
            if (oldValue is INotifyCollectionChanged o)
                o.CollectionChanged -= ItemsChanged;
            if (newValue is INotifyCollectionChanged n)
                n.CollectionChanged += ItemsChanged;
            Refresh();
        }

        void ItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => Refresh();

        void OnSelectedItemChanged(object oldValue, object newValue)
        {
            Refresh();
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs { OldValue = oldValue, NewValue = newValue });
        }

        void ColumnPicked()
        {
            if (syncing)
                return;
            var values = new ObservableCollection<object>(columns.Children.Cast<XPicker>().Select(p => p.SelectedItem));
            SelectedItem = MultiColumn ? values : values.FirstOrDefault();
        }

        void Refresh()
        {
            syncing = true;
            try
            {
                header.Text = HeaderText;
                header.TextColor = HeaderTextColor;
                header.BackgroundColor = HeaderBackgroundColor;
                header.IsVisible = ShowHeader;
                footer.IsVisible = ShowFooter;
                ok.TextColor = OKButtonTextColor;
                cancel.TextColor = CancelButtonTextColor;
                columnHeaders.IsVisible = ShowColumnHeader;
                columnHeaders.Children.Clear();
                if (ColumnHeaderText is IEnumerable names && !(ColumnHeaderText is string))
                    foreach (var name in names)
                        columnHeaders.Children.Add(new Label { Text = name?.ToString() });

                var lists = Columns();
                var selected = MultiColumn ? (SelectedItem as IEnumerable)?.Cast<object>().ToList() : new[] { SelectedItem }.ToList();
                while (columns.Children.Count > lists.Length)
                    columns.Children.RemoveAt(columns.Children.Count - 1);
                while (columns.Children.Count < lists.Length)
                {
                    var p = new XPicker();
                    p.SelectedIndexChanged += (s, e) => ColumnPicked();
                    columns.Children.Add(p);
                }
                for (int i = 0; i < lists.Length; i++)
                {
                    // A column is only touched where it differs: changing it while it raises its
                    // own SelectedIndexChanged (a user's pick) would disturb it.
                    var p = (XPicker)columns.Children[i];
                    if (!(p.ItemsSource is IList shown && shown.Cast<object>().SequenceEqual(lists[i].Cast<object>())))
                        p.ItemsSource = lists[i];
                    // SelectedItemTextColor colours all of a column's text in this stub, whereas
                    // Syncfusion's SfPicker applies it only to the selected item.
                    p.TextColor = SelectedItemTextColor;
                    var index = selected != null && i < selected.Count ? p.ItemsSource.IndexOf(selected[i]) : -1;
                    if (p.SelectedIndex != index)
                        p.SelectedIndex = index;
                }
            }
            finally { syncing = false; }
        }
    }
}
