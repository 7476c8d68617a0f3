// Stand-in for Syncfusion.SfCarousel.XForms: SfCarousel is a ContentView that shows the ItemContent of
// each SfCarouselItem in ItemsSource side by side in a horizontal scroll view, following changes of
// the collection.
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Syncfusion.SfCarousel.XForms
{
    public class SfCarouselItem : BindableObject
    {
        public View ItemContent { get; set; }
    }

    public class SfCarousel : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfCarousel), null,
            propertyChanged: (b, o, n) => ((SfCarousel)b).ItemsSourceChanged(o, n));

        readonly StackLayout strip = new StackLayout { Orientation = StackOrientation.Horizontal };

        public SfCarousel()
        {
            Content = new ScrollView { Orientation = ScrollOrientation.Horizontal, Content = strip };
        }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public double ItemHeight { get; set; }
        public double ItemWidth { get; set; }

        void ItemsSourceChanged(object oldValue, object newValue)
        {
            if (oldValue is INotifyCollectionChanged o)
                o.CollectionChanged -= Redraw;
            if (newValue is INotifyCollectionChanged n)
                n.CollectionChanged += Redraw;
            Redraw(this, null);
        }

        void Redraw(object sender, NotifyCollectionChangedEventArgs e)
        {
            strip.Children.Clear();
            if (ItemsSource == null)
                return;
            // Only SfCarouselItem entries with ItemContent are shown in this stub, unlike
            // Syncfusion's carousel, which can also build items from an ItemTemplate and lays them
            // out with its own view modes.
            foreach (var item in ItemsSource)
                if (item is SfCarouselItem c && c.ItemContent != null)
                {
                    c.ItemContent.WidthRequest = ItemWidth;
                    c.ItemContent.HeightRequest = ItemHeight;
                    strip.Children.Add(c.ItemContent);
                }
        }
    }
}
