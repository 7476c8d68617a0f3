// Stand-in for Syncfusion.XForms.ComboBox.SfComboBox: a ContentView holding a Picker over DataSource.
// It keeps DataSource, DisplayMemberPath, SelectedItem and SelectedIndex in step and raises
// SelectionChanged whenever the selected item changes (picked by the user or set in code).
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Syncfusion.XForms.ComboBox
{
    public enum SuggestionBoxPlacement { Top, Bottom, Auto }

    public class SelectionChangedEventArgs : EventArgs { }

    public class SfComboBox : ContentView
    {
        public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

        public event SelectionChangedEventHandler SelectionChanged;

        public static readonly BindableProperty DataSourceProperty = Prop<IEnumerable<object>>(nameof(DataSource));
        public static readonly BindableProperty DisplayMemberPathProperty = Prop<string>(nameof(DisplayMemberPath));
        /// <summary>
        /// SelectedValuePath is kept but nothing reads it in this stub, unlike Syncfusion's
        /// SfComboBox, which uses it to give the selected value.
        /// </summary>
        public static readonly BindableProperty SelectedValuePathProperty = Prop<string>(nameof(SelectedValuePath));
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfComboBox), null,
            BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfComboBox)b).OnSelectedItemChanged());
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfComboBox), -1,
            BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfComboBox)b).OnSelectedIndexChanged());
        /// <summary>
        /// ShowClearButton, MaximumDropDownHeight and SuggestionBoxPlacement are stored but never
        /// read in this stub, unlike Syncfusion's SfComboBox, which applies them to its clear
        /// button and suggestion box.
        /// </summary>
        public static readonly BindableProperty ShowClearButtonProperty = Prop<bool>(nameof(ShowClearButton), true);
        public static readonly BindableProperty MaximumDropDownHeightProperty = Prop<double>(nameof(MaximumDropDownHeight), 400d);
        public static readonly BindableProperty SuggestionBoxPlacementProperty = Prop<SuggestionBoxPlacement>(nameof(SuggestionBoxPlacement), SuggestionBoxPlacement.Auto);
        public static readonly BindableProperty TextColorProperty = Prop<Color>(nameof(TextColor), Color.Default);

        readonly ItemSelector selector;

        public SfComboBox()
        {
            selector = new ItemSelector(i => SelectedIndex = i);
            Content = selector.View;
        }

        public IEnumerable<object> DataSource { get => (IEnumerable<object>)GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }
        public string DisplayMemberPath { get => (string)GetValue(DisplayMemberPathProperty); set => SetValue(DisplayMemberPathProperty, value); }
        public string SelectedValuePath { get => (string)GetValue(SelectedValuePathProperty); set => SetValue(SelectedValuePathProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public bool ShowClearButton { get => (bool)GetValue(ShowClearButtonProperty); set => SetValue(ShowClearButtonProperty, value); }
        public double MaximumDropDownHeight { get => (double)GetValue(MaximumDropDownHeightProperty); set => SetValue(MaximumDropDownHeightProperty, value); }
        public SuggestionBoxPlacement SuggestionBoxPlacement { get => (SuggestionBoxPlacement)GetValue(SuggestionBoxPlacementProperty); set => SetValue(SuggestionBoxPlacementProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }

        static BindableProperty Prop<T>(string name, T defaultValue = default) =>
            BindableProperty.Create(name, typeof(T), typeof(SfComboBox), defaultValue, propertyChanged: (b, o, n) => ((SfComboBox)b).Refresh());

        void Refresh()
        {
            selector.TextColor = TextColor;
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
