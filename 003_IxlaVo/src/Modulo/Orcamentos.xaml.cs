/*
 * Orcamentos is a grid page that lists orçamento rows (base page id 82) and decides what happens
 * when a row is opened. AoPopularColumn styles each row from its pedi_cancelado and pedi_bloqueado
 * flags. OnPostAppearing adds a footer once and refreshes it from the filtered rows on every
 * appearance. MostrarFormPage checks permissions, reads the row's block flag into isBloqueado,
 * offers an action sheet and then opens a modal dashboard, a read-only view or an edit form; with
 * no row it opens a blank PedidoForm. ManipularConsulta binds the customer id into the grid's
 * query.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using IxlaVo.Modulo.DashBoardOrcamento;
using IxlaVo.Modulo.DashBoardPedido;
using IxlaVo.Util;
using IxlaVo.Visualizacao;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio;
using DraroVio.AccessControl;
using DraroVio.Dados;
using DraroVio.Dados.SQLite;
using DraroVio.UI;
using DraroVio.UI.Dashboard;
using DraroVio.UI.Form;
using DraroVio.UI.GridViewColumns;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Orcamentos : YSPages.SVGridPage
    {
        /// <summary>
        /// Set from the opened row's pedi_bloqueado in MostrarFormPage before the action sheet
        /// appears, and read by the Editar branch, so it always reflects the row opened last.
        /// </summary>
        private bool isBloqueado = false;

        /// <summary>
        /// Stays null until the first OnPostAppearing creates it; that method calls PopularValor on
        /// it every time the page appears.
        /// </summary>
        public PedidoOrcamentoRodape Rodape { get; set; }
        /// <summary>
        /// JSON of the single panel built in the Detalhar branch, handed to DashboardOrcamentos as
        /// a string.
        /// </summary>
        string painel;
        /// <summary>
        /// Guards footer creation so that returning to this page refreshes the existing footer
        /// instead of adding another one to LayoutInferior.
        /// </summary>
        private bool FirstOpen = true;
        /// <summary>
        /// Rows of the dashboard query from Detalhar; they are kept after the panel is built
        /// because DashboardOrcamentos also receives them.
        /// </summary>
        DataTable dataTable;
        public bool todasvendas;
        public Orcamentos() : base(82)
        {
            InitializeComponent();
            MensagemNenhumRegistroSubTitulo = "";
            MostrarBotaoNovo = false;
            SelecionarItens = false;
		}
        /// <summary>
        /// Runs for a row and a column view and changes only ColunaSimples views. A row without the
        /// pedi_cancelado or pedi_bloqueado key leaves that part of the styling as it was. The else
        /// branches clear the icon and restore black text, so a view styled for an earlier row does
        /// not carry that style over.
        /// </summary>
        public override async Task AoPopularColuna(YsDataRow linha, ColunaBaseView coluna)
        {
            if (linha != null)
            {
                if (linha.ContainsKey("pedi_cancelado"))
                {
                    if (Convert.ToBoolean(linha["pedi_cancelado"]))
                    {
                        if (coluna is ColunaSimples colunaSimples)
                        {
                            // A cancelled row gets this FontAwesome glyph in black as its icon; a
                            // row that is not cancelled has its icon cleared.
                            colunaSimples.Icone.Source = FontAwesome.Get("\uF05E", Color.Black);
                        }
                    }
                    else if (coluna != null)
                    {
                        if (coluna is ColunaSimples colunaSimples)
                        {
                            colunaSimples.Icone.Source = null;
                        }
                    }
                }

                // Checked independently of the cancel flag, so a row that is both cancelled and
                // blocked gets the icon and the grey text.
                if (linha.ContainsKey("pedi_bloqueado"))
                {
                    if (Convert.ToBoolean(linha["pedi_bloqueado"]))
                    {
                        if (coluna != null)
                        {
                            if (coluna is ColunaSimples colunaSimples)
                            {
                                // All five labels turn grey together so the whole line reads as
                                // blocked.
                                colunaSimples.Label1.TextColor = Color.FromHex("#AAAAAA");
                                colunaSimples.Label2.TextColor = Color.FromHex("#AAAAAA");
                                colunaSimples.Label3.TextColor = Color.FromHex("#AAAAAA");
                                colunaSimples.Label4.TextColor = Color.FromHex("#AAAAAA");
                                colunaSimples.Label5.TextColor = Color.FromHex("#AAAAAA");
                            }
                        }
                    }
                    else if (coluna != null)
                    {
                        if (coluna is ColunaSimples colunaSimples)
                        {
                            colunaSimples.Label1.TextColor = Color.Black;
                            colunaSimples.Label2.TextColor = Color.Black;
                            colunaSimples.Label3.TextColor = Color.Black;
                            colunaSimples.Label4.TextColor = Color.Black;
                            colunaSimples.Label5.TextColor = Color.Black;
                        }
                    }
                }
            }
        }
        protected override async Task OnPostAppearing()
        {
            // Only the first appearance builds the footer and links it back to this page through
            // Pagina2.
            if (FirstOpen)
            {
                Rodape = new PedidoOrcamentoRodape();

                Rodape.Pagina2 = this;

                LayoutInferior.Children.Add(Rodape);

                FirstOpen = false;
            }
            // Runs on every appearance, so the footer values follow the current
            // DataSourceFiltrado, for example after a form pushed from this page is closed.
            Rodape.PopularValor(DataSourceFiltrado);
        }
        /// <summary>
        /// A non-null row leads to permission checks and an action sheet; a null row opens an empty
        /// PedidoForm for a new orçamento.
        /// </summary>
        public override async Task MostrarFormPage(YsDataRow linha = null)
        {
            if (linha != null)
            {
                // Starts true and is cleared only by the two checks on permission 4 below.
                var podeEditar = true;

                //Verificar se existe a permissão de visualizar refenta ao orçamento
                await User.CheckPermission(this.ModuleId, 3);
                await User.CheckPermission(35, 3);

                //Tem Permissão de Alterar
                await User.CheckPermission(this.ModuleId, 10);

                var (result, fixo) = await User.CheckPermissionRestrict(this.ModuleId, 5);
                if (result == true && fixo == true)
                {
                    //Verificar se o Id do avendedor e o mesmo do logado
                    using (var dados = new Data())
                    {
                        dados.Sql = "select ys_cola_id from pedido where pedi_id=@pedi_id";
                        dados.AddParameter("@pedi_id", linha["pedi_id"]);
                        await dados.GetInteger();
                    }
                }

                (result, fixo) = await User.CheckPermissionRestrict(this.ModuleId, 4);
                // Without permission 4 on this module, Editar is left out of the action sheet.
                if (result == false)
                {
                    podeEditar = false;
                }
                // When permission 4 is granted with fixo set, editing stays allowed only if the
                // pedido's ys_cola_id equals the logged-in user; for example, user 7 opening a
                // pedido with ys_cola_id 12 does not get Editar.
                if (result == true && fixo == true)
                {
                    //Verificar se o Id do avendedor e o mesmo do logado
                    using (var dados = new Data())
                    {
                        dados.Sql = "select ys_cola_id from pedido where pedi_id=@pedi_id";
                        dados.AddParameter("@pedi_id", linha["pedi_id"]);
                        var response = await dados.GetInteger();

                        if (UserSession.UserID != response)
                        {
                            podeEditar = false;
                        }
                    }
                }

                //Verificar se o módulo e bloqueado
                isBloqueado = Convert.ToBoolean(linha["pedi_bloqueado"]);
                


                // Detalhar and Visualizar are always offered. A blocked row can still list Editar;
                // the block is reported only when Editar is chosen.
                var lista = new List<string>();

                lista.Add("Detalhar");

                if(podeEditar == true)
                {
                    lista.Add("Editar");
                }

                lista.Add("Visualizar");

                // DisplayActionSheet returns the text of the chosen button. Cancelar or any other
                // value matches no case, and the method ends without doing anything.
                var form = await DisplayActionSheet("O que deseja fazer?", "Cancelar", null, lista.ToArray());
                switch (form)
                {
                    case "Detalhar":
                        // The loading dialog stays up until the modal dashboard has been pushed;
                        // the short delay gives the UI a moment to show it before the database
                        // work starts.
                        using (UserDialogs.Instance.Loading("Aguarde..."))
                        {
                            await Task.Delay(10);

                            using (var dados = new Data())
                            {
                                // Fetches the summary rows of dashboard 9, limited to panel 9 and
                                // ordered by panel, group and summary order. Each row repeats its
                                // panel's columns.
                                dados.Sql = @"SELECT * FROM mobile.dashboard_resumo
	                        INNER JOIN mobile.dashboard_grupo ON (dare_dagr_id=dagr_id)
                            INNER JOIN mobile.dashboard_painel ON (dagr_dapa_id=dapa_id)
                            INNER JOIN mobile.dashboard ON (dapa_dash_id=dash_id)
                            WHERE dash_id=@dash_id and dapa_id=9
                            ORDER BY dapa_ordem,dagr_ordem,dare_ordem";
                                dados.AddParameter("@dash_id", 9);
                                dataTable = await dados.GetDataTable();

                                // Grouping by dapa_id and taking Max of each column collapses the
                                // repeated panel columns into one object per panel. Because the
                                // query keeps only dapa_id 9, there is at most one group, and
                                // index 0 is that panel. The code needs at least one row; with
                                // none, the array is empty and [0] throws.
                                var paineComPrincipal = dataTable.AsEnumerable()
                                .GroupBy(l => l["dapa_id"])
                                .OrderBy(g => g.Max(r => Convert.ToInt32(r["dapa_id"]))).Select(g => new
                                {
                                    dapa_id = g.Max(x => Convert.ToInt32(x["dapa_id"])),
                                    dapa_titulo = g.Max(x => x["dapa_titulo"].ToString()),
                                    dapa_icone = g.Max(x => x["dapa_icone"].ToString()),
                                    dapa_sql = g.Max(x => x["dapa_sql"].ToString()),
                                    dapa_sql_exclusao = g.Max(x => x["dapa_sql_exclusao"].ToString()),
                                    dapa_campo_telefone = g.Max(x => x["dapa_campo_telefone"].ToString()),
                                    dapa_campo_email = g.Max(x => x["dapa_campo_email"].ToString()),
                                    dapa_campo_titulo = g.Max(x => x["dapa_campo_titulo"].ToString()),
                                    dapa_campo_subtitulo = g.Max(x => x["dapa_campo_subtitulo"].ToString()),
                                    dapa_principal = g.Max(x => Convert.ToBoolean(x["dapa_principal"]))
                                }).ToArray();

                                painel = JsonConvert.SerializeObject(paineComPrincipal[0]);
                            }

                            // cont_id comes back as empty text when the row has no contact,
                            // because DBNull converts to an empty string, so id stays 0 in that
                            // case.
                            var id = 0;
                            if (!string.IsNullOrEmpty(linha["cont_id"].ToString()))
                            {
                                id = Convert.ToInt32(linha["cont_id"]);

                                Convert.ToString(linha["cont_pessoa"]);
                            }

                            // Tabs are added in this order: Orçamento, Informações, Produtos, then
                            // Anexos only when permission 124/1 is granted. Each tab carries
                            // pedi_id as RegistroId.
                            var DashboadList = new List<DashboardPage>();

                            var DashPedido = new DashboardOrcamentos(painel, 0, dataTable, Convert.ToInt32(linha["pedi_id"]), Convert.ToString(linha["cont_pessoa"]), id);

                            // Forms raised by the orçamento tab are forwarded to
                            // DashPedido_OnOpenForm, which pushes them on this page's navigation.
                            DashPedido.OnOpenForm += DashPedido_OnOpenForm;

                            DashPedido.Title = string.Format("Orçamento Nº {0}", linha["pedi_id"]);

                            DashboadList.Add(new DashboardPage
                            {
                                Pagina = DashPedido,
                                RegistroId = Convert.ToInt32(linha["pedi_id"]),
                                Titulo = $@"Orçamento",
                                Icone = "ShoppingBag"
                            });

                            var pedido = new DashBoardPedido.GruposPedidos(Convert.ToInt32(linha["pedi_id"]));

                            DashboadList.Add(new DashboardPage
                            {
                                Pagina = pedido,
                                Titulo = "Informações",
                                RegistroId = Convert.ToInt32(linha["pedi_id"]),
                                Icone = "MoneyCheckAlt"
                            });

                            var produto = new DashBoardPedido.PedidoItem(Convert.ToInt32(linha["pedi_id"]));

                            DashboadList.Add(new DashboardPage
                            {
                                Pagina = produto,
                                Titulo = "Produtos",
                                RegistroId = Convert.ToInt32(linha["pedi_id"]),
                                Icone = "BoxHeart"
                            });

                            if (await User.CheckPermission(124, 1))
                            {
                                var pedidoSvDrive = new PedidoSVdrive(Convert.ToInt32(linha["pedi_id"]));

                                DashboadList.Add(new DashboardPage
                                {
                                    Pagina = pedidoSvDrive,
                                    Titulo = "Anexos",
                                    RegistroId = Convert.ToInt32(linha["pedi_id"]),
                                    Icone = "Cloud"
                                });
                            }

                            // Builds the dashboard from id 9, the pedi_id, the tab list and this
                            // page, and shows it modally.
                            var dashboard = new DashBoard(9, Convert.ToInt32(linha["pedi_id"]), DashboadList, this);

                            await Navigation.PushModalAsync(dashboard);
                        }
                        break;

                    case "Visualizar":
                        // Viewing needs an orçamento that has not expired and has both
                        // pedi_vitr_id and pedi_vice_id set to non-zero values. DBNull counts as
                        // 0, so a row with vitr 3 and vice null gets the vitrine toast.
                        if (await ValidadeOrcamento(linha))
                        {
                            int vitr_id = 0;
                            if (linha["pedi_vitr_id"] != DBNull.Value)
                            {
                                vitr_id = Convert.ToInt32(linha["pedi_vitr_id"]);
                            }

                            int vice_id = 0;
                            if (linha["pedi_vice_id"] != DBNull.Value)
                            {
                                vice_id = Convert.ToInt32(linha["pedi_vice_id"]);
                            }

                            if (vitr_id != 0 && vice_id != 0)
                            {
                                await Navigation.PushAsync(new VisualizacaoSimplificada(Convert.ToInt32(linha["pedi_id"])));
                            }
                            else
                            {
                                UserDialogs.Instance.Toast("Só é possível visualizar um orçamento da vitrine.", TimeSpan.FromSeconds(3));
                            }
                        }
                        else
                        {
                            UserDialogs.Instance.Toast("Não é possível visualizar um orçamento vencido, antes é necessário alterar a Data de Validade.", TimeSpan.FromSeconds(5));
                        }

                        break;

                    case "Editar":
                        // Uses the block flag read from this same row before the sheet was shown.
                        if (isBloqueado)
                        {
                            UserDialogs.Instance.Toast("Orçamento bloqueado para edição.", TimeSpan.FromSeconds(3));
                        }
                        else
                        {

                            // DBNull ids become 0 before they reach the form constructor.
                            int pedi_vitr_id = 0;
                            if (linha["pedi_vitr_id"] != DBNull.Value)
                            {
                                pedi_vitr_id = Convert.ToInt32(linha["pedi_vitr_id"]);
                            }

                            int pedi_vice_id = 0;
                            if (linha["pedi_vice_id"] != DBNull.Value)
                            {
                                pedi_vice_id = Convert.ToInt32(linha["pedi_vice_id"]);
                            }

                            // The form is fixed to the Orçamento type with that field hidden and
                            // put in Alterar mode on this pedi_id. Popular is awaited before the
                            // push so the form appears already filled.
                            var pedidoForm = new PedidoForm(pedi_vitr_id, pedi_vice_id, true);
                            pedidoForm.CampoTipoPedido.Valor = "Orçamento";
                            pedidoForm.CampoTipoPedido.IsVisible = false;
                            pedidoForm.Titulo = $"Orçamento (Alterando)";
                            pedidoForm.RegistroId = Convert.ToInt32(linha["pedi_id"]);
                            pedidoForm.Operacao = FormOperacao.Alterar;
                            pedidoForm.GridPage = this;

                            await pedidoForm.Popular();

                            await Navigation.PushAsync(pedidoForm, true);
                        }
                        break;
                }
            }
            else
            {
                // New orçamento: ids 0 and false are passed, and neither RegistroId nor Operacao
                // is set here.
                var pedidoForm = new PedidoForm(0, 0, false);
                pedidoForm.GridPage = this;
                pedidoForm.Title = "Novo Orçamento";
                await Navigation.PushAsync(pedidoForm, true);
            }
        }
        /// <summary>
        /// An async void event handler, so exceptions from the push are not returned to the
        /// dashboard that raised the event.
        /// </summary>
        private async void DashPedido_OnOpenForm(object sender, PedidoForm e)
        {
            await Navigation.PushAsync(e);
        }
        /// <summary>
        /// Returns true when pedi_validade is DBNull or empty text. Otherwise it returns false when
        /// the date is earlier than the current date and time. Because the time is compared too, a
        /// date-only value for today (midnight) already counts as earlier than now and returns
        /// false.
        /// </summary>
        public async Task<bool> ValidadeOrcamento(YsDataRow linha)
        {
            if(!(linha["pedi_validade"] is DBNull) && !string.IsNullOrEmpty(linha["pedi_validade"].ToString()))
            {
                if(Convert.ToDateTime(linha["pedi_validade"]) < DateTime.Now)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Duplicates the row's pedido through PedidoUtil, passing true. A returned id of 0 means
        /// the duplication failed. On success the grid is reloaded with Popular(true) after the
        /// loading dialog has closed, and then the toast is shown.
        /// </summary>
        private async void DuplicarOorçamento(YsDataRow dados)
        {
            int ped;
            using (UserDialogs.Instance.Loading("Aguarde..."))
            {
                await Task.Delay(10);

                ped = await PedidoUtil.DuplicarPedidoAsync(Convert.ToInt32(dados["pedi_id"]), true);
            }

            if (ped != 0)
            {
                await Popular(true);

                UserDialogs.Instance.Toast("Orçamento duplicado com sucesso.", TimeSpan.FromSeconds(3));
            }
            else
            {
                UserDialogs.Instance.Toast("Falha ao duplicar o orçamento.", TimeSpan.FromSeconds(3));
            }
        }
        public override void ManipularConsulta(Data dados)
        {
            dados.AddParameter("@clie_id", UserSession.CustomerID);
        }
        /// <summary>
        /// Sets pedi_status_envio to 'S' for the given pedi_id. Being async void, it cannot be
        /// awaited and its errors do not reach the caller.
        /// </summary>
        private async void MarcarEnviado(int id)
        {
            using (var dados = new Data())
            {
                dados.Sql = @"UPDATE pedido SET pedi_status_envio='S' WHERE pedi_id=@pedi_id";
                dados.AddParameter("@pedi_id", id);
                await dados.ExecuteQuery();
            }
        }
    }
}
