// Stand-in for Sharpnado's RenderedViews.HorizontalListView: a horizontal scroll of ItemTemplate views,
// one per item of ItemsSource, each ItemWidth x ItemHeight, ItemSpacing apart.
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Sharpnado.Presentation.Forms.RenderedViews
{
    public class HorizontalListView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(HorizontalListView), null, propertyChanged: ItemsChanged);
        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(HorizontalListView), null, propertyChanged: Changed);
        public static readonly BindableProperty ItemWidthProperty =
            BindableProperty.Create(nameof(ItemWidth), typeof(int), typeof(HorizontalListView), 100, propertyChanged: Changed);
        public static readonly BindableProperty ItemHeightProperty =
            BindableProperty.Create(nameof(ItemHeight), typeof(int), typeof(HorizontalListView), 100, propertyChanged: Changed);
        public static readonly BindableProperty ItemSpacingProperty =
            BindableProperty.Create(nameof(ItemSpacing), typeof(int), typeof(HorizontalListView), 0, propertyChanged: Changed);

        readonly StackLayout items = new StackLayout { Orientation = StackOrientation.Horizontal };

        public HorizontalListView()
        {
            Content = new ScrollView { Orientation = ScrollOrientation.Horizontal, Content = items };
        }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public int ItemWidth { get => (int)GetValue(ItemWidthProperty); set => SetValue(ItemWidthProperty, value); }
        public int ItemHeight { get => (int)GetValue(ItemHeightProperty); set => SetValue(ItemHeightProperty, value); }
        public int ItemSpacing { get => (int)GetValue(ItemSpacingProperty); set => SetValue(ItemSpacingProperty, value); }

        static void Changed(BindableObject bindable, object oldValue, object newValue) => ((HorizontalListView)bindable).Rebuild();

        static void ItemsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var list = (HorizontalListView)bindable;
            if (oldValue is INotifyCollectionChanged oldItems) oldItems.CollectionChanged -= list.OnCollectionChanged;
            if (newValue is INotifyCollectionChanged newItems) newItems.CollectionChanged += list.OnCollectionChanged;
            list.Rebuild();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();

        /// <summary>
        /// Any change to a property or to the collection clears and recreates every item view.
        /// Sharpnado's control instead renders through native collection views that recycle their
        /// cells.
        /// </summary>
        void Rebuild()
        {
            items.Children.Clear();
            items.Spacing = ItemSpacing;
            if (ItemsSource == null || ItemTemplate == null)
                return;
            foreach (var item in ItemsSource)
            {
                var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
                var content = template.CreateContent();
                var view = content as View ?? (content as ViewCell)?.View;
                if (view == null)
                    continue;
                view.BindingContext = item;
                view.WidthRequest = ItemWidth;
                view.HeightRequest = ItemHeight;
                items.Children.Add(view);
            }
        }
    }
}
