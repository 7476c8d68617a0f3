/*
 * Dashboard card that shows a FontAwesome icon and a label, and pushes the page given at
 * construction when the card is clicked.
 */
using Acr.UserDialogs;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraroVio.UI
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardMenuItem : ContentView
    {
        YsPage pagina;

        public RalviLor botao1 { get { return btnCard; } }
        public RalviLor botao2 { get { return btnCard2; } }

        public DashboardMenuItem(string nome, string icone, YsPage pagina)
		{
			InitializeComponent();

            this.pagina = pagina;

            // Reflection looks up a public FontAwesome field named by icone and reads it as
            // static. An unknown name gives null, so the card is left without an image.
            object iconValue = typeof(FontAwesome).GetField(icone)?.GetValue(null);
            if (iconValue != null)
            {
                btnCard.ImageSource = FontAwesome.Get(iconValue.ToString(), Color.Black, 32d);
            }
            btnCard2.Text = nome;
		}

        private async void btnCard_Clicked(object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(pagina);
        }
    }
}
