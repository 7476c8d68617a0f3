// Stand-in for Syncfusion.SfAutoComplete.XForms.SfAutoComplete: a ContentView holding a Picker over DataSource.
// It keeps DataSource, DisplayMemberPath, SelectedItem and SelectedIndex in step and raises
// SelectionChanged whenever the selected item changes (picked by the user or set in code).
using System;
using System.Collections.Generic;
using Syncfusion.XForms;
using Xamarin.Forms;

namespace Syncfusion.SfAutoComplete.XForms
{
    public enum AutoCompleteMode { Suggest, Append, SuggestAppend }

    public class SelectionChangedEventArgs : EventArgs { }

    public class SfAutoComplete : ContentView
    {
        public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

        public event SelectionChangedEventHandler SelectionChanged;

        public static readonly BindableProperty DataSourceProperty = Prop<IEnumerable<object>>(nameof(DataSource));
        public static readonly BindableProperty DisplayMemberPathProperty = Prop<string>(nameof(DisplayMemberPath));
        public static readonly BindableProperty SelectedValuePathProperty = Prop<string>(nameof(SelectedValuePath));
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfAutoComplete), null,
            BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfAutoComplete)b).OnSelectedItemChanged());
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfAutoComplete), -1,
            BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfAutoComplete)b).OnSelectedIndexChanged());
        /// <summary>
        /// ShowClearButton, MaximumDropDownHeight and AutoCompleteMode are stored but never read in
        /// this stub, unlike Syncfusion's SfAutoComplete, which applies them to its clear button,
        /// drop-down height and suggestion behaviour.
        /// </summary>
        public static readonly BindableProperty ShowClearButtonProperty = Prop<bool>(nameof(ShowClearButton), true);
        public static readonly BindableProperty MaximumDropDownHeightProperty = Prop<double>(nameof(MaximumDropDownHeight), 400d);
        public static readonly BindableProperty AutoCompleteModeProperty = Prop<AutoCompleteMode>(nameof(AutoCompleteMode), AutoCompleteMode.Suggest);

        readonly ItemSelector selector;

        public SfAutoComplete()
        {
            selector = new ItemSelector(i => SelectedIndex = i);
            Content = selector.View;
        }

        public IEnumerable<object> DataSource { get => (IEnumerable<object>)GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }
        public string DisplayMemberPath { get => (string)GetValue(DisplayMemberPathProperty); set => SetValue(DisplayMemberPathProperty, value); }
        /// <summary>
        /// SelectedValuePath is kept but nothing reads it in this stub, whereas Syncfusion's
        /// control uses it to take the selected value from the selected item.
        /// </summary>
        public string SelectedValuePath { get => (string)GetValue(SelectedValuePathProperty); set => SetValue(SelectedValuePathProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public bool ShowClearButton { get => (bool)GetValue(ShowClearButtonProperty); set => SetValue(ShowClearButtonProperty, value); }
        public double MaximumDropDownHeight { get => (double)GetValue(MaximumDropDownHeightProperty); set => SetValue(MaximumDropDownHeightProperty, value); }
        public AutoCompleteMode AutoCompleteMode { get => (AutoCompleteMode)GetValue(AutoCompleteModeProperty); set => SetValue(AutoCompleteModeProperty, value); }

        static BindableProperty Prop<T>(string name, T defaultValue = default) =>
            BindableProperty.Create(name, typeof(T), typeof(SfAutoComplete), defaultValue, propertyChanged: (b, o, n) => ((SfAutoComplete)b).Refresh());

        void Refresh()
        {
            SelectedIndex = ItemSelector.IndexOf(DataSource, SelectedItem);
            selector.Show(DataSource, DisplayMemberPath, SelectedItem);
        }

        void OnSelectedIndexChanged()
        {
            var item = ItemSelector.ItemAt(DataSource, SelectedIndex);
            if (item != null && !Equals(item, SelectedItem))
                SelectedItem = item;
        }

        void OnSelectedItemChanged()
        {
            Refresh();
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
        }
    }
}
