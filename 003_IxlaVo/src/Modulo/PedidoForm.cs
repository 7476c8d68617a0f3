/*
 * Edits a sales order or a quote on top of the base form page for code 17, which supplies fields
 * looked up by column name. The constructor picks up the client, contact, date, type and status
 * fields and links the client choice to the contact field. It also appends two blocks: a cart
 * summary with a button that opens VendaNova, and the payment and delivery pickers. OnAppearing
 * does its setup once: it loads statuses and applies permission locks, runs Popular, recomputes
 * totals on edits, builds delivery options from the showcase record and preselects the payment
 * type from the order's installments. On save, two SQL hooks splice extra columns into the base
 * insert and update statements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DraroVio.UI.Form;
using Xamarin.Forms;
using System.Threading.Tasks;
using DraroVio.Dados.SQLite;
using DLToolkit.Forms.Controls;
using Syncfusion.SfPdfViewer.XForms;
using IxlaVo.YSPages;
using IxlaVo.Classes;
using DraroVio.UI;
using DraroVio.UI.SyncFusion;
using BrinoDor.RegrasNegocio;
using DraroVio.AccessControl;
using Syncfusion.XForms.ComboBox;
using OblaTra.BusinessRules;

namespace IxlaVo.Modulo
{
    public class PedidoForm : SVFormPage
    {
        /// <summary>
        /// Payment type picker: OnAppearing fills it from a fixed list and preselects the document
        /// type of the order's first installment row.
        /// </summary>
        public YsSFAutoComplete cbb;
        /// <summary>
        /// Delivery type picker: its choices come from the showcase's flags, and its default comes
        /// from the basket's single delivery type.
        /// </summary>
        public YsSFAutoComplete cbb2;

        /// <summary>
        /// Zero means the order is not tied to a showcase, and OnAppearing then hides both pickers.
        /// </summary>
        public int VitrineId;
        public int VitrineCestaId;


        public CampoVazio CampoProduto { get; set; }
        public CampoVazio CampoPagamentos { get; set; }
        public CampoEscolha CampoCliente { get; set; }
        public CampoEscolha CampoContato { get; set; }
        public CampoData CampoDataEmissao { get; set; }

        public CampoComboBox CampoTipoPedido { get; set; }
        public CampoComboBox CampoStatus { get; set; }

        /// <summary>
        /// Set in the constructor and cleared at the end of every OnAppearing, so the setup runs
        /// only once. Coming back from the cart page only resets the flag again.
        /// </summary>
        public bool IsFirstOpen { get; set; }

        CampoComboBoxItem selecionado;
        CampoComboBoxItem selecionado2;

        /// <summary>
        /// Used only on edits of quotes, to read the saved status id of the order.
        /// </summary>
        PedidoStatus pedidoStatus { get; set; }

        /// <summary>
        /// Chooses which statuses are listed and which permission pair decides whether the status
        /// can still be changed.
        /// </summary>
        bool IsOrcamento;

        public YsSFTextBox TxtValorTotal { get; set; }
        public YsSFTextBox TxtQtdTotal { get; set; }

        public Label LblValorTotal { get; set; }
        public Label LblQtdeItens { get; set; }

        /// <summary>
        /// Write-only, and it keeps the hidden text box and the visible label in step. "150,00"
        /// gives the box "150,00" and the label "Valor Total: 150,00". A null blanks the box and
        /// leaves the label with just its prefix, since concatenating null adds nothing.
        /// </summary>
        public string ValorTotal
        {
            set
            {
                TxtValorTotal.Text = value == null ? "" : value;
                LblValorTotal.Text = "Valor Total: " + value;
            }
        }

        /// <summary>
        /// Same pattern as ValorTotal, for the item count: "3" gives the label "Quantidade de
        /// Itens: 3".
        /// </summary>
        public string QtdeItens
        {
            set
            {
                TxtQtdTotal.Text = value == null ? "" : value;
                LblQtdeItens.Text = "Quantidade de Itens: " + value;
            }
        }

        /// <summary>
        /// Page code given to the base constructor, which runs before this constructor's body, so
        /// the BuscaCampo lookups below can already find fields by column name.
        /// </summary>
        private const int PAGECODE = 17;

        /// <summary>
        /// An order or quote form; a showcase order names its showcase and basket, whose payment and
        /// delivery choices it offers. The caller sets Operacao and RegistroId to open a saved one.
        /// </summary>
        public PedidoForm(int vitrineId = 0, int vitrineCestaId = 0, bool isOrcamento = false) : base(PAGECODE)
        {
            VitrineId = vitrineId;
            VitrineCestaId = vitrineCestaId;
            IsOrcamento = isOrcamento;
            IsFirstOpen = true;
            pedidoStatus = new PedidoStatus();

            // These are direct casts: a field of another type throws InvalidCastException, while a
            // null lookup stays null. That is why the change handler is attached only when the
            // client field exists.
            CampoCliente = (CampoEscolha)BuscaCampo("pedi_cont_id");
            CampoContato = (CampoEscolha)BuscaCampo("pedi_cola_id");
            CampoDataEmissao = (CampoData)BuscaCampo("pedi_data_cadastro");
            CampoTipoPedido = (CampoComboBox)BuscaCampo("pedi_tipo");
            CampoStatus = (CampoComboBox)BuscaCampo("pedi_pest_id");
            if (CampoCliente != null)
                CampoCliente.OnEscolhaChanged += CampoCliente_OnEscolhaChanged;

            // The cart's totals with the button that opens it, and the showcase's payment and
            // delivery pickers.
            cbb = new YsSFAutoComplete() { Rotulo = "Forma de Pagamento" };
            cbb2 = new YsSFAutoComplete() { Rotulo = "Tipo de Entrega" };
            TxtValorTotal = new YsSFTextBox() { IsVisible = false };
            TxtQtdTotal = new YsSFTextBox() { IsVisible = false };
            LblValorTotal = new Label() { Text = "Valor Total: " };
            LblQtdeItens = new Label() { Text = "Quantidade de Itens: " };
            var btnProdutos = new Button() { Text = "Produtos" };
            btnProdutos.Clicked += Botao_Clicked;
            // The labels show the totals to the user, while the twin text boxes stay hidden. The
            // button comes last in the stack.
            CampoProduto = new CampoVazio() { Conteudo = new StackLayout() { Children = { LblQtdeItens, LblValorTotal, TxtQtdTotal, TxtValorTotal, btnProdutos } } };
            CampoPagamentos = new CampoVazio() { Conteudo = new StackLayout() { Children = { cbb, cbb2 } } };
            // Added after the base form has built its own fields, so both blocks appear below
            // them.
            LayMain.Children.Add(CampoProduto);
            LayMain.Children.Add(CampoPagamentos);
        }

        /// <summary>
        /// All setup sits inside the IsFirstOpen check. Later appearances, such as returning from
        /// VendaNova, skip it and only clear the flag.
        /// </summary>
        protected override async void OnAppearing()
        {
            if (IsFirstOpen)
            {

                Personalizando = false;

                // With global auto-sync on, the form syncs both when it is saved and when it is
                // opened.
                if (DraroVio.Reg.AutoSync)
                    AutoSyncMode = AutoSyncMode.OnSaveAndOnOpen;

                if (IsOrcamento)
                {
                    // Quotes list only statuses of type 'orcamento' or with no type, not deleted,
                    // in pest_ordem order. The last two arguments ask for a "[NENHUM]" entry.
                    CampoStatus.cmb.DataSource = await DataSourceUtil.ObterDataSource("SQL=SELECT pest_id,pest_nome FROM pedido_status WHERE(pest_tipo='orcamento' OR pest_tipo IS NULL) AND excluido = 0 ORDER BY pest_ordem ASC", true, "[NENHUM]");

                    if (this.Operacao == FormOperacao.Editar)
                    {
                        // A result of 0 is treated as no status. Otherwise only the Id of the
                        // preselected item is filled, and its description is left empty.
                        int statusId = await pedidoStatus.SelecionaStatusIdPedido(RegistroId);

                        if (statusId != 0)
                        {
                            CampoStatus.cmb.ItemSelecionado = new CampoComboBoxItem { Descricao = String.Empty, Id = statusId };
                        }
                    }

                    // Quotes check permission (127, 19) and orders check (35, 19). Without it, an
                    // edited record keeps its status locked, but only when a status is already
                    // set, so a record without one can still be given one.
                    if (!await User.CheckPermission(127, 19) && this.Operacao == FormOperacao.Editar)
                    {
                        if (CampoStatus.Valor != null)
                            CampoStatus.cmb.IsEnabled = false;
                    }
                }
                else
                {
                    if (!await User.CheckPermission(35, 19) && this.Operacao == FormOperacao.Editar)
                    {
                        if (CampoStatus.Valor != null)
                            CampoStatus.cmb.IsEnabled = false;
                    }
                }



                // Popular runs on a pool thread but is awaited, so the steps below see the fields
                // already populated.
                await Task.Run(async () =>
                {
                    await Popular();
                });

                if (this.Operacao == FormOperacao.Editar)
                {
                    // On edits, a VendaNova for the saved id gets Page pointing back here before
                    // RepopularTotais(true), so its summary recomputes the totals for this form.
                    VendaNova vendaNova = new VendaNova(RegistroId);
                    vendaNova.Page = this;
                    await vendaNova.Resumo.RepopularTotais(true);
                }

                if (VitrineId != 0)
                {
                    using (Data dados = new Data())
                    {
                        //Regras da vitrine:
                        dados.Sql = @"select * from vitrine where vitr_id=@vitr_id";
                        dados.AddParameter("@vitr_id", VitrineId);
                        Dictionary<string, object> dadosVitrinePre = await dados.GetFirstRow();


                        // Delivery options are built as "Label|Id;" pairs, the same text format as
                        // the payment list given to ObterDataSource. With pickup and delivery
                        // flags set, the result is "Vou Buscar|RetirarLocal;Entregar|Entregar;",
                        // and the trailing ';' is then trimmed.
                        string tipo_entrega = "";
                        if (dadosVitrinePre != null)
                        {
                            if (Convert.ToBoolean(dadosVitrinePre["vitr_retirar_local"]) == true)
                            {
                                tipo_entrega = tipo_entrega + "Vou Buscar|RetirarLocal;";
                            }

                            if (Convert.ToBoolean(dadosVitrinePre["vitr_entrega"]) == true)
                            {
                                tipo_entrega = tipo_entrega + "Entregar|Entregar;";
                            }

                            if (Convert.ToBoolean(dadosVitrinePre["vitr_servir_mesa"]) == true)
                            {
                                tipo_entrega = tipo_entrega + "Servir na Mesa|ServirMesa;";
                            }

                            if (Convert.ToBoolean(dadosVitrinePre["vitr_combinar_entrega"]) == true)
                            {
                                tipo_entrega = tipo_entrega + "Combinar com o Vendedor|Combinar;";
                            }

                            if (Convert.ToBoolean(dadosVitrinePre["vitr_experimentar_loja"]) == true)
                            {
                                tipo_entrega = tipo_entrega + "Experimentar na Loja|ExperimentarLoja;";
                            }

                            if (Convert.ToBoolean(dadosVitrinePre["vitr_fashion_delivery"]) == true)
                            {
                                // The last option has no trailing ';', so the trim below only acts
                                // when an earlier option ends the list.
                                tipo_entrega = tipo_entrega + "Fashion Delivery|FashionDelivery";
                            }

                            // The empty check comes first so Substring is never called on a
                            // zero-length string.
                            if (tipo_entrega != "" && tipo_entrega.Substring(tipo_entrega.Length - 1, 1) == ";")
                            {
                                tipo_entrega = tipo_entrega.Remove(tipo_entrega.Length - 1, 1);
                            }
                        }

                        // The same Data object is reused for a second query that reads the
                        // basket's one delivery type.
                        dados.Sql = "select vice_tipo_entrega from vitrine_cesta where vice_id=@vice_id";
                        dados.AddParameter("@vice_id", VitrineCestaId);
                        Dictionary<string, object> dadosVitrinePreCesta = await dados.GetFirstRow();


                        string cbb2_descricao_default = "";
                        string cbb2_id_default = "";
                        // The basket holds a single value, so at most one branch matches and count
                        // ends at 0 or 1. An empty or unknown type leaves it at 0, which hides the
                        // picker even when the showcase offers options.
                        int count = 0;
                        if (dadosVitrinePreCesta != null)
                        {

                            if (dadosVitrinePreCesta["vice_tipo_entrega"].ToString() == "RetirarLocal")
                            {
                                cbb2_descricao_default = "Vou Buscar";
                                cbb2_id_default = "RetirarLocal";
                                count++;
                            }

                            if (dadosVitrinePreCesta["vice_tipo_entrega"].ToString() == "Entregar")
                            {
                                cbb2_descricao_default = "Entregar";
                                cbb2_id_default = "Entregar";
                                count++;
                            }

                            if (dadosVitrinePreCesta["vice_tipo_entrega"].ToString() == "ServirMesa")
                            {
                                cbb2_descricao_default = "Servir na Mesa";
                                cbb2_id_default = "ServirMesa";
                                count++;
                            }

                            if (dadosVitrinePreCesta["vice_tipo_entrega"].ToString() == "Combinar")
                            {
                                cbb2_descricao_default = "Combinar com o Vendedor";
                                cbb2_id_default = "Combinar";
                                count++;
                            }

                            if (dadosVitrinePreCesta["vice_tipo_entrega"].ToString() == "ExperimentarLoja")
                            {
                                cbb2_descricao_default = "Experimentar na Loja";
                                cbb2_id_default = "ExperimentarLoja";
                                count++;
                            }

                            if (dadosVitrinePreCesta["vice_tipo_entrega"].ToString() == "FashionDelivery")
                            {
                                cbb2_descricao_default = "Fashion Delivery";
                                cbb2_id_default = "FashionDelivery";
                                count++;
                            }
                        }



                        // With no flag set there is nothing to pick, so the picker is hidden
                        // instead of getting an empty source.
                        if (tipo_entrega != "")
                        {
                            cbb2.DataSource = await DataSourceUtil.ObterDataSource(tipo_entrega, true, "[NENHUM]");
                            cbb2.ItemDisplayBinding = "Descricao";
                        }
                        else
                            cbb2.IsVisible = false;

                        if (cbb2_descricao_default != "")
                        {
                            // The preselected item is built with the same label and Id pair as the
                            // matching entry in the options text.
                            cbb2.SelectedItem = new CampoComboBoxItem() { Descricao = cbb2_descricao_default, Id = cbb2_id_default };
                        }

                        if (count == 0)
                            cbb2.IsVisible = false;

                    }
                }

                using (Data dados = new Data())
                {
                    // Reads only the first installment row of the order, and only its document
                    // type.
                    dados.Sql = @"select pepa_tipo_documento from pedido_parcelas where pepa_pedi_id=@pepa_pedi_id";
                    dados.AddParameter("@pepa_pedi_id", RegistroId);
                    var pedido_tipo_documento = await dados.GetFirstRow();

                    // Labels equal Ids here, so a saved document type can be preselected using the
                    // same text for both.
                    cbb.DataSource = await DataSourceUtil.ObterDataSource("Boleto|Boleto;Carnê|Carnê;Cartão de Crédito|Cartão de Crédito;Cartão de Débito|Cartão de Débito;Cheque|Cheque;DARF|DARF;Depósito em Conta Corrente|Depósito em Conta Corrente;Dinheiro|Dinheiro;Duplicata|Duplicata;Débito em conta|Débito em conta;Fatura|Fatura;Nota Promissória|Nota Promissória;PIX|PIX;Transferência entre Contas|Transferência entre Contas;Outros|Outros", true,
                       "[NENHUM]");
                    cbb.ItemDisplayBinding = "Descricao";

                    if (pedido_tipo_documento != null)
                    {
                        // The stored text becomes both the description and the Id of the
                        // preselected item.
                        cbb.SelectedItem = new CampoComboBoxItem() { Descricao = pedido_tipo_documento["pepa_tipo_documento"].ToString(), Id = pedido_tipo_documento["pepa_tipo_documento"].ToString() };
                    }
                }

                // Runs last, so a non-showcase order hides both pickers whatever was set above.
                if (VitrineId == 0)
                {
                    cbb2.IsVisible = false;
                    cbb.IsVisible = false;
                }



            }

            // Outside the first-open block, so it runs on every appearance.
            IsFirstOpen = false;
        }

        /// <summary>
        /// e carries the chosen client id as text. A non-empty value narrows the contact lookup to
        /// that client, and an empty one clears and hides the contact.
        /// </summary>
        private void CampoCliente_OnEscolhaChanged(object sender, string e)
        {
            if (!String.IsNullOrEmpty(e))
            {
                CampoContato.IsVisible = true;

                R35010Retorno retornoCampos = null;
                // A BusinessRuleException leaves retornoCampos null, which skips the contact reset
                // below. A non-numeric e makes Convert.ToInt32 throw FormatException, and that is
                // not caught here.
                try { retornoCampos = DraroVio.BusinessRule.Get<R35010Retorno, int>(new R35010(), System.Convert.ToInt32(e)); } catch (OblaTra.BusinessRules.BusinessRuleException) { }

                if (retornoCampos != null && CampoContato != null)
                {
                    // The previous contact is cleared before the lookup is narrowed, so a contact
                    // of the old client cannot stay selected.
                    CampoContato.Valor = System.DBNull.Value;
                    CampoContato.txt.Text = String.Empty;

                    if (!String.IsNullOrEmpty(e))
                    {
                        CampoContato.IsVisible = true;
                    }

                    // The lookup grid now shows only collaborators of type CONTATO that belong to
                    // the chosen client and are not deleted.
                    CampoContato.MudarConsultaGrid = "SELECT cola_id,cola_nome,cola_email2,cont_nome_fantasia \n                                                FROM colaborador \n                                                INNER JOIN conta ON (cont_id=cola_cont_id)\n                                                WHERE cola_tipo='CONTATO'\n                                                AND colaborador.excluido=0  AND cola_cont_id=" + e + "";

                    // A buyer id above 0 from the rule becomes the preselected contact. Otherwise
                    // the field stays empty.
                    if (retornoCampos.IDComprador > 0)
                    {
                        CampoContato.Valor = retornoCampos.IDComprador;
                        return;
                    }
                }
            }
            else
            {
                CampoContato.Valor = System.DBNull.Value;
                CampoContato.IsVisible = false;
            }
        }

        protected async override Task ManipularSqlSalvar(Data dados)
        {
            dados.Sql = dados.Sql.Replace(@"(pedi_cont_id,", "(pedi_cont_id,pedi_comissao_padrao,pedi_origem,pedi_rascunho,ys_cola_id,")
                .Replace(@"(@pedi_cont_id,", "(@pedi_cont_id,@pedi_comissao_padrao,@pedi_origem,@pedi_rascunho,@ys_cola_id,");

            // Every new order gets commission 0, origin "Vitrine APP", no draft flag and the
            // current user as its creator.
            dados.AddParameter("@pedi_comissao_padrao", 0);
            dados.AddParameter("@pedi_origem", "Vitrine APP");
            dados.AddParameter("@pedi_rascunho", false);
            dados.AddParameter("@ys_cola_id", UserSession.UserID);
        }

        protected async override Task ManipularSqlAtualizar(Data dados)
        {
            // Anchors on "pedi_obs=@pedi_obs" in the base update. Each update also sets commission
            // to 0, clears the draft flag and writes excluido as 0.
            dados.Sql = dados.Sql.Replace(@"pedi_obs=@pedi_obs", "pedi_obs=@pedi_obs,pedi_comissao_padrao=@pedi_comissao_padrao,pedi_rascunho=@pedi_rascunho,excluido=@excluido");

            dados.AddParameter("@pedi_comissao_padrao", 0);
            dados.AddParameter("@pedi_rascunho", false);
            dados.AddParameter("@excluido", 0);
        }

        async void Botao_Clicked(object sender, EventArgs e)
        {
            // An unsaved new order hands this form itself to VendaNova. A saved one passes its id
            // and sets Page back to this form, as OnAppearing does.
            if (this.RegistroId == 0 && this.Operacao == FormOperacao.Novo)
            {
                VendaNova page = new VendaNova(this);
                await Navigation.PushAsync(page);
            }
            else
            {
                VendaNova page = new VendaNova(this.RegistroId);
                page.Page = this;
                await Navigation.PushAsync(page);
            }
           
        }

        async Task bum()
        {
            string campos = @"cont_tipo,
                                    cont_id,
                                    substr((CASE WHEN clie_ident_clie_nome = 0 THEN cont_nome_fantasia ELSE cont_razao_social END),1,1) as cont_nome_primeira_letra,
                                    (CASE WHEN clie_ident_clie_nome = 0 THEN cont_nome_fantasia ELSE cont_razao_social END) AS cont_nome_mostrar,
                                    ('Razão Social: ' || cont_razao_social) as cont_nome,
                                    ('Nome Fantasia: ' || cont_nome_fantasia) as cont_nome_fantasia,
                                    ('CNPJ/CPF: ' || (CASE WHEN cont_cnpj_cpf is NULL THEN 'Sem CNPJ/CPF' ELSE cont_cnpj_cpf END)) as cont_cnpj_cpf,
                                    replace(replace(replace(cont_cnpj_cpf,'.',''),'/',''),'-','') as cont_cnpj_cpf_sem_mascara,
                                    (CASE WHEN cida_nome is NULL THEN '' ELSE 'Cidade-UF: ' || cida_nome || '-' || esta_sigla END) as cont_cidade,
                                    ('Status: ' || cont_status) as cont_status2, esta_sigla as esta_sigla1, cont_status as cont_status1, cont_status";

            if (await IxlaVo.Classes.Vendedor.SouVendedor())
            {
                string sql = await IxlaVo.Classes.Vendedor.ObterSqlClientesDoVendedor(campos, $"cont_nome_mostrar ASC");

                if (string.IsNullOrEmpty(sql))
                {
                    CampoCliente.IsReadOnly = true;
                }
                else
                {
                    sql = sql.Replace("@cola_id", UserSession.UserID.ToString());
                    sql = sql.Replace("@clie_id", UserSession.CustomerID.ToString());
                }

                if (MovelReg.naoEmitirPedidoClienteStatus != string.Empty )
                {
                    sql = sql.Replace("conta.excluido=0", "cont_status != '" + MovelReg.naoEmitirPedidoClienteStatus?.Replace("'", "''") + "' AND conta.excluido=0");
                }

                CampoCliente.MudarConsultaGrid = sql;
            }
            else
            {                
                if (MovelReg.naoEmitirPedidoClienteStatus != string.Empty)
                {
                    string sql = @"SELECT " + campos + @" FROM conta 
                    LEFT JOIN yoursales.cep_cidade ON (cida_id = cont_cida_id)
                    LEFT JOIN yoursales.cep_estado ON(esta_id = cida_esta_id)
                    LEFT JOIN public.cliente ON(clie_id = " + UserSession.CustomerID.ToString() + @")
                    WHERE conta.excluido = 0 AND cont_tipo='CLIENTE' AND cont_status != '" + MovelReg.naoEmitirPedidoClienteStatus?.Replace("'", "''") + "' {0} ORDER BY cont_nome_mostrar ASC";

                    CampoCliente.MudarConsultaGrid = sql;
                }
                else 
                {
                    string sql = CampoCliente.sqlConsulta.Replace("SELECT * FROM (", "").Replace(") WHERE cont_id=@cont_id", "").Replace("@clie_id", UserSession.CustomerID.ToString()).Replace("IN (0,1)","=0");
                    CampoCliente.MudarConsultaGrid = sql;
                }
            }
        }
    }
}
