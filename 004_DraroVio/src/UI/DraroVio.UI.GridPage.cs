/*
 * Shows a configurable, searchable list of database rows whose query, title, columns, permissions
 * and edit form all come from the mobile.grade and mobile.grade_coluna tables, looked up by
 * GridId. On first appearance the page builds its toolbar, then montarGrade reads the grid
 * metadata and permissions, makes sure the user has layout rows for every column, loads the active
 * columns and resolves the form page type before calling Popular. Popular wraps the grid query
 * with extra columns, restricts it to the records the user may see and loads it into Source.
 * RePopular, or Busca when typing, then applies filters, text search and sorting, and switches
 * between the list and an empty-state panel. Every loaded row carries a "selecionado" string flag
 * that selection, edit, delete and custom actions read back. Virtual hooks let derived pages alter
 * the query, react to taps and add menu actions.
 */
namespace DraroVio.UI
{
    using Acr.UserDialogs;
    using DLToolkit.Forms.Controls;
    using Lottie.Forms;
    using Plugin.Permissions;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using DraroVio.AccessControl;
    using DraroVio.CustomControls;
    using DraroVio.CustomControls.DataTemplates;
    using DraroVio.Dados;
    using DraroVio.Dados.SQLite;
    using DraroVio.Logs;
    using DraroVio.UI.Chart;
    using DraroVio.UI.Extensions;
    using DraroVio.UI.Form;
    using DraroVio.UI.GridViewColumns;
    using DraroVio.UI.GridViewFilters;
    using OblaTra.Client.Mobile;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GridPageV2 : AuthPage
    {
        /// <summary>
        /// Query text of the grid, taken from grad_sql_consulta unless sqlAlterado is set; it may
        /// hold a "{0}" placeholder that RestringirConsulta2 replaces with a row restriction.
        /// </summary>
        public string sql;
        /// <summary>
        /// Name of the primary-key column: row ids are read from it, and it is concatenated into
        /// the permission-check SQL.
        /// </summary>
        private string chavePrimaria;
        /// <summary>
        /// grad_titulo as loaded; when Titulo is empty, the page title is this text followed by the
        /// row count in parentheses.
        /// </summary>
        public string tituloOriginal;
        public bool CarregamentoPesado = false;
        /// <summary>
        /// Set at the start of montarGrade so the grid is built only once; configurarListView also
        /// skips its work while this is true, unless it is forced.
        /// </summary>
        public bool gradeMontada = false;
        /// <summary>
        /// Only null-checked and read here; when it is set, its filters are applied before the
        /// search and it is cleared on a forced reload.
        /// </summary>
        private GridFilterPage paginaFiltro;
        /// <summary>
        /// The value "Masculino" selects masculine article and word endings in every generated
        /// message; any other value, including null, gives the feminine forms.
        /// </summary>
        private string entidadeGenero;
        public string entidadeNome;
        public string entidadeNomePlural;
        private string sqlExclusao;
        /// <summary>
        /// Type name part of FormPageUrl, without any "(n)" suffix.
        /// </summary>
        private string nomeTipoForm;
        /// <summary>
        /// Form type resolved by name in montarGrade; when it stays null, MostrarFormPage opens
        /// nothing.
        /// </summary>
        private Type formPageType;
        /// <summary>
        /// Replaced by a new instance every time MostrarFormPage runs.
        /// </summary>
        private FormPage formPage;

        public DateTime searchTime { get; set; }

        public string TextoBusca { get; private set; }

        private bool FiltroOpening = false;
        /// <summary>
        /// While true, OnAppearing skips building and OnDisappearing keeps OpenFromStart, so
        /// returning from a filter screen does not rebuild the page; OnAppearing resets it to
        /// false.
        /// </summary>
        public bool Filtrando = false;

        public string TabelaNome { get; private set; }

        private GridPageModoExibicao modoExibicao;

        /// <summary>
        /// True while selection mode is on: taps toggle a row's flag, the action bar counts
        /// selected rows and the back button leaves the mode.
        /// </summary>
        public bool selecting = false;

        /// <summary>
        /// When non-empty, replaces the whole generated delete-confirmation question.
        /// </summary>
        public string MsgSolicitarExclusao = null;
        /// <summary>
        /// When non-empty, replaces the generated toast shown after ExcluirRegistro succeeds.
        /// </summary>
        public string MsgExcluidoOverride = null;

        /// <summary>
        /// Row column whose value is named in the confirmation when exactly one record is being
        /// deleted.
        /// </summary>
        public string CampoDescricao = null;

        /// <summary>
        /// When non-empty, it is used as the page title as is, with no row count appended.
        /// </summary>
        public string Titulo { get; set; } = string.Empty;

        /// <summary>
        /// Number taken from the parentheses in FormPageUrl; it is passed to the form constructor
        /// only when greater than zero, and -1 means none.
        /// </summary>
        private int idForm = -1;

        public RalviLor BtnCoringa { get { return btnCoringa; } }

        /// <summary>
        /// Lets a derived page turn off the scroll-to-item step in OnAppearing; OnPostAppearing
        /// does not check it.
        /// </summary>
        public bool relocateOnAppearing = true;

        /// <summary>
        /// Index of the last opened row in Source.Source, used to scroll back to it; scrolling only
        /// happens for values above zero, so the first row (index 0) and -1 are never scrolled to.
        /// </summary>
        public int ItemSelecionado { get; set; } = -1;
        public bool MostrarBotaoNovo { get; set; } = true;
        public bool SelecionarItens { get; set; } = true;

        /// <summary>
        /// When non-empty, montarGrade uses this query instead of grad_sql_consulta.
        /// </summary>
        public string sqlAlterado = string.Empty;
        public int GridId { get; set; }
        // DataSource contém a consulta inteira
        public ObservableCollection<YsDataRow> DataSource { get; set; }
        // DataSource filtrado é o que realmente será exibido
        public IEnumerable<YsDataRow> DataSourceFiltrado { get; set; }
        /// <summary>
        /// Form type name, optionally followed by a constructor id in parentheses; when null, the
        /// add button is hidden and no form can be opened.
        /// </summary>
        public string FormPageUrl { get; set; }
        /// <summary>
        /// Active columns of this grid that have an active layout row for the current user, ordered
        /// by grco_ordem; search, display modes, filters and sort fields are all derived from it.
        /// </summary>
        public DataTable TabelaColunas { get; set; }
        /// <summary>
        /// Sort fields; RePopular and Busca sort by the selected entries in list order, the first
        /// as primary key and the rest as tie-breakers.
        /// </summary>
        public List<GridPageOrdem> CamposOrdenaveis { get; set; } = new List<GridPageOrdem>();

        public YsImageButton BtnNovo { get { return btnNovo; } }
        public YsImageButton BtnNovo2 { get { return btnNovo; } }
        public SearchBar TxtSearch { get { return txtSearch; } }
        public Button BtnExcluir { get { return btnExcluir; } }
        public StackLayout LayoutSuperior { get { return layoutSuperior; } }
        public StackLayout LayoutInferior { get { return layInferior; } }
        public StackLayout LayFiltros { get { return layFiltros; } }
        /// <summary>
        /// Set to true only after a load that returned rows, so an empty result is queried again on
        /// the next Popular call; while true, Popular does not requery.
        /// </summary>
        public bool Populado { get; set; }
        public bool IsCampoEscolha { get; set; }

        public CampoEscolha CampoEscolha { get; set; }

        StackLayout layoutInferior = new StackLayout();
        public StackLayout LayBarraAcoes { get { return layBarraAcoes; } }
        public bool SelecaoAtiva { get; set; } = true;
        /// <summary>
        /// Setting the mode rebuilds the items layout at once, through a forced configurarListView,
        /// even after the grid is built.
        /// </summary>
        public GridPageModoExibicao ModoExibicao
        {
            get
            {
                return modoExibicao;
            }
            set
            {
                modoExibicao = value;
                configurarListView(true);
            }
        }

        /// <summary>
        /// Texts for the empty state are written here and then copied into new labels by
        /// MontaLaySemRegistro.
        /// </summary>
        Label lblNenhumRegistro = new Label();
        Label lblNenhumRegistroSubtitulo = new Label();
        /// <summary>
        /// Custom empty-state title, used only when there are no rows and neither filters nor a
        /// search are active.
        /// </summary>
        public string MensagemNenhumRegistroTitulo { get; set; }
        public string MensagemNenhumRegistroSubTitulo { get; set; }

        public YsCollectionView Lista { get; set; }
        public bool SincronizarAoPullToRefresh { get; set; }
        /// <summary>
        /// Guards ColunaTapped against a second tap while the first is still opening a form or
        /// toggling a row.
        /// </summary>
        public bool FormOpening { get; private set; } = false;
        public bool PodePersonalizar { get; set; } = true;
        public bool AnimarBotaoNovo { get; set; } = true;
        /// <summary>
        /// True after construction, so the first OnAppearing builds the toolbar; OnDisappearing
        /// sets it to false unless filtering, so later appearances only reconfigure the list and do
        /// not add toolbar items again.
        /// </summary>
        public bool OpenFromStart { get; set; } = false;
        /// <summary>
        /// Set by VerificaTemPersonalizacao; together with PodePersonalizar it decides whether the
        /// "Personalizar Visualização" action is offered.
        /// </summary>
        public bool TemPersonalizacao { get; set; } = false;

        public GridViewModelV2 Source { get; set; }
        /// <summary>
        /// Extra action-sheet entries; choosing one calls MaisAcoes with the chosen text and the
        /// currently selected rows.
        /// </summary>
        public string[] MaisOpcoes { get; set; } = null;

        /// <summary>
        /// Swapped and cancelled on every search keystroke so that only the last pending delay
        /// leads to a search.
        /// </summary>
        private CancellationTokenSource throttleCts = new CancellationTokenSource();

        public bool Buscando { get; private set; } = false;
        /// <summary>
        /// Result of permission code 3 for ModuleId, read in montarGrade; it hides the add button
        /// and blocks new records in MostrarFormPage.
        /// </summary>
        public bool PodeIncluir { get; private set; } = false;

        public GridPageV2(int gridId) : this(gridId, false) { }

        /// <summary>
        /// Source and BindingContext are set before InitializeComponent so bindings in the markup
        /// find the view model; Lista must be assigned from lstMain before the event hookup that
        /// follows.
        /// </summary>
        public GridPageV2(int gridId, bool isCampoEscolha)
        {
            Source = new GridViewModelV2(this);
            BindingContext = Source;
            GridId = gridId;

            IsCampoEscolha = isCampoEscolha;
            FlowListView.Init();
            OpenFromStart = true;
            InitializeComponent();
            Lista = lstMain;

            Lista.CollectionView.RemainingItemsThresholdReached += CollectionView_RemainingItemsThresholdReached;
        }

        /// <summary>
        /// Unsubscribes while LoadMore runs so that repeated threshold events during scrolling do
        /// not start overlapping loads, then subscribes again once the load finishes.
        /// </summary>
        private async void CollectionView_RemainingItemsThresholdReached(object sender, EventArgs e)
        {
            Lista.CollectionView.RemainingItemsThresholdReached -= CollectionView_RemainingItemsThresholdReached;
            await Source.LoadMore();
            Lista.CollectionView.RemainingItemsThresholdReached += CollectionView_RemainingItemsThresholdReached;
        }

        /// <summary>
        /// Counts removable columns of this grid that have a layout row and are not one of the
        /// fixed column slots listed in the query; any count above zero means the view can be
        /// personalised.
        /// </summary>
        private async Task VerificaTemPersonalizacao()
        {
            using (var dados = new Data())
            {
                dados.Sql = @"SELECT count(*) FROM mobile.grade_coluna 
                            INNER JOIN grade_layout_mobile ON (grco_id=glmo_grco_id)
                            WHERE grco_grad_id=@grco_grad_id 
                            AND grco_removivel=TRUE 
                            AND grco_modo != 'ColunaSimples.Coluna1'
                            AND grco_modo != 'ColunaLadoALado.Coluna1'
                            AND grco_modo != 'ColunaFoto.Coluna1'
                            AND grco_modo != 'ColunaSimples.ColunaInvisivel'
                            AND grco_modo != 'ColunaSimples.ColunaIcone'
                            ORDER BY grco_modo";

                dados.AddParameter("@grco_grad_id", GridId);

                var result = await dados.GetInteger();

                TemPersonalizacao = result > 0;
            }
        }

        /// <summary>
        /// Per-column hook for derived pages; it does nothing here.
        /// </summary>
        public virtual async Task AoPopularColuna(YsDataRow linha, ColunaBaseViewV2 coluna)
        {
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (IsCampoEscolha)
            {
                // For example, with entidadeGenero "Masculino" and entidadeNome "produto" this
                // yields "Escolha o produto desejado."; the add button is hidden while choosing a
                // value.
                lblCampoEscolha.Text = "Escolha " + (entidadeGenero == "Masculino" ? "o" : "a") + " " + entidadeNome + " desejad" + (entidadeGenero == "Masculino" ? "o" : "a") + ".";

                await layCampoEscolha.MostrarElementoVisual();
                MostrarBotaoNovo = false;
                CampoEscolha.Aberto = true;
            }

            // First appearance builds the toolbar and the grid; later appearances only reapply the
            // list layout, because montarGrade returns at once when gradeMontada is already true;
            // while filtering, neither runs.
            if (OpenFromStart == false && Filtrando == false)
            {
                configurarListView();
                montarGrade();
            }
            else if (Filtrando == false)
            {
                montarLayoutInicial();
                montarGrade();
            }

            Filtrando = false;

            // Must run after the branch above, since Lista is used there and the list layout is
            // reset by configurarListView.
            Lista.VerticalOptions = LayoutOptions.FillAndExpand;

            await VerificaTemPersonalizacao();

            // The timer callback returns false, so the scroll runs once, one millisecond later, on
            // the UI thread.
            int localDelay = 1;

            if (ItemSelecionado > 0 && relocateOnAppearing)
            {// Evita Crash
                Device.StartTimer(TimeSpan.FromMilliseconds(localDelay), () =>
                {
                    Lista.CollectionView.ScrollTo(ItemSelecionado, position: ScrollToPosition.Center, animate: false);
                    return false;
                });
            }
        }

        /// <summary>
        /// Keeps OpenFromStart while a filter screen is on top so that the return does not count as
        /// a fresh open; it also marks a choice field as closed.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (Filtrando == false)
            {
                OpenFromStart = false;
            }

            if (IsCampoEscolha)
            {
                CampoEscolha.Aberto = false;
            }
        }

