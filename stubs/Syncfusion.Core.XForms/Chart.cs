// Stand-in for Syncfusion.SfChart.XForms: SfChart is a ContentView that keeps its title, axes, legend,
// behaviours and series; each series keeps its ItemsSource (bindable, taking the chart's binding
// context) and X/Y binding paths. The chart shows its title and, per series, one "x: y" label per point.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public enum ChartColorPalette { Metro, Natural, Pastel, None }
    public enum ChartLegendOverflowMode { Scroll, Wrap }
    public enum CircularSeriesDataMarkerPosition { Inside, Outside, OutsideExtended }
    public enum ConnectorLinePosition { Center, Auto }
    public enum ConnectorLineType { Curve, Line, StraightLine }
    public enum DataMarkerLabelPosition { Auto, Inner, Center, Outer }
    public enum EdgeLabelsDrawingMode { Center, Fit, Hide, Shift }
    public enum LabelContent { YValue, Percentage }
    public enum LabelPlacement { OnTicks, BetweenTicks }
    public enum LegendPlacement { Top, Bottom, Left, Right }
    public enum PolarRadarSeriesDrawType { Area, Line }
    public enum ZoomMode { X, Y, XY }

    public class ChartTitle : BindableObject
    {
        public string Text { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public FontAttributes FontAttributes { get; set; }
    }

    public class ChartAxisTitle : BindableObject
    {
        public static readonly BindableProperty FontProperty = BindableProperty.Create("Font", typeof(Font), typeof(ChartAxisTitle), default(Font));
        public static readonly BindableProperty MarginProperty = BindableProperty.Create("Margin", typeof(Thickness), typeof(ChartAxisTitle), default(Thickness));
        public string Text { get; set; }
    }

    public abstract class ChartAxis : BindableObject
    {
        public ChartAxisTitle Title { get; set; } = new ChartAxisTitle();
        public bool IsVisible { get; set; } = true;
        public bool ShowMajorGridLines { get; set; } = true;
    }

    public class CategoryAxis : ChartAxis
    {
        public EdgeLabelsDrawingMode EdgeLabelsDrawingMode { get; set; }
        public LabelPlacement LabelPlacement { get; set; }
    }

    public class NumericalAxis : ChartAxis
    {
        public bool ShowMinorGridLines { get; set; }
    }

    public class ChartLegend : BindableObject
    {
        public LegendPlacement DockPosition { get; set; }
        public double IconHeight { get; set; }
        public double IconWidth { get; set; }
        public ChartLegendOverflowMode OverflowMode { get; set; }
        public bool ToggleSeriesVisibility { get; set; }
    }

    public class ChartLegendItem
    {
        public object DataPoint { get; internal set; }
    }

    public class ChartColorModel : BindableObject
    {
        public ChartColorPalette Palette { get; set; }
    }

    public class ChartLabelStyle : BindableObject
    {
        public static readonly BindableProperty FontProperty = BindableProperty.Create("Font", typeof(Font), typeof(ChartLabelStyle), default(Font));
    }

    public class DataMarkerLabelStyle : ChartLabelStyle
    {
        public DataMarkerLabelPosition LabelPosition { get; set; }
    }

    public class ChartDataMarker : BindableObject
    {
        public LabelContent LabelContent { get; set; }
        public DataMarkerLabelStyle LabelStyle { get; set; }
        public bool ShowLabel { get; set; } = true;
    }

    public abstract class ChartBehavior : BindableObject { }
    public class ChartTooltipBehavior : ChartBehavior { }
    public class ChartZoomPanBehavior : ChartBehavior
    {
        public ZoomMode ZoomMode { get; set; }
    }

    public abstract class ChartSeries : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ChartSeries), null,
            propertyChanged: (b, o, n) => ((ChartSeries)b).ItemsSourceChanged(o, n));

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public string XBindingPath { get; set; }
        public string YBindingPath { get; set; }
        public string Label { get; set; }
        public ChartDataMarker DataMarker { get; set; }
        /// <summary>
        /// EnableTooltip, EnableAnimation, DataMarker and ColorModel are kept but never read in
        /// this stub, unlike Syncfusion's series, which use them for tooltips, animation, data
        /// labels and colours.
        /// </summary>
        public bool EnableTooltip { get; set; }
        public bool EnableAnimation { get; set; }
        public ChartColorModel ColorModel { get; set; }

        internal event EventHandler PointsChanged;

        void ItemsSourceChanged(object oldValue, object newValue)
        {
            if (oldValue is INotifyCollectionChanged o)
                o.CollectionChanged -= OnPointsChanged;
            if (newValue is INotifyCollectionChanged n)
                n.CollectionChanged += OnPointsChanged;
            OnPointsChanged(this, null);
        }

        void OnPointsChanged(object sender, NotifyCollectionChangedEventArgs e) => PointsChanged?.Invoke(this, EventArgs.Empty);

        internal static object Read(object item, string path) =>
            item == null || string.IsNullOrEmpty(path) ? null : item.GetType().GetProperty(path)?.GetValue(item);
    }

    public class ColumnSeries : ChartSeries { }
    public class LineSeries : ChartSeries { }
    public class AreaSeries : ChartSeries { }
    public class SplineSeries : ChartSeries { }
    public class StepLineSeries : ChartSeries { }
    public class PyramidSeries : ChartSeries { }
    public class FunnelSeries : ChartSeries { }

    public class RadarSeries : ChartSeries
    {
        public PolarRadarSeriesDrawType DrawType { get; set; }
    }

    public class PieSeries : ChartSeries
    {
        public ConnectorLinePosition ConnectorLinePosition { get; set; }
        public ConnectorLineType ConnectorLineType { get; set; }
        public CircularSeriesDataMarkerPosition DataMarkerPosition { get; set; }
        public bool ExplodeAll { get; set; }
        public bool ExplodeOnTouch { get; set; }
    }

    public class DoughnutSeries : PieSeries { }

    public class SfChart : ContentView
    {
        readonly StackLayout layout = new StackLayout();

        public SfChart()
        {
            Series.CollectionChanged += (s, e) =>
            {
                foreach (var series in Series)
                {
                    SetInheritedBindingContext(series, BindingContext);
                    series.PointsChanged -= Redraw;
                    series.PointsChanged += Redraw;
                }
                Redraw(this, EventArgs.Empty);
            };
            Content = layout;
        }

        public ChartTitle Title { get; set; } = new ChartTitle();
        /// <summary>
        /// The legend and both axes are stored but never read in this stub, unlike Syncfusion's
        /// SfChart, which draws them.
        /// </summary>
        public ChartLegend Legend { get; set; }
        public ChartAxis PrimaryAxis { get; set; }
        public ChartAxis SecondaryAxis { get; set; }
        public ObservableCollection<ChartSeries> Series { get; } = new ObservableCollection<ChartSeries>();
        /// <summary>
        /// Behaviours added here have no effect in this stub, unlike Syncfusion's SfChart, where
        /// tooltip and zoom-pan behaviours add tooltips and zooming.
        /// </summary>
        public ObservableCollection<ChartBehavior> ChartBehaviors { get; } = new ObservableCollection<ChartBehavior>();

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var series in Series)
                SetInheritedBindingContext(series, BindingContext);
        }

        /// <summary>
        /// Each point becomes a text label in this stub, whereas Syncfusion's SfChart plots the
        /// series as shapes against its axes.
        /// </summary>
        void Redraw(object sender, EventArgs e)
        {
            layout.Children.Clear();
            layout.Children.Add(new Label { Text = Title?.Text });
            foreach (var series in Series)
            {
                if (series.ItemsSource == null)
                    continue;
                foreach (var point in series.ItemsSource)
                    layout.Children.Add(new Label { Text = $"{ChartSeries.Read(point, series.XBindingPath)}: {ChartSeries.Read(point, series.YBindingPath)}" });
            }
        }
    }
}
