/*
 * Builds a reports menu page: the constructor gives five image controls black font icons of size
 * 25, and click handlers open report pages. Each handler that opens a page shows a loading dialog,
 * waits briefly, creates the target page and pushes it. The dialog stays up until the push
 * finishes and closes when the using block ends.
 */
using Acr.UserDialogs;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.UI;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Relatorios : YsPage
    {
        public Relatorios()
        {
            // InitializeComponent must run first, since it creates the image controls that the
            // following lines assign.
            InitializeComponent();
            Title = "Relatórios";
            ImgProdutos.Source = FontAwesome.Get("\uF49D", Color.Black, 25);
            ImgClientes.Source = FontAwesome.Get("\uF007", Color.Black, 25);
            ImgComissao.Source = FontAwesome.Get("\uF4C0", Color.Black, 25);
            ImgIndustrias.Source = FontAwesome.Get("\uF3B3", Color.Black, 25);
            ImgVendedores.Source = FontAwesome.Get("\uF2B5", Color.Black, 25);
        }

        private async void RalviLor_Clicked(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("Aguarde...", null, null, true))
            {
                await Task.Delay(300);
            }
        }

        private async void RelatorioVisita(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("Aguarde...", null, null, true))
            {
                // Awaiting the delay hands control back to the UI thread, so the loading dialog
                // can appear before the page is constructed.
                await Task.Delay(300);

                var pagina = new ModuloRelatorio.VisitaVendedorMapa();

                // The other handlers push their pages modally; this one puts its page on the
                // navigation stack instead.
                await Navigation.PushAsync(pagina);
            }
            
        }

        private async void Aniversarios(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("Aguarde...", null, null, true))
            {
                await Task.Delay(10);
                var pagina = new ModuloRelatorio.Aniversariante();

                await Navigation.PushModalAsync(pagina);
            }
        }

        private async void MinhasVendas(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("Aguarde...", null, null, true))
            {
                await Task.Delay(10);
                // Here MinhasVendas names the page type, not this handler method, because new
                // needs a type.
                var pagina = new MinhasVendas();

                await Navigation.PushModalAsync(pagina);
            }
        }

        private async void VendedoresRegiao(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("Aguarde...", null, null, true))
            {
                await Task.Delay(10);
                var pagina = new ModuloRelatorio.VendasRegiao();

                await Navigation.PushModalAsync(pagina);
            }
        }
    }
}
