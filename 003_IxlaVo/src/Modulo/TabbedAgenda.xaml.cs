/*
 * Tabbed page that builds its XAML behind a black-masked loading dialog, adds a primary toolbar
 * button that closes it by popping the modal navigation stack, and uses FirstOpen to record
 * whether it has disappeared since construction.
 */
using Acr.UserDialogs;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.UI;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TabbedAgenda : TabbedPage
    {
        public static ImageSource Icone1 => FontAwesome.Get("\uF073");
        public static ImageSource Icone2 => FontAwesome.Get("\uF783");

        /// <summary>
        /// True from construction until the first OnDisappearing, then false; nothing here sets it
        /// true again.
        /// </summary>
        public bool FirstOpen
        {
            get;
            set;
        }

        public TabbedAgenda()
        {
            // Disposing the using block closes the loading dialog when setup ends, even if
            // InitializeComponent throws.
            using (UserDialogs.Instance.Loading("Carregando", maskType: MaskType.Black))
            {
                InitializeComponent();

                ToolbarItem tbiVoltar = new ToolbarItem
                {
                    Order = ToolbarItemOrder.Primary,
                    Priority = 1,
                    Text = "Voltar",
                    IconImageSource = FontAwesome.Get("\uF00D", Color.White)
                };
                tbiVoltar.Clicked += tbiVoltar_Clicked;
                 this.ToolbarItems.Add(tbiVoltar);

                FirstOpen = true;
            }
        }
        protected override void OnDisappearing()
        {
            FirstOpen = false;
            base.OnDisappearing();
        }

        private async void tbiVoltar_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