        /// <summary>
        /// Loads the rows only when Populado is false; with forcar it first clears the search text,
        /// filters, selection and the action bar, then always reloads; a derived page may override
        /// it.
        /// </summary>
        public virtual async Task Popular(bool forcar = false)
        {
            try
            {
                if (forcar)
                {
                    await Device.InvokeOnMainThreadAsync(() =>
                    {
                        txtSearch.Text = "";
                    });

                    if (paginaFiltro != null)
                    {
                        await paginaFiltro.LimparFiltros();
                    }

                    deselecionarTudo();
                    layBarraAcoes.OcultarElementoVisual();
                    selecting = false;
                    Populado = false;
                }

                if (Populado == false)
                {
                    using (Data dados = new Data())
                    {
                        // Takes the part of grco_modo before the first dot, so
                        // "ColunaFoto.Coluna1" gives "ColunaFoto", and keeps each mode once.
                        IEnumerable<string> modosExibicao = TabelaColunas.AsEnumerable().Where(l => l["grco_modo"].ToString().Contains(".")).Select(l => l["grco_modo"].ToString().Split('.')[0]).Distinct();

                        int qtdModos = 0;

                        foreach (string modo in modosExibicao)
                        {
                            if (modo == "ColunaSimples")
                            {
                                qtdModos += 1;
                            }
                            else if (modo == "ColunaFoto")
                            {
                                qtdModos += 1;
                            }
                            else if (modo == "ColunaLadoALado")
                            {
                                qtdModos += 1;
                            }
                        }

                        // The user's saved view mode is applied only when all three modes are
                        // configured; assigning ModoExibicao also rebuilds the items layout.
                        if (qtdModos == 3)
                        {
                            dados.Sql = "select cola_tipo_visualizacao_grade from colaborador where cola_id=@cola_id";
                            dados.AddParameter("@cola_id", UserSession.UserID);
                            string modoExibicaoSalvo = await dados.GetStringAsync();

                            if (modoExibicaoSalvo == "Normal")
                            {
                                ModoExibicao = GridPageModoExibicao.ColunaSimples;
                            }
                            else if (modoExibicaoSalvo == "Catálogo")
                            {
                                ModoExibicao = GridPageModoExibicao.ColunaFoto;
                            }
                            else if (modoExibicaoSalvo == "Lado a Lado")
                            {
                                ModoExibicao = GridPageModoExibicao.ColunaLadoALado;
                            }
                        }

                        // Wraps the grid query as a subquery and adds a "selecionado" column set
                        // to 'false' and a "modo_exibicao" column holding the numeric mode as
                        // text, which selection and mode switching later rewrite per row.
                        string sqlPopulado = string.Format(@"SELECT 'false' AS selecionado, '{0}' AS modo_exibicao, * FROM ({1})", (int)ModoExibicao, sql);
                        dados.Sql = sqlPopulado;

                        // Derived pages can change dados.Sql or add parameters here, before the
                        // user restriction fills the "{0}" placeholder.
                        ManipularConsulta(dados);

                        dados.Sql = await RestringirConsulta2(dados.Sql);

                        await Source.Popular(dados.Sql, dados: dados);

                        // Normaliza todos os campos nulos da consulta colocando strings vazias
                        // Resolve um problema de binding quando há um campo totalmente nulo
                        int contador = 0;
                        // contador tracks the position of linha, so the write goes back to the
                        // same row of Source.Colecao.
                        foreach (YsDataRow linha in Source.Colecao)
                        {
                            foreach (DataRow coluna in TabelaColunas.AsEnumerable())
                            {
                                if (linha[coluna["grco_campo"].ToString()] is System.DBNull || linha[coluna["grco_campo"].ToString()] == null) 
                                {
                                    Source.Colecao[contador][coluna["grco_campo"].ToString()] = string.Empty;
                                }
                            }

                            contador++;
                        }

                        DataSource = Source.Colecao;

                        // An empty result leaves Populado false, so the next Popular call queries
                        // again.
                        if (DataSource.Count > 0)
                        {
                            Populado = true;
                        }

                        await RePopular();
                    }
                }
            }
            finally
            {
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    Lista.IsRefreshing = false;
                });
            }
        }

        /// <summary>
        /// Public entry point that delegates to RestringirConsulta2.
        /// </summary>
        public async Task<string> RestringirConsulta(string novoSql)
        {
            return await RestringirConsulta2(novoSql);
        }

        /// <summary>
        /// Replaces "{0}" with a filter on TabelaNome.ys_cola_id when the user has a list of
        /// allowed ids. For example, ids "3,5", table "pedido" and a query containing "where" gives
        /// "AND pedido.ys_cola_id IN (3,5)"; without WHERE it gives "WHERE pedido.ys_cola_id IN
        /// (3,5)". With no ids, no table or any exception, the placeholder is simply removed.
        /// </summary>
        public async Task<string> RestringirConsulta2(string novoSql)
        {
            try
            {
                string sql = novoSql;

                string idsAllowed = await User.GetIdsAllowed(ModuleId, 2);

                if (!string.IsNullOrEmpty(idsAllowed))
                {
                    if (TabelaNome != null)
                    {
                        string tableAlias = TabelaNome + ".";

                        // Looks for WHERE anywhere in the text, in three letter cases only,
                        // including in subqueries.
                        if (sql.Contains("WHERE") || sql.Contains("where") || sql.Contains("Where"))
                        {
                            if (sql.Contains("{0}"))
                            {
                                sql = sql.Replace("{0}", "AND " + tableAlias + "ys_cola_id IN (" + idsAllowed + ")");
                            }
                        }
                        else
                        {
                            if (sql.Contains("{0}"))
                            {
                                sql = sql.Replace("{0}", "WHERE " + tableAlias + "ys_cola_id IN (" + idsAllowed + ")");
                            }
                        }
                    }
                    else
                    {
                        sql = sql.Replace("{0}", "");
                    }
                }
                else
                {
                    sql = sql.Replace("{0}", "");
                }

                return sql;
            }
            catch (Exception)
            {
                return novoSql.Replace("{0}", "");
            }
        }

        /// <summary>
        /// Rebuilds DataSourceFiltrado from DataSource through filters, text search and sorting on
        /// a worker thread, then shows either the list or the empty panel on the UI thread, and
        /// finally runs OnPostAppearing.
        /// </summary>
        public async Task RePopular()
        {
            DataSourceFiltrado = DataSource;
            await Task.Run(() =>
            {
                if (paginaFiltro != null && paginaFiltro.Filtros != null && paginaFiltro.Filtros.Count > 0)
                {
                    paginaFiltro.AplicarFiltros();

                    // Counts all chosen filter values; the filter bar is hidden only when no
                    // filter has any value.
                    if (paginaFiltro.Filtros.Select(l => l.Valores.Count()).Sum() == 0)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            layFiltros.OcultarElementoVisual();
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await layFiltros.MostrarElementoVisual();
                        });
                    }
                }

                // The search text is trimmed and stripped of diacritics; rows are kept when
                // condicaoBusca matches.
                if (txtSearch.Text != null && txtSearch.Text.Trim().Length > 0)
                {
                    List<YsDataRow> tmpData = new List<YsDataRow>();

                    foreach (YsDataRow l in DataSourceFiltrado)
                    {
                        if (condicaoBusca(l, Utilities.RemoveDiacritics(txtSearch.Text.Trim())))
                        {
                            tmpData.Add(l);
                        }
                    }

                    DataSourceFiltrado = tmpData;
                }

                var camposOrdem = CamposOrdenaveis.Where(l => l.Selecionado);

                if (camposOrdem != null && camposOrdem.Count() > 0)
                {
                    // For example, with "nome" ASC and "data" DESC selected, rows are ordered by
                    // nome and rows with equal nome are ordered by data descending.
                    IOrderedEnumerable<YsDataRow> tmpSql = camposOrdem.First().Tipo == GridPageOrdemTipo.ASC ? DataSourceFiltrado.OrderBy(y => y[camposOrdem.First().Campo]) : DataSourceFiltrado.OrderByDescending(x => x[camposOrdem.First().Campo]);

                    foreach (GridPageOrdem campo in camposOrdem.Skip(1))
                    {
                        tmpSql = campo.Tipo == GridPageOrdemTipo.ASC ? tmpSql.ThenBy(y => y[campo.Campo]) : tmpSql.ThenByDescending(y => y[campo.Campo]);
                    }

                    DataSourceFiltrado = tmpSql;
                }
            });

            if (DataSourceFiltrado.Count() > 0)
            {
                layVazio.IsVisible = false;
                layVazio.Children.Clear();

                // With no form the add button is hidden; without insert permission
                // MostrarBotaoNovo is also forced to false, so the empty-state button stays hidden
                // later too.
                if (FormPageUrl == null)
                {
                    btnNovo.IsVisible = false;
                }
                else if (PodeIncluir == false)
                {
                    btnNovo.IsVisible = MostrarBotaoNovo = false;
                }
                else
                {
                    BtnNovo.IsVisible = MostrarBotaoNovo;
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    // The list binds to the view model's Colecao; DataSourceFiltrado drives the
                    // title count and the choice between list and empty panel.
                    Lista.CollectionView.SetBinding(ItemsView.ItemsSourceProperty, nameof(GridViewModelV2.Colecao));
                    Lista.IsVisible = true;
                    gridList.IsVisible = true;

                    // For example, tituloOriginal "Pedidos" with 12 rows after filtering gives
                    // "Pedidos (12)".
                    Title = (Titulo != string.Empty ? Titulo : tituloOriginal + " (" + DataSourceFiltrado.Count() + ")");

                    Lista.IsRefreshing = false;
                });
            }
            else
            {
                // Picks the empty-state message by situation: filters defined together with a
                // search, filters only, a search only, or neither, in which case the custom titles
                // or a "nothing registered yet" text are used.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Checks whether filter definitions exist, not whether any filter has values.
                    if (paginaFiltro != null && paginaFiltro.Filtros != null && paginaFiltro.Filtros.Count > 0)
                    {
                        if (txtSearch.Text != null && txtSearch.Text.Trim().Length > 0)
                        {
                            lblNenhumRegistro.Text = "Nenhum" + (entidadeGenero == "Masculino" ? "" : "a") + " " + entidadeNome.ToLower() + " encontrad" + (entidadeGenero == "Masculino" ? "o" : "a") + " com os filtros e a busca realizada.";
                            lblNenhumRegistroSubtitulo.Text = "Limpe os filtros ou remova a busca para ver alguma coisa.";
                        }
                        else
                        {
                            lblNenhumRegistro.Text = "Nenhum" + (entidadeGenero == "Masculino" ? "" : "a") + " " + entidadeNome.ToLower() + " encontrad" + (entidadeGenero == "Masculino" ? "o" : "a") + " com os filtros aplicados.";
                            lblNenhumRegistroSubtitulo.Text = "Altere ou limpe os filtros para ver alguma coisa.";
                        }
                    }
                    else if (txtSearch.Text != null && txtSearch.Text.Trim().Length > 0)
                    {
                        lblNenhumRegistro.Text = "Nenhum" + (entidadeGenero == "Masculino" ? "" : "a") + " " + entidadeNome.ToLower() + " encontrad" + (entidadeGenero == "Masculino" ? "o" : "a") + " com a busca realizada.";
                        lblNenhumRegistroSubtitulo.Text = "Por favor, refaça a busca.";
                    }
                    else
                    {
                        if (MensagemNenhumRegistroTitulo != null)
                        {
                            lblNenhumRegistro.Text = MensagemNenhumRegistroTitulo;
                        }
                        else
                        {
                            lblNenhumRegistro.Text = "Nenhum" + (entidadeGenero == "Masculino" ? "" : "a") + " " + entidadeNome.ToLower() + " foi cadastrad" + (entidadeGenero == "Masculino" ? "o" : "a") + " ainda.";
                        }

                        if (MensagemNenhumRegistroSubTitulo != null)
                        {
                            lblNenhumRegistroSubtitulo.Text = MensagemNenhumRegistroSubTitulo;
                        }
                        else
                        {
                            if (IsCampoEscolha)
                            {
                                lblNenhumRegistroSubtitulo.Text = "";
                            }
                            else
                            {
                                lblNenhumRegistroSubtitulo.Text = "Clique no (+) para adicionar " + (entidadeGenero == "Masculino" ? "um" : "uma") + " " + entidadeNome + ".";
                            }
                        }
                    }

                    Lista.IsVisible = false;
                    gridList.IsVisible = false;
                    layVazio.IsVisible = true;

                    // The panel is rebuilt only when empty, and it is cleared whenever rows are
                    // found, so the texts written above reach the screen when the panel is
                    // rebuilt.
                    if (layVazio.Children.Count == 0)
                    {
                        BtnNovo.IsVisible = false;
                        MontaLaySemRegistro();
                    }
                    Title = Titulo != string.Empty ? Titulo : (tituloOriginal ?? "");
                });
            }

            await OnPostAppearing();
        }

        /// <summary>
        /// Same filter, search and sort steps as RePopular, but run synchronously on the calling
        /// thread; TxtSearch_TextChanged calls it on the UI context. Its empty-state text only
        /// distinguishes whether a search is present.
        /// </summary>
        public void Busca()
        {
            DataSourceFiltrado = DataSource;

            if (paginaFiltro != null && paginaFiltro.Filtros != null && paginaFiltro.Filtros.Count > 0)
            {
                paginaFiltro.AplicarFiltros();

                if (paginaFiltro.Filtros.Select(l => l.Valores.Count()).Sum() == 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        layFiltros.OcultarElementoVisual();
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await layFiltros.MostrarElementoVisual();
                    });
                }
            }

            if (txtSearch.Text != null && txtSearch.Text.Trim().Length > 0)
            {
                List<YsDataRow> tmpData = new List<YsDataRow>();

                foreach (YsDataRow l in DataSourceFiltrado)
                {
                    if (condicaoBusca(l, Utilities.RemoveDiacritics(txtSearch.Text.Trim())))
                    {
                        tmpData.Add(l);
                    }
                }

                DataSourceFiltrado = tmpData;
            }

            var camposOrdem = CamposOrdenaveis.Where(l => l.Selecionado);

            if (camposOrdem != null && camposOrdem.Count() > 0)
            {
                IOrderedEnumerable<YsDataRow> tmpSql = camposOrdem.First().Tipo == GridPageOrdemTipo.ASC ? DataSourceFiltrado.OrderBy(y => y[camposOrdem.First().Campo]) : DataSourceFiltrado.OrderByDescending(x => x[camposOrdem.First().Campo]);

                foreach (GridPageOrdem campo in camposOrdem.Skip(1))
                {
                    tmpSql = campo.Tipo == GridPageOrdemTipo.ASC ? tmpSql.ThenBy(y => y[campo.Campo]) : tmpSql.ThenByDescending(y => y[campo.Campo]);
                }

                DataSourceFiltrado = tmpSql;
            }

            if (DataSourceFiltrado.Count() > 0)
            {
                layVazio.IsVisible = false;
                layVazio.Children.Clear();

                if (FormPageUrl == null)
                {
                    btnNovo.IsVisible = false;
                }
                else if (PodeIncluir == false)
                {
                    btnNovo.IsVisible = MostrarBotaoNovo = false;
                }
                else
                {
                    BtnNovo.IsVisible = MostrarBotaoNovo;
                }

                Lista.CollectionView.SetBinding(ItemsView.ItemsSourceProperty, nameof(GridViewModelV2.Colecao));
                Lista.IsVisible = true;
                gridList.IsVisible = true;

                Title = (Titulo != string.Empty ? Titulo : tituloOriginal + " (" + DataSourceFiltrado.Count() + ")");

                Lista.IsRefreshing = false;
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (txtSearch.Text != null && txtSearch.Text.Trim().Length > 0)
                    {
                        lblNenhumRegistro.Text = "Nenhum" + (entidadeGenero == "Masculino" ? "" : "a") + " " + entidadeNome.ToLower() + " encontrad" + (entidadeGenero == "Masculino" ? "o" : "a") + " com os filtros e a busca realizada.";
                        lblNenhumRegistroSubtitulo.Text = "Limpe os filtros ou remova a busca para ver alguma coisa.";
                    }
                    else
                    {
                        lblNenhumRegistro.Text = "Nenhum" + (entidadeGenero == "Masculino" ? "" : "a") + " " + entidadeNome.ToLower() + " encontrad" + (entidadeGenero == "Masculino" ? "o" : "a") + " com os filtros aplicados.";
                        lblNenhumRegistroSubtitulo.Text = "Altere ou limpe os filtros para ver alguma coisa.";
                    }


                    Lista.IsVisible = false;
                    gridList.IsVisible = false;
                    layVazio.IsVisible = true;

                    if (layVazio.Children.Count == 0)
                    {
                        BtnNovo.IsVisible = false;
                        MontaLaySemRegistro();
                    }
                    Title = Titulo != string.Empty ? Titulo : (tituloOriginal ?? "");
                });
            }

            // Reset here after every search; OnPostAppearing is called without waiting for it.
            Buscando = false;

            OnPostAppearing();
        }

        /// <summary>
        /// Scrolls back to the last opened row, one millisecond later and only once; derived pages
        /// may override this.
        /// </summary>
        protected virtual async Task OnPostAppearing()
        {
            int localDelay = 1;

            if (ItemSelecionado > 0)
            {// Evita Crash
                Device.StartTimer(TimeSpan.FromMilliseconds(localDelay), () =>
                {
                    Lista.CollectionView.ScrollTo(ItemSelecionado, position: ScrollToPosition.Center, animate: false);
                    return false;
                });
            }
        }

        /// <summary>
        /// Builds the empty panel from an icon, the current empty-state texts and a round add
        /// button whose visibility follows MostrarBotaoNovo; clicking it opens a new-record form.
        /// </summary>
        private void MontaLaySemRegistro()
        {
            var imgVazio = new Image { Margin = new Thickness(0, 150, 0, 0), HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.StartAndExpand, Source = FontAwesome.Get("\uF583", Color.Gray, 80) };
            var lblNenhum = new Label
            {
                Margin = new Thickness(20, 0, 20, 0),
                FontSize = 18,
                TextColor = Color.Gray,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = lblNenhumRegistro.Text
            };

            var lblSubTitulo = new Label
            {
                Margin = new Thickness(20, 150, 20, 0),
                TextColor = Color.Gray,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = lblNenhumRegistroSubtitulo.Text
            };

            var tgr = new TapGestureRecognizer();
            tgr.Tapped += async (s, e) =>
            {
                await MostrarFormPage();
            };

            var btnNovo = new YsImageButton
            {
                IsVisible = MostrarBotaoNovo,
                BackgroundColor = (Color)Application.Current.Resources["CorPrimaria"],
                CornerRadius = 30,
                WidthRequest = 60,
                HeightRequest = 60,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 80, 5, 5),
                ImageSource = FontAwesome.Get("\uF067", Color.White, 30)
            };

            btnNovo.Clicked += async (s, e) =>
            {
                await MostrarFormPage();
            };

            var layBtnNovo = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            layVazio.Children.Add(imgVazio);
            layVazio.Children.Add(lblNenhum);
            layVazio.Children.Add(lblSubTitulo);
            layVazio.Children.Add(btnNovo);
        }

        /// <summary>
        /// Hook for derived pages to modify the query or add parameters before the restriction
        /// step; it does nothing here.
        /// </summary>
        public virtual void ManipularConsulta(Data dados)
        {
        }

        /// <summary>
        /// With a row, opens the form in edit mode for that record after an edit-permission check;
        /// without a row, opens it for a new record if insertion is allowed. The loading dialog is
        /// closed when the using block ends, including on early returns.
        /// </summary>
        public virtual async Task MostrarFormPage(YsDataRow linha = null)
        {
            using (UserDialogs.Instance.Loading("Carregando", maskType: MaskType.Black))
            {
                // Stores the row's position so OnAppearing and OnPostAppearing can scroll back to
                // it after the form closes.
                ItemSelecionado = Source.Source.IndexOf(linha);

                if (formPageType != null)
                {
                    // A form declared as "Type(n)" in FormPageUrl receives n as its constructor
                    // argument; otherwise the parameterless constructor is used.
                    if (idForm > 0)
                    {
                        formPage = Activator.CreateInstance(formPageType, idForm) as FormPage;
                    }
                    else
                    {
                        formPage = Activator.CreateInstance(formPageType) as FormPage;
                    }

                    if (linha != null)
                    {
                        bool podeEditar = await VerificaPermissaoEditar(Convert.ToInt32(linha[chavePrimaria]));

                        if (podeEditar == false)
                        {
                            return;
                        }

                        formPage.Operacao = FormOperacao.Editar;
                        formPage.RegistroId = Convert.ToInt32(linha[chavePrimaria]);

                        // The form loads its record before being pushed, so it opens already
                        // filled in.
                        await formPage.Popular();
                    }
                    else
                    {
                        if (PodeIncluir == false)
                        {
                            await DisplayAlert("Você não tem permissão inserir um novo registro.", "OK");
                            return;
                        }

                        formPage.Operacao = FormOperacao.Novo;
                    }

                    await Navigation.PushAsync(formPage, true);
                }
            }
        }

        /// <summary>
        /// Checks permission code 4: without it the edit is refused; with a restriction, only
        /// records whose ys_cola_id equals the current user may be edited; otherwise it returns
        /// true.
        /// </summary>
        public async Task<bool> VerificaPermissaoEditar(int registroId)
        {
            var permissaoEditar = await User.CheckPermissionRestrict(ModuleId, 4);

            if (permissaoEditar.PossuiPermissao && permissaoEditar.PossuiRestricao)
            {
                using (var dados = new Data())
                {
                    // The table and key names are concatenated into the SQL, and only the id is
                    // passed as a parameter.
                    dados.Sql = "SELECT ys_cola_id FROM " + TabelaNome + " WHERE " + chavePrimaria + "=@id";
                    dados.AddParameter("@id", registroId);
                    int colaboradorId = await dados.GetInteger();

                    if (colaboradorId != UserSession.UserID)
                    {
                        await DisplayAlert("Você não tem permissão para alterar o registro.", "OK");
                        return false;
                    }
                }
            }
            else if (permissaoEditar.PossuiPermissao == false)
            {
                await DisplayAlert("Você não tem permissão para alterar o registro.", "OK");
                return false;
            }

            return true;
        }

        /// <summary>
        /// In choice mode the tapped row is handed to CampoEscolha and the page is closed; while
        /// any row is selected or selection mode is on, the tap toggles the row's "selecionado"
        /// text between "true" and "false"; otherwise the row opens for editing.
        /// </summary>
        public virtual async Task ColunaTapped(YsDataRow linha)
        {
            // Aqui pode ser feito o redirecionamento para a página de edição
            if (FormOpening == true)
            {
                return;
            }

            FormOpening = true;

            if (IsCampoEscolha)
            {
                CampoEscolha.Info = linha;
                await Navigation.PopAsync();
            }
            else if (DataSource.Where(l => l["selecionado"].ToString() == "true").Count() > 0 || selecting == true)
            {
                linha["selecionado"] = (linha["selecionado"].ToString() == "true") ? "false" : "true";
            }
            else
            {
                await MostrarFormPage(linha);
            }

            FormOpening = false;
        }

        /// <summary>
        /// Counts rows flagged "true" in the full DataSource; the action bar is shown and the
        /// counter updated only in selection mode, otherwise the counter is reset to zero.
        /// </summary>
        internal virtual async Task SelecaoAlterada(View celula)
        {
            int celulasSelecionadas = DataSource.Where(l => l["selecionado"].ToString() == "true").Count();

            if (celulasSelecionadas > 0 && selecting == true)
            {
                await layBarraAcoes.MostrarElementoVisual(40);
                lblContador.Text = celulasSelecionadas.ToString();
            }
            else
            {
                lblContador.Text = "0";
            }
        }

        /// <summary>
        /// Applies the items layout for the current display mode; once the grid is built it does
        /// nothing unless forced, which is how the ModoExibicao setter reapplies it.
        /// </summary>
        private void configurarListView(bool forcar = false)
        {
            bool mudar = gradeMontada;

            if (forcar)
            {
                mudar = false;
            }

            if (mudar == true)
            {
                return;
            }

            if (ModoExibicao == GridPageModoExibicao.ColunaLadoALado)
            {
                Lista.MinimumWidthRequest = 180;
                Lista.Margin = new Thickness(0);
                // The side-by-side mode uses three columns on tablets and two on other devices;
                // the other two modes use a single column.
                Lista.ItemsLayout = new GridItemsLayout(Device.Idiom == TargetIdiom.Tablet ? 3 : 2, ItemsLayoutOrientation.Vertical);
            }
            else if (ModoExibicao == GridPageModoExibicao.ColunaSimples)
            {
                Lista.Margin = new Thickness(0);
                Lista.ItemsLayout = new GridItemsLayout(1, ItemsLayoutOrientation.Vertical);
            }
            else if (ModoExibicao == GridPageModoExibicao.ColunaFoto)
            {
                Lista.Margin = new Thickness(0);
                Lista.ItemsLayout = new GridItemsLayout(1, ItemsLayoutOrientation.Vertical);
            }

            // Binds the list and sets the counted title only before the grid is built and once
            // filtered data exists.
            if (DataSourceFiltrado != null && gradeMontada == false)
            {
                Lista.CollectionView.SetBinding(ItemsView.ItemsSourceProperty, nameof(GridViewModelV2.Colecao));

                Title = (Titulo != string.Empty ? Titulo : tituloOriginal + " (" + DataSourceFiltrado.Count() + ")");
            }
        }

        /// <summary>
        /// Runs once per page, guarded by gradeMontada. Any exception is logged, reported to the
        /// user, and the page is closed.
        /// </summary>
        public async void montarGrade()
        {
            try
            {
                if (gradeMontada == true)
                {
                    return;
                }

                gradeMontada = true;

                ModoExibicaoDataTemplateSelectorV2 tmpDataTemplate;
                ICommand tmpCommand;
                DataTable res;

                using (Data dados = new Data())
                {
                    // Pega as informações da grade
                    dados.Sql = "SELECT * FROM mobile.grade WHERE grad_id=@grad_id";
                    dados.AddParameter("@grad_id", GridId);
                    res = await dados.GetDataTable();

                    // Throws when the grid id has no row, which ends in the catch block below and
                    // closes the page.
                    DataRow info = res.Rows[0];

                    Title = Titulo != string.Empty ? Titulo : info["grad_titulo"].ToString();
                    sql = string.IsNullOrEmpty(sqlAlterado) ? info["grad_sql_consulta"].ToString() : sqlAlterado;
                    tituloOriginal = info["grad_titulo"].ToString();
                    TabelaNome = info["grad_tabela"] is System.DBNull ? null : info["grad_tabela"].ToString();
                    chavePrimaria = info["grad_chave_primaria"].ToString();
                    // ModuleId is the module whose permission codes are checked: 2 for allowed
                    // ids, 3 for insert, 4 for edit and 5 for delete.
                    ModuleId = Convert.ToInt32(info["grad_modu_id"]);
                    FormPageUrl = info["grad_form_page_url"] is System.DBNull ? null : info["grad_form_page_url"].ToString();
                    entidadeGenero = info["grad_genero"].ToString();
                    entidadeNome = info["grad_entidade_nome"].ToString();
                    entidadeNomePlural = info["grad_entidade_nome_plural"].ToString();

                    bool podeInserir = await User.CheckPermission(ModuleId, 3);
                    PodeIncluir = podeInserir;

                    if (FormPageUrl == null)
                    {
                        btnNovo.IsVisible = false;
                    }
                    else if (PodeIncluir == false)
                    {
                        btnNovo.IsVisible = MostrarBotaoNovo = false;
                    }

                    bool podeExcluir = await User.CheckPermission(ModuleId, 5);
                    if (podeExcluir == false)
                    {
                        btnExcluir.IsVisible = false;
                    }

                    sqlExclusao = info["grad_sql_exclusao"].ToString();

                    // Must run before the column query below, because that query inner-joins the
                    // layout rows; columns without a layout row for this user would not appear.
                    if (await SincronizaGradeLayout() == false)
                    {
                        await DisplayAlert("ERRO AO MONTAR A LISTA!", "OK");
                        return;
                    }

                    dados.Sql = @"SELECT * FROM mobile.grade_coluna
                              INNER JOIN grade_layout_mobile ON (grco_id=glmo_grco_id)
                              WHERE grco_grad_id=@grco_grad_id AND grco_ativo=TRUE AND glmo_ativo=TRUE AND glmo_cola_id=@glmo_cola_id
                              ORDER BY grco_ordem";
                    dados.AddParameter("@grco_grad_id", GridId);
                    dados.AddParameter("@glmo_cola_id", UserSession.UserID);
                    res = await dados.GetDataTable();

                    TabelaColunas = res;

                    // Columns marked orderable become sort fields; one is preselected when
                    // grad_ordem_padrao starts with its name followed by a space. For example,
                    // "nome ASC" selects "nome" ascending and does not match "nome_fantasia"; any
                    // text containing "ASC" gives ascending, otherwise descending.
                    CamposOrdenaveis = TabelaColunas.AsEnumerable().Where(l => Convert.ToBoolean(l["grco_ordenavel"]) == true).Select(l => new GridPageOrdem { Campo = l["grco_campo"].ToString(), Rotulo = l["grco_rotulo"].ToString(), Selecionado = info["grad_ordem_padrao"].ToString().StartsWith($"{l["grco_campo"]} "), Tipo = (info["grad_ordem_padrao"].ToString().StartsWith($"{l["grco_campo"]} ") ? (info["grad_ordem_padrao"].ToString().Contains("ASC") ? GridPageOrdemTipo.ASC : GridPageOrdemTipo.DESC) : GridPageOrdemTipo.Nenhum) }).Distinct(new GridPageOrdemEqualityComparer()).ToList();

                    // The template selector receives the columns and the page, so every row is
                    // drawn from this column set.
                    tmpDataTemplate = new ModoExibicaoDataTemplateSelectorV2(TabelaColunas, this);
                    Lista.ItemTemplate = tmpDataTemplate;

                    Lista.BackgroundColor = (Color)Application.Current.Resources["CorFundoPaginas"];

                    // acerta o refresh
                    tmpCommand = new Command(() =>
                    {
                        Refreshing(null, null);
                    });
                    Lista.RefreshCommand = tmpCommand;

                    // acerta a página de cadastro
                    if (FormPageUrl != null)
                    {
                        nomeTipoForm = FormPageUrl;
                        idForm = -1;

                        // For example, "App.Forms.PedidoForm(7)" gives type name
                        // "App.Forms.PedidoForm" and idForm 7.
                        if (FormPageUrl.Contains("("))
                        {
                            nomeTipoForm = FormPageUrl.Split('(')[0];
                            idForm = Convert.ToInt32(FormPageUrl.Split('(')[1].Replace(")", ""));
                        }

                        // The type name must be fully qualified; the app assembly is searched
                        // first, then the assembly that defines FormPage.
                        formPageType = Reg.AppAssembly.GetType(nomeTipoForm);

                        if (formPageType == null)
                        {
                            formPageType = typeof(FormPage).Assembly.GetType(nomeTipoForm);
                        }
                    }
                }

                // Loads rows only when no earlier load succeeded.
                if (Populado == false)
                {
                    await Popular();
                }
            }
            catch (Exception ex)
            {
                SystemLog.Write(ex);
                await DisplayAlert("Houve um erro ao montar a grade.", "OK");
                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Makes sure the current user has a grade_layout_mobile row for every column of this grid,
        /// inserting active rows for the missing ones. It returns false only when the columns query
        /// gives null, or when the bulk insert's result is false.
        /// </summary>
        private async Task<bool> SincronizaGradeLayout()
        {
            using (Data dados = new Data())
            {
                List<int> IdsInexistentes = new List<int>();

                dados.Sql = "SELECT * FROM mobile.grade_coluna WHERE grco_grad_id=@grad_id";
                dados.AddParameter("@grad_id", GridId);

                DataTable Colunas = await dados.GetDataTable();

                if (Colunas != null)
                {
                    dados.Sql = "SELECT * FROM grade_layout_mobile WHERE glmo_cola_id=@glmo_cola_id";
                    dados.AddParameter("@glmo_cola_id", UserSession.UserID);

                    DataTable Layouts = await dados.GetDataTable();

                    if (Layouts != null)
                    {
                        foreach (DataRow Coluna in Colunas.AsEnumerable())
                        {
                            // Matches layout rows to columns by column id, without filtering by
                            // grid, since the user's layouts for all grids were loaded.
                            DataRow res = Layouts.AsEnumerable().Where(l => Convert.ToInt32(l["glmo_grco_id"]) == Convert.ToInt32(Coluna["grco_id"])).FirstOrDefault();

                            if (res == null)
                            {
                                IdsInexistentes.Add(Convert.ToInt32(Coluna["grco_id"]));
                            }
                        }

                        if (IdsInexistentes.Count > 0)
                        {
                            foreach(int id in IdsInexistentes) 
                            {
                                dados.Sql = "INSERT INTO grade_layout_mobile (glmo_grco_id, glmo_ativo, glmo_cola_id, ys_cola_id) VALUES (@id, @ativo, @glmo_cola_id, @ys_cola_id)";
                                dados.AddParameter("@id", id.ToString());
                                dados.AddParameter("@ativo", true);
                                dados.AddParameter("@glmo_cola_id", UserSession.UserID);
                                dados.AddParameter("@ys_cola_id", UserSession.UserID);

                                await dados.ExecuteQuery();
                            }

                            return true;
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else
                    {
                        // insert
                        dados.Sql = "INSERT INTO grade_layout_mobile (glmo_grco_id, glmo_ativo, glmo_cola_id) VALUES ";
                        foreach (DataRow Coluna in Colunas.AsEnumerable())
                        {
                            dados.Sql += $"({Coluna["grco_id"]},{true},{UserSession.UserID}),";
                        }
                        dados.Sql = dados.Sql.Remove(dados.Sql.Length - 1);

                        return await dados.ExecuteQuery();
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Sets the colours from the application resources, adds the search and actions toolbar
        /// items and wires the add button; each call adds the toolbar items again, so it runs only
        /// while OpenFromStart is true.
        /// </summary>
        private void montarLayoutInicial()
        {
            BackgroundColor = (Color)Application.Current.Resources["CorFundoPaginas"];
            layBarraAcoes.BackgroundColor = (Color)Application.Current.Resources["CorSecundaria"];

            var tbiBusca = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                Priority = 0,
                Text = "Buscar",
                IconImageSource = FontAwesome.Get("\uF002")
            };
            tbiBusca.Clicked += TbiBusca_Clicked;
            ToolbarItems.Add(tbiBusca);

            var tbiAcoes = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                Priority = 0,
                Text = "Mais Ações",
                IconImageSource = FontAwesome.Get("\uF142", Color.White, 30)
            };
            tbiAcoes.Clicked += TbiAcoes_Clicked;
            ToolbarItems.Add(tbiAcoes);

            btnNovo.ImageSource = FontAwesome.Get("\uF067", Color.White, 30);

            if (AnimarBotaoNovo)
            {
                // Grows the button and turns it half a turn, then snaps it back to its normal
                // rotation and size.
                btnNovo.Animacao = async () =>
                {
                    await Task.WhenAll(btnNovo.ScaleTo(1.1, 250, Easing.BounceOut), btnNovo.RotateTo(180, 400, Easing.CubicOut));
                    btnNovo.RotateTo(0, 0);
                    btnNovo.ScaleTo(1, 50);
                };
            }

            btnNovo.Clicked += async (s, e) =>
            {
                await MostrarFormPage();
            };
        }

        private async void TbiPesonaliza_Clicked(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Gives the search bar focus once its show animation has finished.
        /// </summary>
        public async Task mostrarBarraBusca()
        {
            await txtSearch.MostrarElementoVisual(40, (x, y) => { txtSearch.Focus(); });
        }

        public void ocultarBarraBusca()
        {
            txtSearch.OcultarElementoVisual();
        }

        /// <summary>
        /// A row matches when at least one searchable column contains every space-separated search
        /// term inside one of its words. For example, "joao sil" matches "João Silva", because
        /// accents and case are removed and "sil" is found in "silva". Doubled spaces produce empty
        /// terms, which match any word.
        /// </summary>
        private bool condicaoBusca(YsDataRow l, string termo)
        {
            string[] relevantesBusca = Utilities.RemoveDiacritics(termo.ToLower()).Split(' ');

            foreach (DataRow c in TabelaColunas.AsEnumerable().Where(x => Convert.ToBoolean(x["grco_buscavel"]) == true))
            {
                IEnumerable<string> relevantesRegistro = Utilities.RemoveDiacritics(l[c["grco_campo"].ToString()].ToString().ToLower()).Split();

                bool contag = true;

                foreach (string term in relevantesBusca)
                {
                    if (Array.Exists(relevantesRegistro.ToArray(), x => x.Contains(term)) == false)
                    {
                        contag = false;
                    }
                }

                if (contag)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Clears the flag on every loaded row, not only on the visible ones, and resets the
        /// counter.
        /// </summary>
        public void deselecionarTudo()
        {
            foreach (var l in this.DataSource)
            {
                l["selecionado"] = "false";
            }

            lblContador.Text = "0";
        }

        /// <summary>
        /// Flags only the rows that pass the current filters and search, and shows their count.
        /// </summary>
        private void selecionarTudo()
        {
            foreach (var l in this.DataSourceFiltrado)
            {
                l["selecionado"] = "true";
            }

            lblContador.Text = this.DataSourceFiltrado.AsEnumerable().Count().ToString();
        }

        /// <summary>
        /// With one selected row whose cell exists, the cell slides right by its own width, then
        /// jumps back and fades in again; with any other count the trash animation plays frames 0
        /// to 72.
        /// </summary>
        private async Task animacaoLixeira(IEnumerable<YsDataRow> linhasSelecionadas)
        {
            if (linhasSelecionadas.Count() == 1)
            {
                if (linhasSelecionadas.First().Celula != null)
                {
                    var celula = linhasSelecionadas.First().Celula;

                    var initial_x = celula.X;
                    var initial_y = celula.Y;

                    await celula.TranslateTo(celula.Width + initial_x, initial_y, 300);
                    await celula.FadeTo(0, 0);

                    await celula.TranslateTo(initial_x, initial_y, 0);
                    await celula.FadeTo(1, 100);
                }
            }
            else
            {
                lotLixeira.IsVisible = true;
                lotLixeira.PlayFrameSegment(0, 72);
            }
        }

        /// <summary>
        /// Toggles the search bar between shown and hidden.
        /// </summary>
        private async void TbiBusca_Clicked(object sender, EventArgs e)
        {
            if (txtSearch.IsVisible == true)
            {
                ocultarBarraBusca();
            }
            else
            {
                await mostrarBarraBusca();
            }
        }

        /// <summary>
        /// Builds the "Mais Ações" sheet from what applies: selection, filters and ordering when a
        /// column has a filter and there is more than one row, display type when more than one mode
        /// is configured, personalisation, then MaisOpcoes; with no entry it only shows an alert.
        /// </summary>
        private async void TbiAcoes_Clicked(object sender, EventArgs e)
        {
            bool fa = false;
            bool mc = false;
            // Verifica se deve mostrar a opção de filtro
            if (TabelaColunas.AsEnumerable().Where(l => l["grco_filtro"] != DBNull.Value).Count() > 0)
            {
                fa = true;
            }

            if (fa == true)
            {
                if (DataSource.Count <= 1)
                {
                    fa = false;
                }
            }

            // Verifica se deve mostrar a opção de tipo de exibição
            if (TabelaColunas.AsEnumerable().Where(l => l["grco_modo"].ToString().Contains(".")).Select(l => l["grco_modo"].ToString().Split('.')[0]).Distinct().Count() > 1)
            {
                mc = true;
            }
            
            string selecionarItens = "Selecionar " + entidadeNomePlural;
            
            // Sized for the four built-in entries plus the extra options, so any combination fits;
            // slots that are not used stay null.
            string[] AcoesExtras = new string[4 + (MaisOpcoes != null ? MaisOpcoes.Length : 0)];

            int a = 0;

            if (SelecionarItens)
            {
                AcoesExtras[a] = selecionarItens;
                a++;
            }

            if (fa)
            {
                AcoesExtras[a] = "Filtros e Ordenação";
                a++;
            }

            if (mc)
            {
                AcoesExtras[a] = "Tipo de Exibição";
                a++;
            }
            
            if (TemPersonalizacao && PodePersonalizar)
            {
                AcoesExtras[a] = "Personalizar Visualização";
                a++;
            }

            if (MaisOpcoes != null && MaisOpcoes.Length > 0)
            {
                for (int i = 0; i < MaisOpcoes.Length; i++)
                {
                    AcoesExtras[a] = MaisOpcoes[i];
                    a++;
                }
            }
           
            string response;

            if (a > 0)
            {
                response = await DisplayActionSheet("Mais Ações", "Cancelar", null, AcoesExtras);
            }
            else
            {
                await DisplayAlert("Nenhuma ação disponível.", "OK");
                return;
            }

            using (UserDialogs.Instance.Loading("Aguarde"))
            {
                // Yields briefly while the loading dialog is open before the chosen action runs;
                // the async void handlers called below are not awaited.
                await Task.Delay(10);
                if (response == "Filtros e Ordenação")
                {
                    TbiFiltro_Clicked(null, null);
                }
                else if (response == "Tipo de Exibição")
                {
                    TbiModoExibicao_Clicked(null, null);
                }
                else if (response == "Personalizar Visualização")
                {
                    TbiPesonaliza_Clicked(null, null);
                }
                else if (response == selecionarItens)
                {
                    await habilitaSelecao();
                }
                else if (MaisOpcoes != null && MaisOpcoes.Length > 0 && MaisOpcoes.Contains(response))
                {
                    // Custom actions receive the rows currently flagged as selected in the full
                    // DataSource, which may be none.
                    var linhasSelecionadas = DataSource.Where(l => l["selecionado"].ToString() == "true");
                    await MaisAcoes(response, linhasSelecionadas);
                }
            }
        }

        /// <summary>
        /// Hook for the MaisOpcoes entries; it does nothing here.
        /// </summary>
        public virtual async Task MaisAcoes(string opcao, IEnumerable<YsDataRow> linhasSelecionadas)
        {
        }

        private async void TbiFiltro_Clicked(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Offers the configured modes under user-facing labels and saves the chosen label in
        /// colaborador, where Popular reads it back. It also rewrites modo_exibicao on every loaded
        /// row, so the rows follow the new mode without a reload.
        /// </summary>
        private async void TbiModoExibicao_Clicked(object sender, EventArgs e)
        {
            List<string> temp = new List<string>();

            foreach (string modo in TabelaColunas.AsEnumerable().Where(l => l["grco_modo"].ToString().Contains(".")).Select(l => l["grco_modo"].ToString().Split('.')[0]).Distinct())
            {
                if (modo == "ColunaSimples")
                {
                    temp.Add("Normal");
                }
                else if (modo == "ColunaFoto")
                {
                    temp.Add("Catálogo");
                }
                else if (modo == "ColunaLadoALado")
                {
                    temp.Add("Lado a Lado");
                }
            }

            string response = await DisplayActionSheet("Modo de Exibição", "Cancelar", null, temp.ToArray());

            using (Data d = new Data())
            {
                d.Sql = "update colaborador set cola_tipo_visualizacao_grade=@cola_tipo_visualizacao_grade where cola_id=@cola_id";
                d.AddParameter("@cola_id", UserSession.UserID);

                if (response == "Normal")
                {
                    ModoExibicao = GridPageModoExibicao.ColunaSimples;

                    d.AddParameter("@cola_tipo_visualizacao_grade", "Normal");

                    foreach (YsDataRow l in DataSource)
                    {
                        l["modo_exibicao"] = ((int)ModoExibicao).ToString();
                    }
                }
                else if (response == "Catálogo")
                {
                    ModoExibicao = GridPageModoExibicao.ColunaFoto;

                    d.AddParameter("@cola_tipo_visualizacao_grade", "Catálogo");

                    foreach (YsDataRow l in DataSource)
                    {
                        l["modo_exibicao"] = ((int)ModoExibicao).ToString();
                    }
                }
                else if (response == "Lado a Lado")
                {
                    ModoExibicao = GridPageModoExibicao.ColunaLadoALado;

                    d.AddParameter("@cola_tipo_visualizacao_grade", "Lado a Lado");

                    foreach (YsDataRow l in DataSource)
                    {
                        l["modo_exibicao"] = ((int)ModoExibicao).ToString();
                    }
                }

                // Choosing "Cancelar" changes nothing and saves nothing.
                if (response != "Cancelar")
                {
                    await d.ExecuteQuery();
                }
            }
        }

        /// <summary>
        /// Hides the search bar while scrolling, but only when it holds no search text.
        /// </summary>
        private void LstMain_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (Lista.IsScrolling)
            {
                if (txtSearch.Text == null || txtSearch.Text.Trim().Length == 0)
                {
                    ocultarBarraBusca();
                }
            }
        }

        /// <summary>
        /// Optionally runs an incremental sync behind a loading dialog, then requeries; unlike
        /// Popular(true), the search text, filters and selection are kept.
        /// </summary>
        private async void Refreshing(object sender, EventArgs e)
        {
            if (SincronizarAoPullToRefresh)
            {
                using (UserDialogs.Instance.Loading("Aguarde..."))
                {
                    await Sync.IncrementalSync(Reg.AuthInfo, Reg.CaminhoXSD, Reg.DiretorioSincronia,
                                                Reg.DiretorioCacheImagens, Reg.Sistema);
                }
            }

            Populado = false;
            Lista.IsRefreshing = true;
            await this.Popular();
        }

        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each keystroke cancels the pending delay and starts a new one of 800 ms; Busca runs
            // on the captured UI context only when a delay finishes uncancelled, so typing "abc"
            // quickly leads to a single search after the last key.
            Interlocked.Exchange(ref throttleCts, new CancellationTokenSource()).Cancel();

            Task.Delay(TimeSpan.FromMilliseconds(800), throttleCts.Token)
                .ContinueWith(
                    (t) => Busca(),
                    CancellationToken.None,
                    TaskContinuationOptions.OnlyOnRanToCompletion,
                    TaskScheduler.FromCurrentSynchronizationContext()
                );
        }

        /// <summary>
        /// Clears the filter page's filters, if there is one, and then calls the overridable hook.
        /// </summary>
        private async void BtnRemoverFiltros_Clicked(object sender, EventArgs e)
        {
            if (paginaFiltro != null)
            {
                await paginaFiltro.LimparFiltros();
            }

            BtnRemoverFiltrosClicked();
        }

        public virtual async void BtnRemoverFiltrosClicked()
        {
        }

        /// <summary>
        /// Leaves selection mode: notifies the hook, clears all flags, resets the mode flag and
        /// hides the action bar.
        /// </summary>
        private void BtnCancelarAcoes_Clicked(object sender, EventArgs e)
        {
            SelecaoDesativada();
            deselecionarTudo();
            selecting = false;
            layBarraAcoes.OcultarElementoVisual();
        }

        private async void TxtSearch_SearchButtonPressed(object sender, EventArgs e)
        {
        }

        private void btnDeselecionarTudo_Clicked(object sender, EventArgs e)
        {
            deselecionarTudo();
        }

        private void btnSelecionarTudo_Clicked(object sender, EventArgs e)
        {
            selecionarTudo();
        }

        /// <summary>
        /// Deletes one record inside a transaction, shows a toast and then reloads with
        /// Popular(true), which also clears the search, filters and selection; any exception rolls
        /// back and returns false.
        /// </summary>
        public async Task<bool> ExcluirRegistro(int registroId)
        {
            using (var dados = new Data())
            {
                try
                {
                    await dados.BeginTransaction();

                    dados.Sql = sqlExclusao;
                    dados.AddParameter("@id", registroId);

                    await dados.ExecuteQuery();

                    dados.CommitTransaction();

                    if (!string.IsNullOrEmpty(MsgExcluidoOverride))
                    {
                        YsToast.Toast(MsgExcluidoOverride, 2, ToastPosition.Bottom);
                    }
                    else
                    {
                        // For example, entidadeNome "Pedido" with masculine gender gives "Pedido
                        // excluído com sucesso!".
                        YsToast.Toast(entidadeNome + " excluíd" + (entidadeGenero == "Masculino" ? "o" : "a") + " com sucesso!", 2, ToastPosition.Bottom);
                    }
                    await Popular(true);
                    return true;
                }
                catch
                {
                    dados.RollbackTransaction();
                    return false;
                }
            }
        }

        /// <summary>
        /// Asks for confirmation, keeps only the selected records the user may delete, deletes them
        /// in one transaction and reloads; any error rolls back and is thrown again.
        /// </summary>
        private async void BtnExcluir_Clicked(object sender, EventArgs e)
        {
            var linhasSelecionadas = DataSource.Where(l => l["selecionado"].ToString() == "true");

            if (linhasSelecionadas.Count() == 0)
            {
                await DisplayAlert(AppInfo.Name, "Selecione " + (entidadeGenero == "Masculino" ? "algum" : "alguma") + " " + entidadeNome.ToLower() + " para excluir.", "OK");
                return;
            }

            // For example, three selected rows give "Tem certeza que deseja excluir 3 pedidos?",
            // using the plural name in lower case.
            string msg = "Tem certeza que deseja excluir " + linhasSelecionadas.Count() + " " + (linhasSelecionadas.Count() > 1 ? entidadeNomePlural : entidadeNome).ToLower() + "?";

            if (linhasSelecionadas.Count() == 1)
            {
                if (!string.IsNullOrEmpty(CampoDescricao))
                {
                    // With a single row and CampoDescricao set, the question names the record by
                    // that column's value.
                    msg = "Tem certeza que deseja excluir " + (entidadeGenero == "Masculino" ? "o" : "a") + " " + entidadeNome + " " + linhasSelecionadas.First()[CampoDescricao] + "?";
                }
            }

            if (!string.IsNullOrEmpty(MsgSolicitarExclusao))
            {
                msg = MsgSolicitarExclusao;
            }

            var result = await DisplayAlert(AppInfo.Name, msg, "Sim", "Não");

            if (result)
            {
                var PodeExcluir = await VerificaPermissaoExcluir(linhasSelecionadas);

                using (var dados = new Data())
                {
                    try
                    {
                        await dados.BeginTransaction();

                        foreach (var linha in PodeExcluir)
                        {
                            dados.Sql = sqlExclusao;
                            dados.AddParameter("@id", linha[chavePrimaria]);

                            await dados.ExecuteQuery();
                        }

                        dados.CommitTransaction();
                        await Popular(true);
                    }
                    catch
                    {
                        dados.RollbackTransaction();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Checks permission code 5: with a restriction, only rows whose ys_cola_id equals the
        /// current user are kept and an alert reports any that were left out; without permission it
        /// alerts and returns an empty list; otherwise every selected row is returned.
        /// </summary>
        private async Task<List<YsDataRow>> VerificaPermissaoExcluir(IEnumerable<YsDataRow> linhasSelecionadas)
        {
            List<YsDataRow> PodeExcluir = new List<YsDataRow>();

            var temPermissao = await User.CheckPermissionRestrict(ModuleId, 5);

            if (temPermissao.PossuiPermissao && temPermissao.PossuiRestricao)
            {
                using (var dados = new Data())
                {
                    bool AlgumNaoPermitido = false;

                    foreach (YsDataRow linha in linhasSelecionadas)
                    {
                        dados.Sql = "SELECT ys_cola_id FROM " + TabelaNome + " WHERE " + chavePrimaria + "=@id";
                        dados.AddParameter("@id", linha[chavePrimaria]);
                        int colaboradorId = await dados.GetInteger();

                        if (colaboradorId == UserSession.UserID)
                        {
                            PodeExcluir.Add(linha);
                        }
                        else
                        {
                            AlgumNaoPermitido = true;
                        }
                    }

                    if (AlgumNaoPermitido)
                    {
                        await DisplayAlert("Alguns registros não puderam ser apagados por falta de permissão.", "OK");
                    }
                }
            }
            else if (temPermissao.PossuiPermissao == false)
            {
                await DisplayAlert("Você não possui permissão para apagar esse(s) registro(s).", "OK");
            }
            else
            {
                PodeExcluir = linhasSelecionadas.ToList();
            }

            return PodeExcluir;
        }

        /// <summary>
        /// Opens the form only when exactly one row is flagged; otherwise it explains that the user
        /// must select exactly one.
        /// </summary>
        private async void BtnEditar_Clicked(object sender, EventArgs e)
        {
            var linhasSelecionadas = DataSource.Where(l => l["selecionado"].ToString() == "true");

            if (linhasSelecionadas.Count() == 1)
            {
                await MostrarFormPage(linhasSelecionadas.FirstOrDefault());
            }
            else if (linhasSelecionadas.Count() > 1)
            {
                await DisplayAlert(AppInfo.Name, "Selecione somente " + (entidadeGenero == "Masculino" ? "um" : "uma") + " " + entidadeNome.ToLower() + " para editar.", "Entendi");
            }
            else
            {
                await DisplayAlert(AppInfo.Name, "Selecione " + (entidadeGenero == "Masculino" ? "algum" : "alguma") + " " + entidadeNome.ToLower() + " para editar.", "Certo");
            }
        }

        /// <summary>
        /// Calls the hook, resets the counter only in single-column mode, shows the action bar, and
        /// sets selecting only after the bar has been shown.
        /// </summary>
        private async Task habilitaSelecao()
        {
            SelecaoAtivada();

            if (ModoExibicao == GridPageModoExibicao.ColunaSimples)
            {
                lblContador.Text = "0";
            }

            await layBarraAcoes.MostrarElementoVisual(40);
            selecting = true;
        }

        /// <summary>
        /// Hook run when selection mode starts; it does nothing here.
        /// </summary>
        public virtual async void SelecaoAtivada()
        {

        }

        /// <summary>
        /// Hook run when selection mode is cancelled; it does nothing here.
        /// </summary>
        public virtual async void SelecaoDesativada()
        {

        }

        /// <summary>
        /// Hides the trash animation once it has finished playing.
        /// </summary>
        private void LotLixeira_OnFinish(object sender, EventArgs e)
        {
            lotLixeira.IsVisible = false;
        }

        /// <summary>
        /// Per-column selection hook for derived pages; it does nothing here.
        /// </summary>
        public virtual async Task ColunaSelecionada(YsDataRow info, ColunaBaseViewV2 colunaBaseView)
        {

        }

        /// <summary>
        /// In selection mode the back button cancels the selection and the page stays open;
        /// otherwise returning false leaves normal back navigation in place.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (selecting == true)
            {
                BtnCancelarAcoes_Clicked(null, null);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Click handler for the general-purpose button exposed as BtnCoringa; it does nothing
        /// unless a derived page overrides it.
        /// </summary>
        public virtual async void btnCoringa_Clicked(object sender, EventArgs e)
        {

        }
    }
}
