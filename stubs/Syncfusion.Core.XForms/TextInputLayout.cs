// Stand-in for Syncfusion.XForms.TextInputLayout.SfTextInputLayout: a plain ContentView that lays out
// a hint label, the leading view, the input view, the trailing view and a helper text.
using Xamarin.Forms;

namespace Syncfusion.XForms.TextInputLayout
{
    public enum ContainerType { Filled, Outlined, None }

    public enum ViewPosition { Inside, Outside }

    [ContentProperty(nameof(InputView))]
    public class SfTextInputLayout : ContentView
    {
        public static readonly BindableProperty InputViewProperty = Prop<View>(nameof(InputView));
        public static readonly BindableProperty LeadingViewProperty = Prop<View>(nameof(LeadingView));
        public static readonly BindableProperty TrailingViewProperty = Prop<View>(nameof(TrailingView));
        public static readonly BindableProperty HintProperty = Prop<string>(nameof(Hint));
        public static readonly BindableProperty HelperTextProperty = Prop<string>(nameof(HelperText));
        public static readonly BindableProperty LeadingViewPositionProperty = Prop<ViewPosition>(nameof(LeadingViewPosition));
        public static readonly BindableProperty ContainerTypeProperty = Prop<ContainerType>(nameof(ContainerType));
        public static readonly BindableProperty ContainerBackgroundColorProperty = Prop<Color>(nameof(ContainerBackgroundColor), Color.Default);
        public static readonly BindableProperty EnablePasswordVisibilityToggleProperty = Prop<bool>(nameof(EnablePasswordVisibilityToggle));

        readonly Label hint = new Label();
        readonly Label helper = new Label { IsVisible = false };
        readonly StackLayout row = new StackLayout { Orientation = StackOrientation.Horizontal };

        public SfTextInputLayout()
        {
            Content = new StackLayout { Spacing = 0, Children = { hint, row, helper } };
        }

        public View InputView { get => (View)GetValue(InputViewProperty); set => SetValue(InputViewProperty, value); }
        public View LeadingView { get => (View)GetValue(LeadingViewProperty); set => SetValue(LeadingViewProperty, value); }
        public View TrailingView { get => (View)GetValue(TrailingViewProperty); set => SetValue(TrailingViewProperty, value); }
        public string Hint { get => (string)GetValue(HintProperty); set => SetValue(HintProperty, value); }
        public string HelperText { get => (string)GetValue(HelperTextProperty); set => SetValue(HelperTextProperty, value); }
        public ViewPosition LeadingViewPosition { get => (ViewPosition)GetValue(LeadingViewPositionProperty); set => SetValue(LeadingViewPositionProperty, value); }
        public ContainerType ContainerType { get => (ContainerType)GetValue(ContainerTypeProperty); set => SetValue(ContainerTypeProperty, value); }
        public Color ContainerBackgroundColor { get => (Color)GetValue(ContainerBackgroundColorProperty); set => SetValue(ContainerBackgroundColorProperty, value); }
        public bool EnablePasswordVisibilityToggle { get => (bool)GetValue(EnablePasswordVisibilityToggleProperty); set => SetValue(EnablePasswordVisibilityToggleProperty, value); }

        static BindableProperty Prop<T>(string name, T defaultValue = default) =>
            BindableProperty.Create(name, typeof(T), typeof(SfTextInputLayout), defaultValue,
                propertyChanged: (b, o, n) => ((SfTextInputLayout)b).Refresh());

        /// <summary>
        /// Refresh rebuilds the layout after any property change, but it reads only the hint, the
        /// helper text, the background colour and the three views. ContainerType,
        /// LeadingViewPosition and EnablePasswordVisibilityToggle are stored but change nothing on
        /// screen. Syncfusion's control, by contrast, draws a filled or outlined container, places
        /// the leading view inside or outside it, and shows a password toggle icon.
        /// </summary>
        void Refresh()
        {
            hint.Text = Hint;
            helper.Text = HelperText;
            helper.IsVisible = !string.IsNullOrEmpty(HelperText);
            row.BackgroundColor = ContainerBackgroundColor;
            row.Children.Clear();
            foreach (var v in new[] { LeadingView, InputView, TrailingView })
                if (v != null)
                    row.Children.Add(v);
        }
    }
}
