/*
 * Sort-order toggle button whose clicks step State through the three GridPageOrdemTipo values,
 * starting from INH. State is a two-way bindable property, so a bound page can both read and set
 * the order. Its change callback sets the background color and a separate icon for each state.
 */
using Xamarin.Forms;

namespace DraroVio.UI
{
    public class YsOrderButton : RalviLor
    {
        public YsOrderButton():base()
        {
            CornerRadius = 5;

            // On iOS the button starts with CorSecundaria, and the change callback replaces that
            // color only once State first moves away from its INH default.
            if(Device.RuntimePlatform == "iOS")
            {
                this.BackgroundColor = (Color)Application.Current.Resources["CorSecundaria"];
            }

            // Cycles ASC to DESC, DESC to INH and INH to ASC; because the default is INH, the
            // first click sorts ascending.
            this.Clicked += (sender, e) =>
           {
               if (State == GridPageOrdemTipo.ASC)
                   State = GridPageOrdemTipo.DESC;
               else
                   if (State == GridPageOrdemTipo.DESC)
                   State = GridPageOrdemTipo.INH;
               else
                   if (State == GridPageOrdemTipo.INH)
                   State = GridPageOrdemTipo.ASC;
           };

            
        }
        public static readonly BindableProperty StateProperty =
          BindableProperty.Create(propertyName: "State",
                                   returnType: typeof(GridPageOrdemTipo),
                                   declaringType: typeof(YsOrderButton),
                                   defaultValue: GridPageOrdemTipo.INH,
                                   defaultBindingMode: BindingMode.TwoWay,
                                   propertyChanged: OnStateChanged);

        public GridPageOrdemTipo State
        {
            get { return (GridPageOrdemTipo)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        static void OnStateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var btn = bindable as YsOrderButton;
            if (btn == null)
                return;

            btn.State = (GridPageOrdemTipo)newValue;

            // ASC and DESC share the CorPrimaria background and differ only by icon, and any other
            // value, including INH, uses the Disabled color.
            if ((GridPageOrdemTipo)newValue == GridPageOrdemTipo.ASC)
            {
                btn.BackgroundColor = (Color)Application.Current.Resources["CorPrimaria"];
                btn.ImageSource = FontAwesome.Get("\uf15d");
            }
            else
                if ((GridPageOrdemTipo)newValue == GridPageOrdemTipo.DESC)
            {
                btn.BackgroundColor = (Color)Application.Current.Resources["CorPrimaria"];
                btn.ImageSource = FontAwesome.Get("\uf15e");
            }
            else
            {
                btn.BackgroundColor = (Color)Application.Current.Resources["Disabled"];
                btn.ImageSource = FontAwesome.Get("\uf011");
            }
                



        }
    }
}
