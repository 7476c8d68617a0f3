// XAML Page
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxlaVo.Modulo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MotivoVendaPopUp : Rg.Plugins.Popup.Pages.PopupPage
	{
        public string MotivoNVenda { get; set; }
        public int VisitaId { get; set; }
        private ClienteCheck PageCliente { get; set; }
        private Classes.Cliente Cliente { get; set; }

        public MotivoVendaPopUp (int visitaId, Classes.Cliente cliente, ClienteCheck pageCliente)
		{
			// InitializeComponent must run first, since the following lines read the Resposta
			// control it creates.
			InitializeComponent ();
            VisitaId = visitaId;
            Cliente = cliente;
            MotivoNVenda = Resposta.Text;
            PageCliente = pageCliente;

        }

        /// <summary>
        /// Runs whenever the popup leaves the screen, whether it was saved or dismissed, and checks
        /// out the visit with whatever text Resposta holds at that moment; without a Cliente
        /// nothing is sent.
        /// </summary>
        protected override void OnDisappearing()
        {
            if (Cliente != null)
            {
            var crm = new Classes.CRM {clie = Cliente};

                crm.VisitaCheckout(crm.clie.Id, Resposta.Text);
            }
        }
        /// <summary>
        /// Stores the typed reason on the visita row matching VisitaId, then passes it back to the
        /// calling page before closing.
        /// </summary>
        private async void Salvar(object sender, EventArgs e)
        {
            MotivoNVenda = Resposta.Text;
            DraroVio.Dados.SQLite.Data data = new DraroVio.Dados.SQLite.Data
            {
                Sql = "UPDATE visita SET visi_motivo_nao_venda = @motivoNaoVenda WHERE visi_id = @visi_cont_id;"
            };

            data.AddParameter("@visi_cont_id", VisitaId);
            data.AddParameter("@motivoNaoVenda", MotivoNVenda);

            await data.ExecuteQuery();

            PageCliente.Agenda();
            // The calling page receives the reason only after the database update has been
            // awaited.
            PageCliente.MotivoNaoVenda = MotivoNVenda;

            // Closing here triggers OnDisappearing, which then performs the checkout.
            await Navigation.PopPopupAsync();
        }
    }
}
