// Stand-in for Forms9Patch.Button: a Xamarin.Forms Button (whose BorderRadius sets the corner radius) with the
// outline radius it draws on a phone.
namespace Forms9Patch
{
    public class Button : Xamarin.Forms.Button
    {
        public static readonly Xamarin.Forms.BindableProperty OutlineRadiusProperty =
            Xamarin.Forms.BindableProperty.Create(nameof(OutlineRadius), typeof(float), typeof(Button), 0f);

        public float OutlineRadius { get => (float)GetValue(OutlineRadiusProperty); set => SetValue(OutlineRadiusProperty, value); }
    }
}
