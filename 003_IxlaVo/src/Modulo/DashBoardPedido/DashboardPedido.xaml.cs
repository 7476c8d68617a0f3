/*
 * Shows a dashboard panel for one order (pedido) and controls its action buttons by user
 * permissions and the order's state in the database. The constructor puts new icons on buttons 2
 * to 4, hides button 1 and starts ValidaPermissoes, which runs again on every OnAppearing.
 * ValidaPermissoes stores podeEditar, podeAlterarStatus, isBloqueado, cliente and WhatsApp in
 * fields. The click handlers read those fields to reopen the order in a form, open a WhatsApp
 * chat, open a client dashboard or open a status popup. ValidaPermissoes is async void and is not
 * awaited, so a click made before it finishes sees the field defaults.
 */
using Newtonsoft.Json;
using Plugin.Geolocator;
using Rg.Plugins.Popup.Extensions;
using IxlaVo.Classes;
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.OpenWhatsApp;
using Xamarin.Forms.Xaml;
using DraroVio;
using DraroVio.AccessControl;
using DraroVio.Dados.SQLite;
using DraroVio.UI;
using DraroVio.UI.Dashboard;
using DraroVio.UI.Form;

namespace IxlaVo.Modulo.DashBoardPedido
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboradPedido : DashBoardPainel
    {
        public string Tipo { get; set; }
        public int Pedi_id { get; set; }
        public int ClienteID { get; set; }
        public string TipoPessoa { get; set; }
        public event EventHandler<PedidoForm> OnOpenForm;
        /// <summary>
        /// Filled from pedi_bloqueado by ValidaPermissoes; while it is true BtnPrimary_Clicked
        /// refuses to open the edit form.
        /// </summary>
        private bool isBloqueado = false;
        /// <summary>
        /// Used here only to read the order's current status id, with 0 taken as no status.
        /// </summary>
        private IxlaVo.Classes.PedidoStatus pedidoStatus { get; set; } = new IxlaVo.Classes.PedidoStatus();
        /// <summary>
        /// Both are set by ValidaPermissoes only when ClienteID &gt; 0; BtnSecondary_Clicked
        /// normalizes WhatsApp in place.
        /// </summary>
        Cliente cliente;
        string WhatsApp;
        /// <summary>
        /// Both flags start true and are only ever set to false in this class, so a later check in
        /// the same instance cannot restore them.
        /// </summary>
        bool podeEditar = true;
        bool podeAlterarStatus = true;

        /// <summary>
        /// RegistroId becomes Pedi_id, the key for every query here; cliente defaults to 0, meaning
        /// no client, which makes the WhatsApp and client-dashboard buttons show toasts instead of
        /// acting.
        /// </summary>
        public DashboradPedido(string painel, int formId, DataTable Dados, int RegistroId, int cliente = 0, string tipoPessoa = null) : base(painel, formId, Dados, RegistroId)
        {
            InitializeComponent();

            this.TipoPessoa = tipoPessoa;
            this.ClienteID = cliente;
            this.Pedi_id = RegistroId;
            // Buttons are fetched by position, so the numbers 1 to 4 must match the ones the
            // handlers and ValidaPermissoes use for dimming.
            RalviLor edit = ObtemBotao(2);
            RalviLor ficha = ObtemBotao(3);
            RalviLor status = ObtemBotao(4);

            edit.ImageSource = "WhatsappIcon.png";
            ficha.ImageSource = FontAwesome.Get("\uF007", Color.White, 20);
            status.ImageSource = FontAwesome.Get("\uF2D2", Color.White, 20);
            ObtemBotao(1).IsVisible = false;
            // Fire-and-forget: the constructor returns before the permission queries complete.
            ValidaPermissoes();
        }

        /// <summary>
        /// Re-running the checks on each appearance refreshes the lock, status and phone state read
        /// from the database.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            ValidaPermissoes();
        }

        private async void ValidaPermissoes()
        {

            int ysColaId = 0;

            using (Data dados = new Data())
            {
                dados.Sql = "select ys_cola_id from pedido where pedi_id=@pedi_id";
                dados.AddParameter("@pedi_id", Pedi_id);
                ysColaId = await dados.GetInteger();
            }

            // If the first value is false, editing is off. If both values are true, editing is
            // restricted to the order's owner: with UserID 7 and ys_cola_id 12, podeEditar becomes
            // false.
            var (user, modification) = await User.CheckPermissionRestrict(35, 4);

            if (!user)
                podeEditar = false;

            if (user && modification)
                if (UserSession.UserID != ysColaId)
                    podeEditar = false;

            // Without permission 35/19, the status can be changed only while the order has no
            // status yet; any non-zero status id dims button 4 and blocks the change.
            if (!await User.CheckPermission(35, 19))
            {
                var id = await pedidoStatus.SelecionaStatusIdPedido(Pedi_id);

                if (id != 0)
                {
                    this.ObtemBotao(4).Opacity = 0.6;
                    this.podeAlterarStatus = false;
                }
            }

            // A blocked order dims button 1 to 0.6, and an unblocked one restores it to full
            // opacity.
            using (Data dados = new Data())
            {
                dados.Sql = "select pedi_bloqueado from pedido where pedi_id=@pedi_id";
                dados.AddParameter("@pedi_id", Pedi_id);

                isBloqueado = await dados.GetBool();

                if (isBloqueado)
                {
                    this.ObtemBotao(1).Opacity = 0.6;
                }
                else
                {
                    this.ObtemBotao(1).Opacity = 1;

                }
            }

            // This runs after the block check, so a user without edit rights keeps button 1 dimmed
            // even when the order is not blocked.
            if (!podeEditar)
            {
                this.ObtemBotao(1).Opacity = 0.6;
                this.ObtemBotao(4).Opacity = 0.6;
            }

            // WhatsApp is reassigned only inside the ClienteID > 0 branch; with no client it keeps
            // whatever value it already had.
            cliente = new Cliente();
            if (ClienteID > 0)
            {
                WhatsApp = await cliente.CarregarTelefone(ClienteID);

                if (string.IsNullOrEmpty(WhatsApp))
                {
                    this.ObtemBotao(2).Opacity = 0.6;
                }
                else
                {
                    this.ObtemBotao(2).Opacity = 1;
                }
            }
            else
            {
                this.ObtemBotao(2).Opacity = 0.6;
            }
        }

        /// <summary>
        /// The permission check runs before the block check, so a user who may not edit sees the
        /// permission message even when the order is also blocked.
        /// </summary>
        public override async void BtnPrimary_Clicked(object sender, EventArgs e)
        {
            if(!podeEditar)
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast("Você não possui permissão para editar.", TimeSpan.FromSeconds(3));
                return;
            }

            if(this.isBloqueado)
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast("Pedido bloqueado para edição.", TimeSpan.FromSeconds(3));
                return;
            }

            using (Acr.UserDialogs.UserDialogs.Instance.Loading("Aguarde..."))
            {
                await Task.Delay(30);
                // Pops the top modal page before building the form, so the form is opened by the
                // OnOpenForm subscriber rather than from this page.
                await this.Navigation.PopModalAsync();


                // Popular is awaited after RegistroId and Operacao are set, so it loads this
                // order's data for an update.
                PedidoForm pedidoForm = new PedidoForm(0, 0, false);
                pedidoForm.RegistroId = this.Pedi_id;
                pedidoForm.Operacao = FormOperacao.Update;
                await pedidoForm.Popular();

                // Invoke is called without a null check, so a handler must be attached to
                // OnOpenForm before this button is pressed.
                OnOpenForm.Invoke(this, pedidoForm);
            }
        }

        public override async void BtnQuaternary_Clicked(object sender, EventArgs e)
        {
            // Repeats the status check from ValidaPermissoes so that a status set since the last
            // run also blocks the change.
            if (!await User.CheckPermission(35, 19))
            {
                var id = await pedidoStatus.SelecionaStatusIdPedido(Pedi_id);

                if (id != 0)
                {
                    this.ObtemBotao(4).Opacity = 0.6;
                    this.podeAlterarStatus = false;
                }
            }

            if (!podeEditar)
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast("Você não possui permissão para editar.", TimeSpan.FromSeconds(3));
                return;
            }

            if (!this.podeAlterarStatus)
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast("Você não possui permissão para alterar status.", TimeSpan.FromSeconds(3));
                return;
            }

            // Null returns at once; any other answer that is not Alterar Status, such as Cancelar,
            // does nothing inside the loading block.
            string res = await DisplayActionSheet("O que deseja fazer?", "Cancelar", null, "Alterar Status");
            if (res == null) return;

            using (Acr.UserDialogs.UserDialogs.Instance.Loading("Aguarde..."))
            {
                await Task.Delay(30);
                if (res.Equals("Alterar Status"))
                {
                    // This unqualified PedidoStatus is built with the order id and this page and
                    // pushed as an animated popup. It is separate from the fully qualified
                    // IxlaVo.Classes.PedidoStatus held in the field.
                    await Navigation.PushPopupAsync(new PedidoStatus(this.Pedi_id, this, false), true);
                }
            }
        }

        /// <summary>
        /// Removes parentheses, hyphens and spaces, then prefixes +55 unless the number already
        /// contains it; "(11) 98765-4321" becomes "+5511987654321". The result is written back to
        /// the field, and the Contains check keeps repeat clicks from adding a second prefix.
        /// </summary>
        public override async void BtnSecondary_Clicked(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(WhatsApp))
            {
                WhatsApp = WhatsApp.Replace("(", "");
                WhatsApp = WhatsApp.Replace(")", "");
                WhatsApp = WhatsApp.Replace("-", "");
                WhatsApp = WhatsApp.Replace(" ", "");

                if (!WhatsApp.Contains("+55"))
                {
                    WhatsApp = "+55" + WhatsApp;
                }
                // Any exception from Chat.Open is turned into a toast saying the WhatsApp app was
                // not found.
                try
                {
                    Chat.Open(WhatsApp, "Olá, " + cliente.NomeFantasia);
                }
                catch (Exception)
                {
                    Acr.UserDialogs.UserDialogs.Instance.Toast("Não foi encontrado o aplicativo de WhatsApp.", TimeSpan.FromSeconds(3));
                }
            }
            else
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast("Número de WhatsApp não encontrado.", TimeSpan.FromSeconds(3));
            }
        }

        /// <summary>
        /// Builds and shows a client dashboard, with a tab list chosen by permissions, on top of
        /// this page.
        /// </summary>
        public override async void BtnTertiary_Clicked(object sender, EventArgs e)
        {
            if (ClienteID != 0)
            {
                using (Acr.UserDialogs.UserDialogs.Instance.Loading("Aguarde..."))
                {
                    await Task.Delay(10);
                    string DashBoardParametro;
                    DataTable dados;
                    using (Data baseDados = new Data())
                    {
                        // Loads the configuration rows of panel 1 of dashboard 1; the joins repeat
                        // each dapa_ column on every row.
                        baseDados.Sql = @"SELECT * FROM mobile.dashboard_resumo
	                        INNER JOIN mobile.dashboard_grupo ON (dare_dagr_id=dagr_id)
                            INNER JOIN mobile.dashboard_painel ON (dagr_dapa_id=dapa_id)
                            INNER JOIN mobile.dashboard ON (dapa_dash_id=dash_id)
                            WHERE dash_id=@dash_id and dapa_id=1
                            ORDER BY dapa_ordem,dagr_ordem,dare_ordem";

                        baseDados.AddParameter("@dash_id", 1);
                        dados = await baseDados.GetDataTable();

                        // The filter dapa_id=1 leaves a single group, and Max over it returns each
                        // column's repeated value. Only element [0] is serialized, so an empty
                        // result throws when it is indexed.
                        DashBoardParametro = JsonConvert.SerializeObject(dados.AsEnumerable().GroupBy(l => l["dapa_id"]).OrderBy(g => g.Max(x => Convert.ToInt32(x["dapa_id"]))).Select(g => new
                        {
                            GroupId = g.Max(x => Convert.ToInt32(x["dapa_id"])),
                            GroupTitulo = g.Max(x => x["dapa_titulo"].ToString()),
                            GroupIcone = g.Max(x => x["dapa_icone"].ToString()),
                            dapa_sql = g.Max(x => x["dapa_sql"].ToString()),
                            dapa_sql_delete = g.Max(x => x["dapa_sql_exclusao"].ToString()),
                            dapa_campo_telefone = g.Max(x => x["dapa_campo_telefone"].ToString()),
                            dapa_campo_email = g.Max(x => x["dapa_campo_email"].ToString()),
                            dapa_campo_titulo = g.Max(x => x["dapa_campo_titulo"].ToString()),
                            dapa_campo_subtitulo = g.Max(x => x["dapa_campo_subtitulo"].ToString()),
                            dapa_principal = g.Max(x => Convert.ToBoolean(x["dapa_principal"]))
                        })
                        .ToArray()[0]);
                    }

                    // Tabs are added in the order of the checks below; the Cliente tab is always
                    // first.
                    System.Collections.Generic.List<DashboardPage> DashboadList = new System.Collections.Generic.List<DashboardPage>();

                    // This local cliente hides the cliente field for the rest of the block.
                    DashBoardCliente cliente = new DashBoardCliente(DashBoardParametro, 0, dados, Convert.ToInt32(ClienteID), TipoPessoa);
                    DashboardPage c = new DashboardPage()
                    {
                        Pagina = cliente,
                        RegistroId = Convert.ToInt32(ClienteID),
                        Titulo = "Cliente",
                        Icone = "User"
                    };

                    DashboadList.Add(c);

                    // Each later tab is appended only when its CheckPermission call returns true,
                    // so a user may end up with the Cliente tab alone.
                    if (await User.CheckPermission(35, 1))
                    {
                        PedidoCliente pedido = new PedidoCliente(Convert.ToInt32(ClienteID));
                        DashboardPage p = new DashboardPage()
                        {
                            Pagina = pedido,
                            Titulo = "Pedidos",
                            RegistroId = Convert.ToInt32(ClienteID),
                            Icone = "ShoppingCart"
                        };

                        DashboadList.Add(p);
                    }

                    if (await User.CheckPermission(1009, 1))
                    {
                        ProdutoCliente prdCliente = new ProdutoCliente(Convert.ToInt32(ClienteID));
                        DashboardPage prod = new DashboardPage()
                        {
                            Pagina = prdCliente,
                            RegistroId = Convert.ToInt32(ClienteID),
                            Titulo = "Produtos",
                            Icone = "BoxHeart"
                        };

                        DashboadList.Add(prod);
                    }

                    if (await User.CheckPermission(27, 1))
                    {
                        ContatoCliente contato = new ContatoCliente(Convert.ToInt32(ClienteID));
                        DashboardPage con = new DashboardPage()
                        {
                            Pagina = contato,
                            RegistroId = Convert.ToInt32(ClienteID),
                            Titulo = "Contatos",
                            Icone = "AddressBook"
                        };

                        DashboadList.Add(con);
                    }

                    if (await User.CheckPermission(94, 1))
                    {
                        CrmCliente prdCliente = new CrmCliente(Convert.ToInt32(ClienteID));
                        DashboardPage crm = new DashboardPage()
                        {
                            Pagina = prdCliente,
                            RegistroId = Convert.ToInt32(ClienteID),
                            Titulo = "CRM",
                            Icone = "FileUser"


                        };

                        DashboadList.Add(crm);
                    }

                    if (await User.CheckPermission(124, 1))
                    {
                        CloudCliente CloudCliente = new CloudCliente(Convert.ToInt32(ClienteID));
                        DashboardPage cloud = new DashboardPage()
                        {
                            Pagina = CloudCliente,
                            RegistroId = Convert.ToInt32(ClienteID),
                            Titulo = "SV.Drive",
                            Icone = "Cloud"
                        };

                        DashboadList.Add(cloud);
                    }

                    if (await User.CheckPermission(65, 1))
                    {
                        VendedoresCliente vendedores = new VendedoresCliente(Convert.ToInt32(ClienteID));
                        DashboardPage vend = new DashboardPage()
                        {
                            Pagina = vendedores,
                            RegistroId = Convert.ToInt32(ClienteID),
                            Titulo = "Vendedores",
                            Icone = "CommentDollar"
                        };

                        DashboadList.Add(vend);
                    }

                    // Pushed as a modal on top of this page; unlike BtnPrimary_Clicked, this page
                    // is not popped first.
                    DraroVio.UI.DashBoard dash = new DraroVio.UI.DashBoard(1, ClienteID, DashboadList, null);
                    await this.Navigation.PushModalAsync(dash);
                }
            }
            else
            {
                // Shown when ClienteID is 0, the constructor default.
                Acr.UserDialogs.UserDialogs.Instance.Toast("Não foi encontrado nenhum cliente.", TimeSpan.FromSeconds(3));
            }
        }
    }
}
