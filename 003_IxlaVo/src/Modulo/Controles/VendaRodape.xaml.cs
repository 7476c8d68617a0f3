/*
 * Footer for the sale page whose charge button runs Cobrar on the page's Resumo, with custom
 * padding and a fixed button width on iOS.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxlaVo.Modulo.Controles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VendaRodape : ContentView
    {
        /// <summary>
        /// The host must set this before the button is tapped, because the click handler
        /// dereferences it.
        /// </summary>
        public VendaNova Pagina { get; set; }

        public VendaRodape()
        {
            InitializeComponent();
            if (Device.RuntimePlatform == "iOS")
            {
                FLRodape.Padding = new Thickness(10, 5, 0, 5);
                btnCobrar.WidthRequest = 170;
            }
        }

        private async void BtnCobrar_Clicked(object sender, EventArgs e)
        {
            await Pagina.Resumo.Cobrar();
        }
    }
}
