// Stand-in for Syncfusion.XForms.Buttons (SfCheckBox, SfRadioButton, SfRadioGroup): a ContentView
// holding a Xamarin.Forms CheckBox and a label. IsChecked follows the box (or a tap on the label) and
// StateChanged is raised whenever IsChecked changes; a radio group keeps one button checked.
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class StateChangedEventArgs : EventArgs { }

    public class SfCheckBox : ContentView
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool?), typeof(SfCheckBox), false,
            BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfCheckBox)b).OnIsCheckedChanged());
        public static readonly BindableProperty TextProperty = Prop<string>(nameof(Text));
        public static readonly BindableProperty FontSizeProperty = Prop<double>(nameof(FontSize), 14d);
        public static readonly BindableProperty CheckedColorProperty = Prop<Color>(nameof(CheckedColor), Color.Default);
        public static readonly BindableProperty UncheckedColorProperty = Prop<Color>(nameof(UncheckedColor), Color.Default);
        /// <summary>
        /// CornerRadius and BorderWidth are stored but never applied to the box in this stub,
        /// unlike Syncfusion's SfCheckBox, which draws its box with them.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty = Prop<double>(nameof(CornerRadius));
        public static readonly BindableProperty BorderWidthProperty = Prop<double>(nameof(BorderWidth));

        public event EventHandler<StateChangedEventArgs> StateChanged;

        readonly CheckBox box = new CheckBox();
        readonly Label label = new Label { VerticalOptions = LayoutOptions.Center };
        bool syncing;

        public SfCheckBox()
        {
            box.CheckedChanged += (s, e) => { if (!syncing) IsChecked = e.Value; };
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => IsChecked = IsChecked != true;
            label.GestureRecognizers.Add(tap);
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { box, label } };
            Refresh();
        }

        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public Color CheckedColor { get => (Color)GetValue(CheckedColorProperty); set => SetValue(CheckedColorProperty, value); }
        public Color UncheckedColor { get => (Color)GetValue(UncheckedColorProperty); set => SetValue(UncheckedColorProperty, value); }
        public double CornerRadius { get => (double)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }

        static BindableProperty Prop<T>(string name, T defaultValue = default) =>
            BindableProperty.Create(name, typeof(T), typeof(SfCheckBox), defaultValue, propertyChanged: (b, o, n) => ((SfCheckBox)b).Refresh());

        void Refresh()
        {
            syncing = true;
            box.IsChecked = IsChecked == true;
            syncing = false;
            // A null IsChecked shows as an unchecked box in this stub, whereas Syncfusion's
            // SfCheckBox with IsThreeState shows it as an indeterminate mark.
            box.Color = IsChecked == true ? CheckedColor : UncheckedColor;
            label.Text = Text;
            if (IsSet(FontSizeProperty))
                label.FontSize = FontSize;
        }

        void OnIsCheckedChanged()
        {
            Refresh();
            StateChanged?.Invoke(this, new StateChangedEventArgs());
        }
    }

    /// <summary>
    /// The radio button is drawn as a check box in this stub, unlike Syncfusion's SfRadioButton,
    /// which draws a round radio mark.
    /// </summary>
    public class SfRadioButton : SfCheckBox { }

    public class SfRadioGroup : StackLayout
    {
        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            if (child is SfRadioButton radio)
                radio.StateChanged += (s, e) =>
                {
                    if (radio.IsChecked != true)
                        return;
                    foreach (var other in Children)
                        if (other != radio && other is SfRadioButton r && r.IsChecked == true)
                            r.IsChecked = false;
                };
        }
    }
}
