// Stand-in for ProgressRingControl.Forms.Plugin.ProgressRing: a ProgressBar (Progress, ProgressTo) with the
// ring's colours and thickness, which only a phone draws.
using Xamarin.Forms;

namespace ProgressRingControl.Forms.Plugin
{
    public class ProgressRing : ProgressBar
    {
        public static readonly BindableProperty RingBaseColorProperty =
            BindableProperty.Create(nameof(RingBaseColor), typeof(Color), typeof(ProgressRing), Color.Gray);
        public static readonly BindableProperty RingProgressColorProperty =
            BindableProperty.Create(nameof(RingProgressColor), typeof(Color), typeof(ProgressRing), Color.Accent);
        public static readonly BindableProperty RingThicknessProperty =
            BindableProperty.Create(nameof(RingThickness), typeof(double), typeof(ProgressRing), 5.0);

        public Color RingBaseColor { get => (Color)GetValue(RingBaseColorProperty); set => SetValue(RingBaseColorProperty, value); }
        public Color RingProgressColor { get => (Color)GetValue(RingProgressColorProperty); set => SetValue(RingProgressColorProperty, value); }
        public double RingThickness { get => (double)GetValue(RingThicknessProperty); set => SetValue(RingThicknessProperty, value); }
    }
}
