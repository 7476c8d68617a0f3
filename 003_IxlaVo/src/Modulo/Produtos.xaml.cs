/*
 * A product grid page that lists products from the local SQLite database, builds its query in
 * ManipularConsulta and reacts to row taps in MostrarFormPage. With VitrineId at zero it manages
 * products: a tap opens an action sheet whose options depend on the user's permissions, covering
 * edit, soft delete, duplication with photos, stock update and adding to a showcase. With a
 * nonzero VitrineId it becomes a picker: the query leaves out the ids in IdsProdutosVitrine, a tap
 * opens VitrinePopup for that product, and the wildcard button sends every checked row at once.
 * ManipularConsulta also sets isPreposto, which changes the query's joins and prices.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.UI.GridViewColumns;
using DraroVio.UI;
using DraroVio;
using DraroVio.Dados;
using DraroVio.Dados.SQLite;
using Acr.UserDialogs;
using DraroVio.AccessControl;
using Rg.Plugins.Popup.Extensions;
using System.Linq;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Produtos : YSPages.SVGridPage
    {
        string painel;
        /// <summary>
        /// Set on every ManipularConsulta run from the logged user's cola_tipo; true only when that
        /// value is exactly "PREPOSTO".
        /// </summary>
        bool isPreposto { get; set; }
        private System.Data.DataTable dataTable;
        /// <summary>
        /// Starts true and is cleared in OnDisappearing, so it stays true only until the page has
        /// disappeared once.
        /// </summary>
        public bool IsFirstOpen { get; set; } = true;
        /// <summary>
        /// Nonzero switches the page into picker mode: the "new" button is hidden,
        /// ManipularConsulta uses the filtered query and row taps skip the action sheet.
        /// </summary>
        public int VitrineId { get; set; }
        /// <summary>
        /// Comma-separated product ids; ManipularConsulta keeps only the all-digit entries before
        /// putting them into the NOT IN list.
        /// </summary>
        public string IdsProdutosVitrine { get; set; }
        public VitrineProdutos parent;
        /// <summary>
        /// Picker-mode constructor; with the default vitrineId of 0 it behaves like the
        /// parameterless one, apart from storing the parent page.
        /// </summary>
        public Produtos(VitrineProdutos page, int vitrineId = 0, string idsProdutoVitrine = "") : base(78)
        {
            InitializeComponent();
            parent = page;
            VitrineId = vitrineId;
            IdsProdutosVitrine = idsProdutoVitrine;

            // In picker mode new products cannot be created from here, only chosen.
            if (vitrineId != 0)
            {
                MostrarBotaoNovo = false;
            }

            this.ModoExibicao = GridPageModoExibicao.Grid;
            this.CampoDescricao = "prod_descricao";

            // The wildcard button is shown in both constructors; its click handler sends the
            // checked rows to VitrinePopup.
            this.BtnCoringa.ImageSource = FontAwesome.Get("\uF54E", Color.White);
            this.BtnCoringa.IsVisible = true;
        }
        /// <summary>
        /// Leaves VitrineId at 0 and IdsProdutosVitrine null, so the page runs in plain
        /// product-management mode.
        /// </summary>
        public Produtos() : base(78)
        {
            InitializeComponent();
            this.ModoExibicao = GridPageModoExibicao.Grid;
            this.CampoDescricao = "prod_descricao";
            this.BtnCoringa.ImageSource = FontAwesome.Get("\uF54E", Color.White);
            this.BtnCoringa.IsVisible = true;
        }
        public async override void btnCoringa_Clicked(object sender, EventArgs e)
        {
            // "selecionado" holds the text 'false' from the wrapping SELECT in ManipularConsulta,
            // so only rows switched to "true" are picked.
            var x = DataSource.Where(l => l["selecionado"].ToString() == "true");
            // With nothing checked the user only gets a toast and no popup opens.
            if (x.Count() == 0)
            {
                YsToast.Toast("Selecione algum produto antes de adicionar a vitrine!", 4, Acr.UserDialogs.ToastPosition.Bottom);
                return;
            }

            // Product id 0 is passed because the chosen rows travel in x instead of a single id.
            await Navigation.PushPopupAsync(new VitrinePopup(this, 0, VitrineId, x));
        }

        protected async override System.Threading.Tasks.Task OnPostAppearing()
        {
            await base.OnPostAppearing();
            // Only in picker mode and only when the filtered list is empty, the default
            // empty-state text is replaced and the subtitle cleared.
            if (VitrineId != 0 && DataSourceFiltrado.Count() == 0)
            {
                MensagemNenhumRegistroSubTitulo = "";
                MensagemNenhumRegistroTitulo = "Nenhum produto para adicionar na Vitrine.";
            }
        }

        public async override Task AoPopularColuna(YsDataRow linha, ColunaBaseView coluna)
        {
            // Rows with no prod_status key leave the column's icon as it was.
            if (linha != null && linha.ContainsKey("prod_status"))
            {
                // Status "IN" gets a gray icon; any other status sets the icon to null, so only IN
                // rows carry it. Column types other than the two below are left unchanged.
                if (linha["prod_status"].ToString() == "IN")
                {
                    if (coluna != null)
                    {
                        if (coluna is ColunaLadoALado)
                        {
                            ((ColunaLadoALado)coluna).Icone.Source = FontAwesome.Get("\uF656", Color.DarkGray);
                        }
                        else if (coluna is ColunaSimples)
                        {
                            ((ColunaSimples)coluna).Icone.Source = FontAwesome.Get("\uF656", Color.DarkGray);
                        }
                    }                 
                }
                else
                {
                    if (coluna != null)
                    {
                        if (coluna is ColunaLadoALado)
                        {
                            ((ColunaLadoALado)coluna).Icone.Source = null;
                        }
                        else if (coluna is ColunaSimples)
                        {
                            ((ColunaSimples)coluna).Icone.Source = null;

                        }
                    }
                }
            }
        }


        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            IsFirstOpen = false;
        }

        /// <summary>
        /// Three paths: a null row opens an empty insert form, a row in management mode opens the
        /// action sheet, and a row in picker mode goes straight to VitrinePopup.
        /// </summary>
        public async override Task MostrarFormPage(YsDataRow linha = null)
        {
            if (linha == null)
            {
                ProdutoForm page = new ProdutoForm();
                page.Operacao = DraroVio.UI.Form.FormOperacao.Insert;
                page.Title = "Novo Produto";
                page.GridPage = this;

                await Navigation.PushAsync(page);
            }
            else if (VitrineId == 0)
            {

                bool podeExcluir = true;
                bool podeEditar = true;

                // Valida se o colaborador pode excluir todos os produtos, apenas os que o colaborador criou ou não pode excluir nenhum
                var respostaExcluir = await User.CheckPermissionRestrict(ModuleId, (int)YSPages.Funcao.Excluir);
                if (respostaExcluir.Item1 == false)
                {
                    //Sem permissão para excluir
                    podeExcluir = false;
                }

                // Example: (true, true) with a product whose ys_cola_id is 5 while
                // UserSession.UserID is 8 turns podeExcluir false; (true, false) keeps it true
                // without reading the database.
                if (respostaExcluir.Item1 && respostaExcluir.Item2)
                {
                    //Tem restrição no colaborador, por isso tem que verificar
                    using (Data dados = new Data())
                    {
                        dados.Sql = "select ys_cola_id from produto where prod_id=@prod_id";
                        dados.AddParameter("@prod_id", linha["prod_id"]);
                        int produtoCriadoPorColaboradorId = await dados.GetInteger();
                        if (UserSession.UserID != produtoCriadoPorColaboradorId)
                        {
                            //O produto não foi criado pelo colaborador que está logado
                            podeExcluir = false;
                        }
                    }
                }

                // Valida se o colaborador pode editar todos os produtos, apenas os que o colaborador criou ou não pode editar nenhum
                var respostaEditar = await User.CheckPermissionRestrict(ModuleId, (int)YSPages.Funcao.Editar);
                if (respostaEditar.Item1 == false)
                {
                    //Sem permissão para editar
                    podeEditar = false;
                }

                if (respostaEditar.Item1 && respostaEditar.Item2)
                {
                    //Tem restrição no colaborador, por isso tem que verificar
                    using (Data dados = new Data())
                    {
                        dados.Sql = "select ys_cola_id from produto where prod_id=@prod_id";
                        dados.AddParameter("@prod_id", linha["prod_id"]);
                        int produtoCriadoPorColaboradorId = await dados.GetInteger();

                        if (UserSession.UserID != produtoCriadoPorColaboradorId)
                        {
                            //O produto não foi criado pelo colaborador que está logado
                            podeEditar = false;
                        }
                    }
                }

                // Options fill in a fixed order: Editar, Excluir, Duplicar, Atualizar Estoque,
                // Adicionar na Vitrine. Duplicar and Atualizar Estoque are always added, so at
                // most five of the six slots get a label.
                string[] opcoes = new string[6];
                int cont = 0;
                if (podeEditar)
                {
                    opcoes[cont] = "Editar";
                    cont++;
                }

                if (podeExcluir)
                {
                    opcoes[cont] = "Excluir";
                    cont++;
                }

                opcoes[cont] = "Duplicar";
                cont++;

                opcoes[cont] = "Atualizar Estoque";
                cont++;

                // Both Editar and Inserir on id 20008 must pass; the Inserir check runs only after
                // Editar succeeds.
                var validaAdicionarNaVitrine = await DraroVio.AccessControl.User.CheckPermission(20008, (int)YSPages.Funcao.Editar);
                if (validaAdicionarNaVitrine)
                {
                    validaAdicionarNaVitrine = await DraroVio.AccessControl.User.CheckPermission(20008, (int)YSPages.Funcao.Inserir);
                }

                if (validaAdicionarNaVitrine)
                {
                    opcoes[cont] = "Adicionar na Vitrine";
                    cont++;
                }

                // The chosen label is matched in the switch below; "Cancelar" or a dismissal lands
                // in default and does nothing.
                string resposta = await DisplayActionSheet("O que deseja fazer?", "Cancelar", null, opcoes);

                switch (resposta)
                {
                    case "Editar":
                        // The loading dialog stays open until the form has been filled by Popular
                        // and pushed, and closes when the using block ends.
                        using (UserDialogs.Instance.Loading("Aguarde...", null, null, true))
                        {
                            await Task.Delay(50);

                            var page = new ProdutoForm();
                            page.RegistroId = Convert.ToInt32(linha["prod_id"]);
                            page.Operacao = DraroVio.UI.Form.FormOperacao.Update;
                            page.GridPage = this;
                            await page.Popular();
                            await Navigation.PushAsync(page);
                        }

                        break;

                    case "Excluir":
                        // CampoDescricao was set to "prod_descricao" in the constructor, so the
                        // product's description is shown in the question.
                        string mensagem = string.Format("Tem certeza que deseja excluir o produto {0}?", linha[CampoDescricao]);
                        if (await DisplayAlert("Produto", mensagem, "Sim", "Não"))
                        {
                            // Showcase links are flagged excluido=1 only after ExcluirRegistro
                            // reports success, so a failed delete leaves them untouched.
                            if (await ExcluirRegistro(Convert.ToInt32(linha["prod_id"])))
                            {

                                using (Data dados = new Data())
                                {
                                    dados.Sql = @"UPDATE vitrine_produto SET excluido=1 WHERE vipr_prod_id=@vipr_prod_id";
                                    dados.AddParameter("@vipr_prod_id", Convert.ToInt32(linha["prod_id"]));
                                    await dados.ExecuteQuery();
                                }
                            }
                        }
                        break;
                    case "Adicionar na Vitrine":
                        await Navigation.PushPopupAsync(new VitrinePopup(this, Convert.ToInt32(linha["prod_id"].ToString()), VitrineId));
                        break;
                    case "Duplicar":
                        if (await DisplayAlert("Duplicar Produto", string.Format("Tem certeza que deseja duplicar o produto {0}?", linha["prod_descricao"]), "Sim", "Não"))
                        {
                            using (UserDialogs.Instance.Loading("Duplicando produto", null, null, true))
                            {
                                await Task.Delay(50);

                                using (Data dados = new Data())
                                {
                                    // The product copy and its photo copies run in one transaction
                                    // so they are committed together.
                                    await dados.BeginTransaction();

                                    // Every listed column is copied as is, including ys_cola_id,
                                    // prod_codigo and excluido, so the duplicate keeps the
                                    // source's creator and code and gets only a new prod_id.
                                    dados.Sql = @"INSERT INTO produto (ys_cola_id, excluido, prod_cont_id, prod_codigo, prod_descricao, prod_preco, prod_embalagem, prod_unidade, prod_sub_tributaria, prod_obs, prod_status, prod_ipi, prod_comissao, prod_cod_barras, prod_prca_id, prod_peso, prod_tapr_id, prod_cxgr_grade, prod_estoque_minimo, prod_cor, prod_ncm, prod_ipi_reais, prod_peso_liquido, prod_promocao, prod_codigo_original, prod_altura, prod_largura, prod_comprimento, prod_marca, prod_detalhes, prod_especificacao, prod_modelo, prod_moeda, prod_nfit_id, prod_nfcf_id, prod_codigo_fornecedor, prod_cnpj_cpf_fornecedor, prod_estoque, prod_cest, prod_data_lancamento, prod_cod_barras_trib, prod_localizacao_estoque, prod_origem, prod_video_url, prod_codigo_beneficio_fiscal, prod_espessura, prod_referencia, prod_margem, prod_custo_medio, prod_calculo_custo_medio, prod_markup, prod_markup_formula, prod_estoque_inicial, prod_custo_medio_anterior, prod_margem_seguranca, prod_margem_minima, prod_esre_id, prod_cod_barras_interno, prod_url_site, prod_tamanho, prod_referencia_agrupamento, prod_prpr_id)
                                                            SELECT ys_cola_id, excluido, prod_cont_id, prod_codigo, prod_descricao, prod_preco, prod_embalagem, prod_unidade, prod_sub_tributaria, prod_obs, prod_status, prod_ipi, prod_comissao, prod_cod_barras, prod_prca_id, prod_peso, prod_tapr_id, prod_cxgr_grade, prod_estoque_minimo, prod_cor, prod_ncm, prod_ipi_reais, prod_peso_liquido, prod_promocao, prod_codigo_original, prod_altura, prod_largura, prod_comprimento, prod_marca, prod_detalhes, prod_especificacao, prod_modelo, prod_moeda, prod_nfit_id, prod_nfcf_id, prod_codigo_fornecedor, prod_cnpj_cpf_fornecedor, prod_estoque, prod_cest, prod_data_lancamento, prod_cod_barras_trib, prod_localizacao_estoque, prod_origem, prod_video_url, prod_codigo_beneficio_fiscal, prod_espessura, prod_referencia, prod_margem, prod_custo_medio, prod_calculo_custo_medio, prod_markup, prod_markup_formula, prod_estoque_inicial, prod_custo_medio_anterior, prod_margem_seguranca, prod_margem_minima, prod_esre_id, prod_cod_barras_interno, prod_url_site, prod_tamanho, prod_referencia_agrupamento, prod_prpr_id FROM produto WHERE prod_id = @prod_id";
                                    dados.AddParameter("@prod_id", linha["prod_id"]);
                                    await dados.ExecuteQuery();

                                    // last_insert_rowid() must run right after the INSERT on the
                                    // same connection to return the new product's id.
                                    dados.Sql = "SELECT last_insert_rowid()";
                                    int prod_id = await dados.GetInteger();

                                    // The new id is written into the SELECT as a literal, so each
                                    // copied photo row points at the duplicate. Photos already
                                    // flagged excluido are copied with that flag.
                                    dados.Sql = string.Format(@"INSERT INTO produto_foto (ys_cola_id, excluido, prfo_nome, prfo_tamanho, prfo_nome_original, prfo_url, prfo_url_thumb, prfo_ordem, prfo_prod_id)
                                                                  SELECT ys_cola_id, excluido, prfo_nome, prfo_tamanho, prfo_nome_original, prfo_url, prfo_url_thumb, prfo_ordem, {0} FROM produto_foto WHERE prfo_prod_id = @prfo_prod_id", prod_id);
                                    dados.AddParameter("@prfo_prod_id", linha["prod_id"]);
                                    await dados.ExecuteQuery();

                                    dados.CommitTransaction();

                                    // After the commit the duplicate opens in Update mode so the
                                    // user can edit the copy straight away.
                                    var page = new ProdutoForm();
                                    page.RegistroId = prod_id;
                                    page.Operacao = DraroVio.UI.Form.FormOperacao.Update;
                                    page.GridPage = this;
                                    await page.Popular();
                                    await Navigation.PushAsync(page);
                                }
                            }
                        }
                        break;
                    case "Atualizar Estoque":
                        using (Data dados = new Data())
                        {
                            //Verifica se o produto está no modo inserir (SQLite Plus)
                            dados.Sql = "select ys_sync from produto where prod_id=@prod_id and ys_sync = 'INSERT'";
                            dados.AddParameter("@prod_id", Convert.ToInt32(linha["prod_id"].ToString()));
                            var produtoInserir = await dados.GetFirstRow();

                            if (produtoInserir != null)
                            {
                                YsToast.Toast("Não é possível atualizar o estoque de um produto ainda não sincronizado", 4, Acr.UserDialogs.ToastPosition.Bottom);
                                break;
                            }
                        }
                        // The stock popup opens only when the device reports internet access; it
                        // receives the product id and the prod_preco text from the grid row.
                        if (Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
                        {
                            await Navigation.PushPopupAsync(new EstoquePopup(Convert.ToInt32(linha["prod_id"].ToString()), Convert.ToDecimal(linha["prod_preco"].ToString())));
                        }
                        else
                        {
                            YsToast.Toast("Não é possível atualizar o estoque sem internet, verifique sua conexão!", 4, Acr.UserDialogs.ToastPosition.Bottom);
                            break;
                        }

                        break;
                    default:
                        break;
                }
            }
            else
            {
                // Picker mode: a tap adds just this product, with no permission checks or action
                // sheet.
                await Navigation.PushPopupAsync(new VitrinePopup(this, Convert.ToInt32(linha["prod_id"].ToString()), VitrineId));
            }
        }


        /// <summary>
        /// Builds dados.Sql in steps: read the user's type, choose the base query by mode, adjust
        /// it for a preposto and for inactive products, then wrap it with the extra display
        /// columns.
        /// </summary>
        public async override void ManipularConsulta(Data dados)
        {
            //Verificar se o PREPOSTO esta logado, caso esteja tera que aplicar a comissão nos preços dos produtos que ele ver
            dados.Sql = @"SELECT cola_tipo
                                  FROM colaborador
                                  WHERE cola_id=@cola_id";
            dados.AddParameter("@cola_id", UserSession.UserID);
            if ((await dados.GetFirstRow())["cola_tipo"].ToString() == "PREPOSTO")
            {
                isPreposto = true;
            }
            else
            {
                isPreposto = false;
            }

            // Example: "12, 7,abc,,3" becomes "12,7,3"; blanks and non-digit entries are dropped,
            // and a null value gives an empty string.
            string idsProdutosVitrine = string.Join(",", (IdsProdutosVitrine ?? "").Split(',').Select(i => i.Trim()).Where(i => i.Length > 0 && i.All(char.IsDigit)));

            // Picker-mode query: same as SQLCompleto plus the vitrine_produto join and the NOT IN
            // filter on the cleaned ids.
            string sql = @"SELECT prod_id,prod_codigo,prod_descricao, REPLACE(printf('%.'||f.cont_casas_decimais||'f',prod_preco),'.', ',') as prod_preco, IFNULL(prod_preco, 0) as prod_preco_ordenacao,
                              ('R$ ' || (REPLACE(printf('%.'||f.cont_casas_decimais||'f',prod_preco),'.', ','))) as prod_preco2,
                              f.cont_nome_fantasia,prca_nome,prca_id,prod_status,prca_nome,prod_ipi,prst_valor,prod_embalagem,prod_unidade,prod_peso,prod_peso_liquido,f.cont_validar_embalagem as validarEmbalagem,tapr_nome, (CASE WHEN prca_nome is null THEN 'Sem Categoria' ELSE prca_nome END) as prod_estoque,
                                  GROUP_CONCAT(prfo_url,',') as prfo_url
                                  FROM produto
                                  INNER JOIN conta AS f ON (f.cont_id = prod_cont_id)
                                  LEFT JOIN preposto_x_fornecedor ON (pxfo_cont_id=f.cont_id AND pxfo_cola_id=@pxfo_cola_id)
                                  LEFT JOIN produto_foto ON (prfo_prod_id = prod_id AND produto_foto.excluido<>1)
                                  LEFT JOIN produto_categoria ON (prca_id = prod_prca_id AND produto_categoria.excluido = 0)
                                  LEFT JOIN produto_st ON (prod_id = prst_prod_id)
                                  LEFT JOIN tabela_preco ON (tapr_id = prod_tapr_id)
                                  LEFT JOIN colaborador ON (cola_id = produto.ys_cola_id)
                                  LEFT JOIN vitrine_produto ON (vipr_prod_id = prod_id)
                                  WHERE produto.excluido=0 AND f.excluido=0 AND prod_status='AT' AND prod_id NOT IN (" + idsProdutosVitrine + ") {0} GROUP BY prod_id,prod_codigo,prod_descricao,prod_preco,f.cont_nome_fantasia,prca_nome,prca_id,tapr_nome";

            // Prices are printed with the supplier's cont_casas_decimais, then the dot becomes a
            // comma. Example: 2 decimals and 12.5 give "12.50", then "12,50" and "R$ 12,50".
            // prod_preco_ordenacao keeps the number for sorting, 0 when null; prod_estoque holds
            // the category name or 'Sem Categoria'; photo URLs are joined with commas.
            string SQLCompleto = @"SELECT prod_id,prod_codigo,prod_descricao, REPLACE(printf('%.'||f.cont_casas_decimais||'f',prod_preco),'.', ',') as prod_preco, IFNULL(prod_preco, 0) as prod_preco_ordenacao,
                              ('R$ ' || (REPLACE(printf('%.'||f.cont_casas_decimais||'f',prod_preco),'.', ','))) as prod_preco2,
                              f.cont_nome_fantasia,prca_nome,prca_id,prod_status,prca_nome,prod_ipi,prst_valor,prod_embalagem,prod_unidade,prod_peso,prod_peso_liquido,f.cont_validar_embalagem as validarEmbalagem,tapr_nome, (CASE WHEN prca_nome is null THEN 'Sem Categoria' ELSE prca_nome END) as prod_estoque,
                                  GROUP_CONCAT(prfo_url,',') as prfo_url
                                  FROM produto
                                  INNER JOIN conta AS f ON (f.cont_id = prod_cont_id)
                                  LEFT JOIN preposto_x_fornecedor ON (pxfo_cont_id=f.cont_id AND pxfo_cola_id=@pxfo_cola_id)
                                  LEFT JOIN produto_foto ON (prfo_prod_id = prod_id AND produto_foto.excluido<>1)
                                  LEFT JOIN produto_categoria ON (prca_id = prod_prca_id AND produto_categoria.excluido = 0)
                                  LEFT JOIN produto_st ON (prod_id = prst_prod_id)
                                  LEFT JOIN tabela_preco ON (tapr_id = prod_tapr_id)
                                  LEFT JOIN colaborador ON (cola_id = produto.ys_cola_id)
                                  WHERE produto.excluido=0 AND f.excluido=0 AND prod_status='AT' {0}
                                  GROUP BY prod_id,prod_codigo,prod_descricao,prod_preco,f.cont_nome_fantasia,prca_nome,prca_id,tapr_nome";

            if (VitrineId != 0)
            {
                dados.Sql = sql;
            }
            else
            {
                dados.Sql = SQLCompleto;
            }

            //Se o colaborador for um preposto aplica a comissão na consulta
            if (isPreposto)
            {
                // INNER JOIN limits a preposto to suppliers linked to them in
                // preposto_x_fornecedor.
                dados.Sql = dados.Sql.Replace("LEFT JOIN preposto_x_fornecedor", "INNER JOIN preposto_x_fornecedor");
                // The text ",prod_preco)" appears only in the two printf calls, so only the
                // displayed prices change, not prod_preco_ordenacao. Example: price 100 and
                // pxfo_tabela 10 give 100 + 100*10*0.01 = 110.
                dados.Sql = dados.Sql.Replace(",prod_preco)", ",(prod_preco + (prod_preco * (CASE WHEN preposto_x_fornecedor.pxfo_tabela = 0 THEN 0 ELSE preposto_x_fornecedor.pxfo_tabela END)) * 0.01 ))");
            }

            // Added in every case because both query texts reference @pxfo_cola_id in the preposto
            // join.
            dados.AddParameter("@pxfo_cola_id", UserSession.UserID);

            // A global flag widens the status filter to inactive products, which AoPopularColuna
            // then marks with the gray icon.
            if(IxlaVo.Classes.MovelReg.mostrarProdutoInativo)
            {
                dados.Sql = dados.Sql.Replace("prod_status='AT'", "(prod_status='AT' OR prod_status='IN')");
            }

            // Wraps the query as a subquery, adding a selecionado column that starts as 'false'
            // for the wildcard button and the display mode as an integer.
            dados.Sql = @"SELECT 'false' " +
                string.Format(@"AS selecionado, '{0}' AS modo_exibicao, * FROM ({1})", (int)ModoExibicao, dados.Sql);



            dados.Sql = @"SELECT 'false' " +
            string.Format(@"AS selecionado, '{0}' AS modo_exibicao, * FROM ({1})", (int)ModoExibicao, dados.Sql);


        }
    }
}
