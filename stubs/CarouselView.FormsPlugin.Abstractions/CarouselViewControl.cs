// Stand-in for CarouselView.FormsPlugin's CarouselViewControl: shows the item of ItemsSource at Position
// (the items are views, as the app gives them); a swipe on a phone changes Position.
using System.Collections;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    public enum CarouselViewOrientation { Horizontal }

    public class CarouselViewControl : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(CarouselViewControl), null, propertyChanged: Show);
        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselViewControl), 0, BindingMode.TwoWay, propertyChanged: Show);
        /// <summary>
        /// Only stored; the plugin draws indicator dots when this is true.
        /// </summary>
        public static readonly BindableProperty ShowIndicatorsProperty =
            BindableProperty.Create(nameof(ShowIndicators), typeof(bool), typeof(CarouselViewControl), false);
        public static readonly BindableProperty OrientationProperty =
            BindableProperty.Create(nameof(Orientation), typeof(CarouselViewOrientation), typeof(CarouselViewControl), CarouselViewOrientation.Horizontal);

        public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public int Position { get => (int)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public bool ShowIndicators { get => (bool)GetValue(ShowIndicatorsProperty); set => SetValue(ShowIndicatorsProperty, value); }
        public CarouselViewOrientation Orientation { get => (CarouselViewOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }

        static void Show(BindableObject bindable, object oldValue, object newValue)
        {
            var carousel = (CarouselViewControl)bindable;
            var items = carousel.ItemsSource;
            var position = carousel.Position;
            // A non-View item or an out-of-range Position leaves the view empty here; the plugin
            // builds data items through its ItemTemplate.
            carousel.Content = items != null && position >= 0 && position < items.Count ? items[position] as View : null;
        }
    }
}
