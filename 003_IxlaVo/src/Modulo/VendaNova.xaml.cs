/*
 * Lists products in gallery form so the user can build a sale: a summary control at the top of the
 * page collects the chosen items, and each product cell shows a check mark once its id is among
 * those items. When a product is opened, one unit is added to the summary, a short toast confirms
 * it, and the cell last recorded by ColunaSelecionada is redrawn so its mark appears at once. Cell
 * icons are decided in AoPopularColuna from the row's status and from Resumo.Items, so that list
 * is the state both paths read.
 */
using System;
using System.Linq;
using IxlaVo.Classes;
using System.Threading.Tasks;
using DraroVio;
using DraroVio.UI;
using DraroVio.Dados;
using Acr.UserDialogs;
using DraroVio.UI.GridViewColumns;
using IxlaVo.Modulo.Controles;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VendaNova : GridPage
    {
        #region Propriedades

        public PedidoForm Page;

        /// <summary>
        /// Placed in LayoutSuperior and given this page as Pagina; its Items list decides which
        /// cells get a check mark.
        /// </summary>
        public VendaResumo Resumo { get; set; } = new VendaResumo();

        public Boolean FirstOpen { get; set; } = true;

        #endregion

        #region Contrutores

        /// <summary>
        /// Last tapped cell and row, both null until ColunaSelecionada first runs; MostrarFormPage
        /// reads them to redraw that cell after adding.
        /// </summary>
        private ColunaBaseView colunaSelecionada;
        private YsDataRow linhaSelecionada;

        public VendaNova(PedidoForm page = null) : base(88)
        {
            InitializeComponent();

            // Gallery mode with the new and delete buttons hidden and multi-selection off, so a
            // tap only adds a product.
            ModoExibicao = GridPageModoExibicao.Galeria;
            Page = page;

            MostrarBotaoNovo = false;
            BtnExcluir.IsVisible = false;

            SelecionarItens = false;

            Resumo.Pagina = this;

            SelecaoAtiva = false;
            LayoutSuperior.Children.Add(Resumo);

            MensagemNenhumRegistroTitulo = "Nenhum produto cadastrado para vender :(";
            MensagemNenhumRegistroSubTitulo = "Cadastre um produto antes de fazer uma venda.";
        }

        /// <summary>
        /// Waits synchronously for CarregarPedido, so the summary already holds the order's items
        /// when the constructor returns.
        /// </summary>
        public VendaNova(Int32 idPedido) : this((PedidoForm)null)
        {
            Resumo.CarregarPedido(idPedido).Wait();
        }

        /// <summary>
        /// A cell with prod_status "IN" first gets the DarkGray icon; a product found in
        /// Resumo.Items then gets a check mark. ColunaLadoALado keeps the mark in its own
        /// IconeSelecionado, so both icons show. ColunaSimples has a single Icone, so the check
        /// replaces the DarkGray icon.
        /// </summary>
        public async override Task AoPopularColuna(YsDataRow linha, ColunaBaseView coluna)
        {
            Boolean ehPromocao = false;

            if (linha != null)
            {
                if (linha.ContainsKey("prod_status"))
                {
                    if (linha["prod_status"].ToString() == "IN")
                    {
                        ehPromocao = true;

                        if (coluna != null)
                        {
                            if (coluna is ColunaLadoALado colunaLadoALado)
                                colunaLadoALado.Icone.Source = FontAwesome.Get("\uF656", Xamarin.Forms.Color.DarkGray);
                            else if (coluna is ColunaSimples colunaSimples)
                                colunaSimples.Icone.Source = FontAwesome.Get("\uF656", Xamarin.Forms.Color.DarkGray);
                        }
                    }
                    else
                    {
                        if (coluna != null)
                        {
                            if (coluna is ColunaLadoALado colunaLadoALado)
                                colunaLadoALado.Icone.Source = null;
                            else if (coluna is ColunaSimples colunaSimples)
                                colunaSimples.Icone.Source = null;
                        }

                    }
                }

                if (linha.ContainsKey("prod_id"))
                {
                    // Matches on prod_id converted to Int32 against each item's IdProduto; a
                    // duplicate id still yields only the first match.
                    var item = Resumo.Items.AsEnumerable().Where(l => Convert.ToInt32(linha["prod_id"]) == l.IdProduto).FirstOrDefault();

                    if (item != null)
                    {
                        if (coluna is ColunaLadoALado colunaLadoALado)
                        {
                            colunaLadoALado.IconeSelecionado.Source = FontAwesome.Get("\uF00C", Xamarin.Forms.Color.Black, 30);
                            colunaLadoALado.IconeSelecionado.IsVisible = true;
                        }
                        else if (coluna is ColunaSimples colunaSimples)
                            colunaSimples.Icone.Source = FontAwesome.Get("\uF00C", Xamarin.Forms.Color.Black, 25);
                    }
                    else
                    {
                        if (coluna is ColunaLadoALado colunaLadoALado)
                        {
                            colunaLadoALado.IconeSelecionado.Source = null;
                            colunaLadoALado.IconeSelecionado.IsVisible = false;
                        }
                        else if (coluna is ColunaSimples colunaSimples)
                        {
                            // Clears the shared Icone only when the row is not "IN", so an
                            // unselected "IN" product keeps its DarkGray icon.
                            if (!ehPromocao)
                                colunaSimples.Icone.Source = null;
                        }
                    }

                }
            }
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // Repopulates on every appearance, so the check marks follow whatever the summary
            // holds at that moment.
            await RePopular();
        }

        public async override Task ColunaSelecionada(YsDataRow info, ColunaBaseView colunaBaseView)
        {
            colunaSelecionada = colunaBaseView;
            linhaSelecionada = info;
        }

        protected async override Task OnPostAppearing()
        {
            // Counts DataSourceFiltrado, so the title shows how many products pass the current
            // filter.
            Titulo = $"Produtos ({DataSourceFiltrado.Count()})";
        }

        #endregion

        #region Popular 

        public async override Task MostrarFormPage(YsDataRow linha = null)
        {

            if (linha != null)
            {
                // One-second toast at the bottom naming the product.
                ToastConfig config = new ToastConfig($"\"{linha["prod_descricao"].ToString()}\" adicionado à venda.");
                config.Position = ToastPosition.Bottom;
                config.Duration = TimeSpan.FromSeconds(1);

                // Adds one unit at prod_preco; the toast appears only after this await completes.
                await Resumo.AdicionarProduto(linha["prod_descricao"].ToString(),
                                              Convert.ToInt32(linha["prod_id"]),
                                              Convert.ToDecimal(linha["prod_preco"]),
                                              1);

                UserDialogs.Instance.Toast(config);

                // Only the recorded cell is redrawn; with no tap recorded, only the summary
                // changes.
                if (colunaSelecionada != null && linhaSelecionada != null)
                {
                    await AoPopularColuna(linhaSelecionada, colunaSelecionada);
                }
            }
        }

        #endregion
    }
}
