// Stand-in for DLToolkit's FlowListView: a ListView whose rows each hold FlowColumnCount items of
// FlowItemsSource, each item drawn from FlowColumnTemplate; a tap on an item raises FlowItemTapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace DLToolkit.Forms.Controls
{
    public class FlowListView : ListView
    {
        public static readonly BindableProperty FlowItemsSourceProperty =
            BindableProperty.Create(nameof(FlowItemsSource), typeof(IEnumerable), typeof(FlowListView), null, propertyChanged: ItemsChanged);
        public static readonly BindableProperty FlowColumnCountProperty =
            BindableProperty.Create(nameof(FlowColumnCount), typeof(int), typeof(FlowListView), 1, propertyChanged: (b, o, n) => ((FlowListView)b).Rebuild());
        public static readonly BindableProperty FlowColumnTemplateProperty =
            BindableProperty.Create(nameof(FlowColumnTemplate), typeof(DataTemplate), typeof(FlowListView), null, propertyChanged: (b, o, n) => ((FlowListView)b).Rebuild());

        public FlowListView(ListViewCachingStrategy cachingStrategy) : base(cachingStrategy)
        {
            ItemTemplate = new DataTemplate(() => new FlowRowCell(this));
        }

        /// <summary>Nothing to set up off a phone.</summary>
        public static void Init() { }

        public IEnumerable FlowItemsSource
        {
            get => (IEnumerable)GetValue(FlowItemsSourceProperty);
            set => SetValue(FlowItemsSourceProperty, value);
        }

        public int FlowColumnCount
        {
            get => (int)GetValue(FlowColumnCountProperty);
            set => SetValue(FlowColumnCountProperty, value);
        }

        public DataTemplate FlowColumnTemplate
        {
            get => (DataTemplate)GetValue(FlowColumnTemplateProperty);
            set => SetValue(FlowColumnTemplateProperty, value);
        }

        /// <summary>
        /// Only this event reports a tap in this stub. The library also sets FlowLastTappedItem and
        /// runs FlowItemTappedCommand.
        /// </summary>
        public event EventHandler<ItemTappedEventArgs> FlowItemTapped;

        /// <summary>Raises FlowItemTapped for an item, as a tap on its view does (stubs/Phone may call it).</summary>
        public void SendFlowItemTapped(object item)
        {
            var row = (ItemsSource as IEnumerable<IList<object>>)?.FirstOrDefault(r => r.Contains(item));
            FlowItemTapped?.Invoke(this, new ItemTappedEventArgs(row, item));
        }

        static void ItemsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var list = (FlowListView)bindable;
            if (oldValue is INotifyCollectionChanged oldItems) oldItems.CollectionChanged -= list.OnItemsCollectionChanged;
            if (newValue is INotifyCollectionChanged newItems) newItems.CollectionChanged += list.OnItemsCollectionChanged;
            list.Rebuild();
        }

        void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();

        /// <summary>Groups the items into rows of FlowColumnCount for the ListView.</summary>
        void Rebuild()
        {
            var columns = Math.Max(1, FlowColumnCount);
            var rows = new List<IList<object>>();
            if (FlowItemsSource != null)
                foreach (var item in FlowItemsSource)
                {
                    if (rows.Count == 0 || rows[rows.Count - 1].Count == columns) rows.Add(new List<object>());
                    rows[rows.Count - 1].Add(item);
                }
            ItemsSource = rows;
        }

        /// <summary>One row: a grid of FlowColumnCount cells, each the column template bound to its item.</summary>
        sealed class FlowRowCell : ViewCell
        {
            readonly FlowListView owner;

            public FlowRowCell(FlowListView owner) { this.owner = owner; }

            protected override void OnBindingContextChanged()
            {
                base.OnBindingContextChanged();
                var grid = new Grid { ColumnSpacing = 0 };
                var columns = Math.Max(1, owner.FlowColumnCount);
                for (var i = 0; i < columns; i++) grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                if (BindingContext is IList<object> items)
                    for (var i = 0; i < items.Count; i++)
                    {
                        var item = items[i];
                        var template = owner.FlowColumnTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, owner) : owner.FlowColumnTemplate;
                        var content = template?.CreateContent();
                        var view = content as View ?? (content as ViewCell)?.View ?? new ContentView();
                        view.BindingContext = item;
                        var tap = new TapGestureRecognizer();
                        tap.Tapped += (s, e) => owner.FlowItemTapped?.Invoke(owner, new ItemTappedEventArgs(items, item));
                        view.GestureRecognizers.Add(tap);
                        grid.Children.Add(view, i, 0);
                    }
                View = grid;
            }
        }
    }
}
