// Stand-in for Xamarin.RangeSlider.Forms.RangeSlider: a plain view holding the range and the two thumbs'
// values (the user drags the thumbs on a phone; stubs/Phone sets LowerValue/UpperValue).
using Xamarin.Forms;

namespace Xamarin.RangeSlider.Forms
{
    /// <summary>
    /// This is a plain View with no renderer in this stub, so these values only sit in bindable
    /// properties. Nothing draws the thumbs or their text, as the real control does on a phone.
    /// </summary>
    public class RangeSlider : View
    {
        public static readonly BindableProperty MinimumValueProperty = Create(nameof(MinimumValue), typeof(float), 0f);
        public static readonly BindableProperty MaximumValueProperty = Create(nameof(MaximumValue), typeof(float), 0f);
        public static readonly BindableProperty LowerValueProperty = Create(nameof(LowerValue), typeof(float), 0f, BindingMode.TwoWay);
        public static readonly BindableProperty UpperValueProperty = Create(nameof(UpperValue), typeof(float), 0f, BindingMode.TwoWay);
        public static readonly BindableProperty TextFormatProperty = Create(nameof(TextFormat), typeof(string), null);
        public static readonly BindableProperty StepValueContinuouslyProperty = Create(nameof(StepValueContinuously), typeof(bool), false);
        public static readonly BindableProperty ShowTextAboveThumbsProperty = Create(nameof(ShowTextAboveThumbs), typeof(bool), false);
        public static readonly BindableProperty TextColorProperty = Create(nameof(TextColor), typeof(Color), Color.Default);
        public static readonly BindableProperty TextSizeProperty = Create(nameof(TextSize), typeof(double), 10.0);

        static BindableProperty Create(string name, System.Type type, object defaultValue, BindingMode mode = BindingMode.OneWay) =>
            BindableProperty.Create(name, type, typeof(RangeSlider), defaultValue, mode);

        public float MinimumValue { get => (float)GetValue(MinimumValueProperty); set => SetValue(MinimumValueProperty, value); }
        public float MaximumValue { get => (float)GetValue(MaximumValueProperty); set => SetValue(MaximumValueProperty, value); }
        public float LowerValue { get => (float)GetValue(LowerValueProperty); set => SetValue(LowerValueProperty, value); }
        public float UpperValue { get => (float)GetValue(UpperValueProperty); set => SetValue(UpperValueProperty, value); }
        /// <summary>How the thumbs' values are shown, e.g. "R$ 0".</summary>
        public string TextFormat { get => (string)GetValue(TextFormatProperty); set => SetValue(TextFormatProperty, value); }
        public bool StepValueContinuously { get => (bool)GetValue(StepValueContinuouslyProperty); set => SetValue(StepValueContinuouslyProperty, value); }
        public bool ShowTextAboveThumbs { get => (bool)GetValue(ShowTextAboveThumbsProperty); set => SetValue(ShowTextAboveThumbsProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double TextSize { get => (double)GetValue(TextSizeProperty); set => SetValue(TextSizeProperty, value); }
    }
}
