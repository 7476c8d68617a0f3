/*
 * Drives the dashboard panel for one budget record in the pedido table. Its buttons, fetched by
 * index through ObtemBotao, edit the record, start a WhatsApp chat with the client, change the
 * status, or open the client's own dashboard. ValidaPermissoes reads the database and user
 * permissions to set podeEditar, podeAlterarStatus, isBloqueado and the WhatsApp number, and it
 * dims buttons to 0.6 opacity. The click handlers then read those fields. ValidaPermissoes runs
 * from the constructor and again on every OnAppearing, but it is async void, so a click that
 * arrives before it finishes sees the starting values: both flags true and WhatsApp null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using DraroVio.AccessControl;
using DraroVio.Dados.SQLite;
using DraroVio.UI;
using DraroVio.UI.Dashboard;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxlaVo.Modulo.DashBoardOrcamento
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class DashboardOrcamentos : DashBoardPainel
	{

        public string TipoPessoa { get; set;}
        public int ClienteID { get; set;}
        /// <summary>
        /// Helper used to look up the record's current status id when deciding whether the status
        /// may still be changed.
        /// </summary>
        private Classes.PedidoStatus pedidoStatus { get; set; } = new Classes.PedidoStatus();
        public int Pedi_id { get; set; }
        /// <summary>
        /// Copy of pedi_bloqueado stored by ValidaPermissoes; the edit handler queries the column
        /// again on its own.
        /// </summary>
        private bool isBloqueado;
        /// <summary>
        /// Raised by the edit handler with a form that is already populated; this page has popped
        /// itself by then, so the subscriber has to present the form.
        /// </summary>
        public event EventHandler<PedidoForm> OnOpenForm;
        /// <summary>
        /// Both flags start true and are only ever set to false, so once a check clears one it
        /// stays cleared for the life of this page, even across later OnAppearing runs.
        /// </summary>
        private bool podeEditar = true;
        private bool podeAlterarStatus = true;
        private Classes.Cliente cliente;
        /// <summary>
        /// Raw phone number from the client record; the WhatsApp handler strips its formatting and
        /// writes it back into this field.
        /// </summary>
        private string WhatsApp;

        /// <summary>
        /// RegistroId is used as the pedido id. contId is the client id, and 0 means no client,
        /// which dims the WhatsApp button and makes the client dashboard button show a toast.
        /// </summary>
        public DashboardOrcamentos (string painel, int formId, DataTable Dados, int RegistroId, string tipoPessoa = null, int contId = 0) : base (painel, formId, Dados, RegistroId)
		{
			InitializeComponent ();
            TipoPessoa = tipoPessoa;
            Pedi_id = RegistroId;
            ClienteID = contId;

            var btnPrimary = ObtemBotao(2);
            var btnSecundary = ObtemBotao(3);
            var btnQuaternary = ObtemBotao(4);

            ObtemBotao(2).IsVisible = false;
            btnPrimary.ImageSource = "WhatsappIcon.png";
            btnSecundary.ImageSource = FontAwesome.Get("\uf007", Color.White, 20);
            btnQuaternary.ImageSource = FontAwesome.Get("\uf2d2", Color.White, 20);
            ValidaPermissoes();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ValidaPermissoes();
        }

        private async void ValidaPermissoes() {
            int ysColaId = 0;
            using (var dados = new DraroVio.Dados.SQLite.Data())
            {
                dados.Sql = "select ys_cola_id from pedido where pedi_id=@pedi_id";
                dados.AddParameter("@pedi_id",Pedi_id );
                ysColaId = await dados.GetInteger();
            }
            // The first flag grants edit permission. When the second flag is also true, editing is
            // allowed only if the logged-in user is the record's ys_cola_id. For example, user 7
            // on a record whose ys_cola_id is 12 gets podeEditar = false.
            var (usuarioEdita, boolsuaColaborador) = await User.CheckPermissionRestrict(127, 4);

            if (!usuarioEdita)
            {
                podeEditar = false;
            }
            if (usuarioEdita && boolsuaColaborador) {
                if (UserSession.UserID != ysColaId) {
                    podeEditar = false;
                }
            }

            // Without permission 19, the status can be changed only while the record's status id
            // is 0. Any nonzero status disables the change and dims button 4.
            if (!await User.CheckPermission(127, 19))
            {
                if (await pedidoStatus.SelecionaStatusIdPedido(Pedi_id) != 0)
                {
                    ObtemBotao(4).Opacity = 0.6;
                    podeAlterarStatus = false;
                }
            }

            using (var dados = new DraroVio.Dados.SQLite.Data()) {
                dados.Sql = "select pedi_bloqueado from pedido where pedi_id=@pedi_id";
                dados.AddParameter("@pedi_id", Pedi_id);
                // This local shadows the field; the next line copies it into the field so the
                // state is kept.
                var isBloqueado = await dados.GetBool();
                this.isBloqueado = isBloqueado;
                if (isBloqueado)
                {
                    ObtemBotao(1).Opacity = 0.6;
                }
                else 
                {
                    ObtemBotao(1).Opacity = 1;
                }
            }
            // Runs after the blocked check so that a missing edit permission overrides the opacity
            // of 1 set there for an unblocked record.
            if (!podeEditar)
            {
                ObtemBotao(1).Opacity = 0.6;
                ObtemBotao(4).Opacity = 0.6;
            }

            // The same Cliente instance is read later for NomeFantasia in the WhatsApp greeting.
            cliente = new Classes.Cliente();
            if (ClienteID > 0)
            {
                WhatsApp = await cliente.CarregarTelefone(ClienteID);
                if (String.IsNullOrEmpty(WhatsApp))
                {
                    ObtemBotao(2).Opacity = 0.6;
                }
                else 
                {
                    ObtemBotao(2).Opacity = 1;
                }
            }
            else 
            {
                ObtemBotao(2).Opacity = 0.6;
            }
		}

		public async override void BtnPrimary_Clicked (object sender, EventArgs e)
		{
			bool isBlock = false;
			// Reads the blocked flag again on every click instead of using the stored field, so a
			// block applied after the page loaded still stops the edit.
			using (DraroVio.Dados.SQLite.Data dados = new Data ()) {
				dados.Sql = "select pedi_bloqueado from pedido where pedi_id=@pedi_id";
				dados.AddParameter ("@pedi_id", Pedi_id);
				isBlock = await dados.GetBool ();
			}
			// Checked before the blocked state, so a user with no permission sees the permission
			// message even when the record is also blocked.
			if (!podeEditar)
			{
                UserDialogs.Instance.Toast("Você não possui permissão para editar.", TimeSpan.FromSeconds(3));
				return;
			}
			if(isBlock)
			{
                UserDialogs.Instance.Toast("Orçamento bloqueado para edição.", TimeSpan.FromSeconds(3));
				return;
			}
			using (UserDialogs.Instance.Loading ("Aguarde...")) {
				// Yields briefly after the loading indicator appears, before the navigation work
				// begins.
				await Task.Delay (30);
				await Navigation.PopModalAsync (); 
				// RegistroId and Operacao must be set before Popular, which fills the form for
				// editing this record.
				PedidoForm pedidoForm = new PedidoForm (0, 0, false);
				pedidoForm.RegistroId = Pedi_id;
				pedidoForm.Operacao = DraroVio.UI.Form.FormOperacao.Edicao;
				await pedidoForm.Popular ();
				OnOpenForm (this, pedidoForm);
			}
		}

		public async override void BtnQuaternary_Clicked (object sender, EventArgs e)
		{

			// Repeats the status check at click time, so a status changed after the page loaded is
			// still taken into account.
			if (!await User.CheckPermission(127, 19))
			{
				if (await pedidoStatus.SelecionaStatusIdPedido(Pedi_id) != 0)
				{
					ObtemBotao(4).Opacity = 0.6;
					podeAlterarStatus = false;
				}
			}

			if (!podeEditar)
			{
                UserDialogs.Instance.Toast("Você não possui permissão para editar.", TimeSpan.FromSeconds(3));
				return;
			}
			if (!podeAlterarStatus)
			{
                UserDialogs.Instance.Toast("Você não possui permissão para alterar status.", TimeSpan.FromSeconds(3));
				return;
			}
			// Only one option is offered. Pressing Cancel returns "Cancelar", which matches
			// neither check below, so nothing opens.
			var res = await DisplayActionSheet("O que deseja fazer?", "Cancelar", null, "Alterar Status");
			if (res == null)
			{
				return;
			}

			using (UserDialogs.Instance.Loading ("Aguarde...")) {
				await Task.Delay (30);

				if (res.Equals("Alterar Status"))
				{
					// Opens the status popup for this record as a popup over the current page,
					// passing this page and true along.
					await Navigation.PushPopupAsync(new IxlaVo.Modulo.DashBoardPedido.PedidoStatus(Pedi_id, this, true));
				}
			}
		}

		public async override void BtnSecondary_Clicked (object sender, EventArgs e)
		{
			// Normalises the number before opening the chat. For example, "(11) 98765-4321"
			// becomes "11987654321" and then "+5511987654321". Because the cleaned value is stored
			// back, a second click finds "+55" already present and does not prefix it again.
			if (!String.IsNullOrEmpty(WhatsApp))
			{
				WhatsApp = WhatsApp.Replace("(", "");
				WhatsApp = WhatsApp.Replace(")", "");
				WhatsApp = WhatsApp.Replace("-", "");
				WhatsApp = WhatsApp.Replace(" ", "");

				if (!WhatsApp.Contains("+55"))
				{
					WhatsApp = "+55" + WhatsApp;
				}

				try
				{
					// If no WhatsApp app can open the chat, the exception is caught and shown as a
					// toast instead of reaching the async void handler.
					Xamarin.Forms.OpenWhatsApp.Chat.Open(WhatsApp, "Olá, " + cliente.NomeFantasia);
				}
				catch (Exception)
				{
					UserDialogs.Instance.Toast("Não foi encontrado o aplicativo de WhatsApp.", TimeSpan.FromSeconds(3));

				}
				
			}
			else
			{
                UserDialogs.Instance.Toast("Número de WhatsApp não encontrado.", TimeSpan.FromSeconds(3));
			}

	    }

        /// <summary>
        /// Builds and opens a tabbed dashboard for the linked client. ClienteID 0 shows a toast
        /// instead.
        /// </summary>
        public async override void BtnTertiary_Clicked(object sender, EventArgs e)
        {

            if (ClienteID != 0)
            {
                using (UserDialogs.Instance.Loading("Aguarde...")) {
                    await Task.Delay(10);

                    string sql = "";
                    DataTable Dados;
                    using (Data dados = new Data())
                    {
                        // Loads every summary row of panel 1 of dashboard 1, joined up through
                        // group, panel and dashboard, ordered by panel, group and summary order.
                        dados.Sql = @"SELECT * FROM mobile.dashboard_resumo
	                        INNER JOIN mobile.dashboard_grupo ON (dare_dagr_id=dagr_id)
                            INNER JOIN mobile.dashboard_painel ON (dagr_dapa_id=dapa_id)
                            INNER JOIN mobile.dashboard ON (dapa_dash_id=dash_id)
                            WHERE dash_id=@dash_id and dapa_id=1
                            ORDER BY dapa_ordem,dagr_ordem,dare_ordem";

                        dados.AddParameter("@dash_id", 1);
                        Dados = await dados.GetDataTable();


                        // Groups the joined rows by panel. Because the WHERE clause keeps only
                        // panel 1, there is a single group, and each Max returns the panel column
                        // value that every joined row repeats. The first group's fields are
                        // serialized to JSON and passed as the painel argument of
                        // DashBoardCliente.
                        sql = JsonConvert.SerializeObject(
                        Dados.AsEnumerable()
                        .GroupBy(l => l["dapa_id"])
                        .OrderBy(g => g.Max(x => Convert.ToInt32(x["dapa_id"])))
                        .Select(g => new { dapa_id = g.Max(x => Convert.ToInt32(x["dapa_id"])), dapa_titulo = g.Max(x => x["dapa_titulo"].ToString()), dapa_icone = g.Max(x => x["dapa_icone"].ToString()), dapa_sql = g.Max(x => x["dapa_sql"].ToString()), dapa_sql_exclusao = g.Max(x => x["dapa_sql_exclusao"].ToString()), dapa_campo_telefone = g.Max(x => x["dapa_campo_telefone"].ToString()), dapa_campo_email = g.Max(x => x["dapa_campo_email"].ToString()), dapa_campo_titulo = g.Max(x => x["dapa_campo_titulo"].ToString()), dapa_campo_subtitulo = g.Max(x => x["dapa_campo_subtitulo"].ToString()), dapa_principal = g.Max(x => Convert.ToBoolean(x["dapa_principal"])) })
                        .ToArray()[0]);
                    }

                    // The client page is always added first. Each later page is added only when
                    // the user holds the matching permission, checked in sequence.
                    List<DashboardPage> DashboadList = new List<DashboardPage>();
                    DashBoardCliente PageCliente = new DashBoardCliente(sql, 0, Dados, Convert.ToInt32(ClienteID),TipoPessoa);
                    DashboardPage Cliente = new DashboardPage();
                    Cliente.Pagina = PageCliente;
                    Cliente.RegistroId = Convert.ToInt32(ClienteID);
                    Cliente.Titulo = "Cliente";
                    Cliente.Icone = "User";

                    DashboadList.Add(Cliente);

                    if (await DraroVio.AccessControl.User.CheckPermission(35, 1))
                    {
                        PedidoCliente Pedidopage = new PedidoCliente(Convert.ToInt32(ClienteID));
                        DashboardPage Pedido = new DashboardPage();
                        Pedido.Pagina = Pedidopage;
                        Pedido.Titulo = "Pedidos";
                        Pedido.RegistroId = Convert.ToInt32(ClienteID);
                        Pedido.Icone = "ShoppingCart";
                        DashboadList.Add(Pedido);
                    }

                    if (await DraroVio.AccessControl.User.CheckPermission(1009, 1))
                    {
                        ProdutoCliente ProdutoPage = new ProdutoCliente(Convert.ToInt32(ClienteID));
                        DashboardPage Produtos = new DashboardPage();
                        Produtos.Pagina = ProdutoPage;
                        Produtos.RegistroId = Convert.ToInt32(ClienteID);
                        Produtos.Titulo = "Produtos";
                        Produtos.Icone = "BoxHeart";
                        DashboadList.Add(Produtos);
                    }

                    if (await DraroVio.AccessControl.User.CheckPermission(27, 1))
                    {
                        ContatoCliente ContatoPage = new ContatoCliente(Convert.ToInt32(ClienteID));
                        DashboardPage Contatos = new DashboardPage();
                        Contatos.Pagina = ContatoPage;
                        Contatos.RegistroId = Convert.ToInt32(ClienteID);
                        Contatos.Titulo = "Contatos";
                        Contatos.Icone = "AddressBook";
                        DashboadList.Add(Contatos);
                    }

                    if (await DraroVio.AccessControl.User.CheckPermission(94, 1))
                    {
                        CrmCliente CrmPage = new CrmCliente(Convert.ToInt32(ClienteID));
                        DashboardPage Crm = new DashboardPage();
                        Crm.Pagina = CrmPage;
                        Crm.RegistroId = Convert.ToInt32(ClienteID);
                        Crm.Titulo = "CRM";
                        Crm.Icone = "FileUser";
                        DashboadList.Add(Crm);
                    }

                    if (await DraroVio.AccessControl.User.CheckPermission(124, 1))
                    {
                        CloudCliente CloudPage = new CloudCliente(Convert.ToInt32(ClienteID));
                        DashboardPage Cloud = new DashboardPage();
                        Cloud.Pagina = CloudPage;
                        Cloud.RegistroId = Convert.ToInt32(ClienteID);
                        Cloud.Titulo = "SV.Drive";
                        Cloud.Icone = "Cloud";
                        DashboadList.Add(Cloud);
                    }

                    // The list of pages is handed to the DashBoard, which is pushed modally on top
                    // of this page.
                    DraroVio.UI.DashBoard ClienteDashboard = new DraroVio.UI.DashBoard(1, ClienteID, DashboadList, null);
                    await Navigation.PushModalAsync(ClienteDashboard);
                }
            }
            else 
            {
                UserDialogs.Instance.Toast("Não foi encontrado nenhum cliente.", TimeSpan.FromSeconds(3));
            }
        }
	}
}
