// Stand-in for Microcharts' charts and Entry: each chart keeps its entries and background colour
// (the app sets them; ChartView in Microcharts.Forms shows the chart).
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;

namespace Microcharts
{
    public class Entry
    {
        public Entry(float value) { Value = value; }
        public float Value { get; }
        public string Label { get; set; }
        public string ValueLabel { get; set; }
        public SKColor Color { get; set; } = SKColors.Black;
        public SKColor TextColor { get; set; } = SKColors.Gray;
    }

    public abstract class Chart
    {
        IEnumerable<Entry> entries = Enumerable.Empty<Entry>();

        public IEnumerable<Entry> Entries { get => entries; set => entries = value ?? Enumerable.Empty<Entry>(); }
        public SKColor BackgroundColor { get; set; } = SKColors.White;
    }

    public class BarChart : Chart { }
    public class LineChart : Chart { }
    public class DonutChart : Chart { }
    public class PointChart : Chart { }
    public class RadarChart : Chart { }
    public class RadialGaugeChart : Chart { }
}
