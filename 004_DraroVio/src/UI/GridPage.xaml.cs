/*
 * Loads a configurable list screen: the grid definition is read from mobile.grade by GridId, the
 * current user's enabled columns come from grade_coluna joined to grade_layout_mobile, and the
 * grid's stored query runs with an access-permission clause and fills a collection view.
 * montarGrade reads the definition and columns and then calls Popular, which fetches rows into
 * DataSource. RePopular and Busca then derive DataSourceFiltrado from DataSource by applying the
 * filter page, the search text and the chosen sort fields. They hand the result to the
 * GridViewModel and switch between the list and an empty-state layout. Each row's "selecionado"
 * field holds the multi-select state that the action bar, edit and delete read. A tap returns the
 * row to a CampoEscolha, toggles its selection, or opens a FormPage created by reflection from the
 * grid's form URL.
 */
using Acr.UserDialogs;
using Plugin.LocalNotifications;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.AccessControl;
using DraroVio.Dados;
using DraroVio.Dados.SQLite;
using DraroVio.Logs;
using DraroVio.UI.Extensions;
using DraroVio.UI.GridViewColumns;
using DraroVio.UI.GridViewFilters;
using static DraroVio.UI.GridViewColumns.ColunaBaseView;
using XF.Material.Forms.UI;
using System.Reflection;
using CarouselView.FormsPlugin.Abstractions;
using Plugin.LocalNotifications.Abstractions;
using DraroVio.UI.Form;
using System.Windows.Input;
using DLToolkit.Forms.Controls;
using OblaTra.Client.Mobile;

namespace DraroVio.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GridPage : AuthPage
    {
        /// <summary>
        /// Title read from grad_titulo. When Titulo is empty it is the base of the counted heading,
        /// for example "Clientes (12)".
        /// </summary>
        public string tituloOriginal;
        string sqlExclusao, nomeTipoForm, entidadeGenero;
        public string entidadeNome;
        public string entidadeNomePlural;
        /// <summary>
        /// Stays -1 unless FormPageUrl ends in a number in parentheses. Only a value above zero is
        /// passed to the form's constructor.
        /// </summary>
        int idForm = -1;
        /// <summary>
        /// When not empty it replaces both the page Title and the counted heading, so no row count
        /// is shown.
        /// </summary>
        public string Titulo { get; set; } = string.Empty;
        /// <summary>
        /// When not empty, montarGrade uses it as the query in place of grad_sql_consulta.
        /// </summary>
        public string sqlAlterado = string.Empty;
        /// <summary>
        /// Column name of the primary key, read from grad_chave_primaria. It is used to read a
        /// row's id and in the ownership queries before edit and delete.
        /// </summary>
        private string chavePrimaria;
        /// <summary>
        /// Only gates the scroll back to ItemSelecionado in OnAppearing; OnPostAppearing scrolls
        /// whatever its value.
        /// </summary>
        public bool relocateOnAppearing = true;
        /// <summary>
        /// Set by MostrarFormPage to the opened row's index in the view model source. Scrolling
        /// happens only when it is above 0, so the first row never causes a scroll.
        /// </summary>
        public int ItemSelecionado { get; set; } = -1;

        /// <summary>
        /// Resolved from FormPageUrl in montarGrade, or replaced by btnPF_Clicked/btnPJ_Clicked.
        /// The replacement stays in effect, so later new-record clicks open that type too. When
        /// null, MostrarFormPage opens nothing.
        /// </summary>
        Type formPageType;
        FormPage formPage;
        /// <summary>
        /// Set while the filter page is being pushed, so a second click during the push returns
        /// without pushing again.
        /// </summary>
        bool FiltroOpening = false;
        /// <summary>
        /// Set true just before the filter modal opens. OnDisappearing then keeps OpenFromStart,
        /// and OnAppearing skips rebuilding on return. OnAppearing clears it afterwards.
        /// </summary>
        public bool Filtrando = false;
        GridPageModoExibicao modoExibicao;
        /// <summary>
        /// Base query of the grid. Popular wraps it in a subselect, and any "{0}" in it is replaced
        /// by RestringirConsulta2.
        /// </summary>
        public string sql;

        /// <summary>
        /// True while multi-select mode is on. Taps then toggle rows instead of opening forms, and
        /// the back button leaves the mode instead of the page.
        /// </summary>
        public bool selecting = false;
        /// <summary>
        /// Controls whether the "Mais Ações" sheet offers the "Selecionar &lt;plural&gt;" entry.
        /// </summary>
        public bool SelecionarItens { get; set; } = true;
        public bool SelecaoAtiva { get; set; } = true;
        /// <summary>
        /// Read when visibility of the new button is decided and when the empty-state add button is
        /// built. It is forced to false in choice mode and when insertion is not allowed.
        /// </summary>
        public bool MostrarBotaoNovo { get; set; } = true;
        /// <summary>
        /// MsgSolicitarExclusao replaces the whole delete confirmation text. MsgExcluidoOverride
        /// replaces the success toast in ExcluirRegistro.
        /// </summary>
        public string MsgSolicitarExclusao;
        public string MsgExcluidoOverride;
        /// <summary>
        /// Column whose value names the row in the confirmation text when exactly one row is
        /// deleted.
        /// </summary>
        public string CampoDescricao;
        private StackLayout layoutInferior = new StackLayout();

        /// <summary>
        /// Built in montarGrade from columns flagged grco_ordenavel. Entries with Selecionado true
        /// set the sort keys in list order: the first one is primary and the rest break ties.
        /// </summary>
        public List<GridPageOrdem> CamposOrdenaveis { get; set; } = new List<GridPageOrdem>();
        /// <summary>
        /// These labels are not placed on the page. They only hold texts that MontaLaySemRegistro
        /// copies into the labels it creates.
        /// </summary>
        Label lblNenhumRegistro = new Label();
        Label lblNenhumRegistroSubtitulo = new Label();

        /// <summary>
        /// Together with TemPersonalizacao it decides whether "Personalizar Visualização" appears
        /// in the action sheet.
        /// </summary>
        public bool PodePersonalizar { get; set; } = true;
        /// <summary>
        /// Read only in montarLayoutInicial, so it has to be set before the page first appears.
        /// </summary>
        public bool AnimarBotaoNovo { get; set; } = true;

        #region Propriedades

        public string TextoBusca { get; private set; }
        /// <summary>
        /// From grad_tabela, null when the column is DBNull. It prefixes ys_cola_id in the access
        /// clause and names the table in the ownership checks.
        /// </summary>
        public string TabelaNome { get; private set; }

        public RalviLor BtnCoringa => btnCoringa;

        public int GridId { get; set; }

        /// <summary>
        /// Full result of the last Popular query. Columns listed in TabelaColunas have null values
        /// turned into empty strings, and the selection flags live in each row's "selecionado"
        /// field.
        /// </summary>
        public ObservableCollection<YsDataRow> DataSource { get; set; }

        /// <summary>
        /// DataSource after filters, search and sort. After sorting it can be a lazy ordered
        /// sequence that is recomputed each time it is enumerated.
        /// </summary>
        public IEnumerable<YsDataRow> DataSourceFiltrado { get; set; }

        /// <summary>
        /// From grad_form_page_url. Null hides the new button. A value such as "Tipo(5)" gives the
        /// type name "Tipo" and idForm 5.
        /// </summary>
        public string FormPageUrl { get; set; }

        /// <summary>
        /// Column rows ordered by grco_ordem, limited to active columns the current user has active
        /// in grade_layout_mobile. Search, filters, sort fields and display modes are all derived
        /// from it.
        /// </summary>
        public DataTable TabelaColunas { get; set; }

        public YsImageButton BtnNovo => btnNovo;

        /// <summary>
        /// Returns the same button as BtnNovo.
        /// </summary>
        public YsImageButton BtnNovo2 => btnNovo;

        public SearchBar TxtSearch => txtSearch;

        public Xamarin.Forms.Button BtnExcluir => btnExcluir;

        public StackLayout LayoutSuperior => layoutSuperior;

        public StackLayout LayoutInferior => layInferior;

        public Label TituloPagina => Titulo2;

        public StackLayout LayFiltros => layFiltros;

        /// <summary>
        /// Becomes true once Popular loads at least one row. While it is true, Popular skips the
        /// query unless forced, and Refreshing clears it so a pull always queries again.
        /// </summary>
        public bool Populado { get; set; }

        /// <summary>
        /// Choice mode: a tap stores the row in CampoEscolha.Info and pops the page instead of
        /// opening a form.
        /// </summary>
        public bool IsCampoEscolha { get; set; }
        public CampoEscolha CampoEscolha { get; set; }

        public StackLayout LayBarraAcoes => layBarraAcoes;

        /// <summary>
        /// The setter always calls configurarListView with force, so the item layout is reapplied
        /// even after the grid has been built.
        /// </summary>
        public GridPageModoExibicao ModoExibicao
        {
            get => modoExibicao;
            set
            {
                modoExibicao = value;
                configurarListView(true);
            }
        }

        /// <summary>
        /// Used only in the plain empty state, with no filters and no search text. When null,
        /// generated gendered texts are used instead.
        /// </summary>
        public string MensagemNenhumRegistroTitulo { get; set; }
        public string MensagemNenhumRegistroSubTitulo { get; set; }
        public ImageSource ImagemNenhumRegistro { get; set; }

        public YsCollectionView Lista { get; set; }

        /// <summary>
        /// When true, pull-to-refresh runs an incremental sync before querying again.
        /// </summary>
        public bool SincronizarAoPullToRefresh { get; set; }

        /// <summary>
        /// Set while ColunaTapped is running, so a second tap during navigation is ignored.
        /// </summary>
        public bool FormOpening { get; private set; }

        /// <summary>
        /// True until the page first disappears for a reason other than the filter modal. While it
        /// is true, OnAppearing builds the toolbar and button handlers.
        /// </summary>
        public bool OpenFromStart { get; set; }
        /// <summary>
        /// Recomputed by VerificaTemPersonalizacao on every appearance.
        /// </summary>
        public bool TemPersonalizacao { get; set; } = false;

        /// <summary>
        /// View model set as BindingContext. The list binds to its Colecao, and it receives the
        /// filtered rows through Popular and paging through LoadMore.
        /// </summary>
        public GridViewModel Source { get; set; }
        public DateTime searchTime { get; set; } //Tempo de busca

        /// <summary>
        /// Extra action-sheet labels. The chosen label is passed to MaisAcoes along with the
        /// selected rows.
        /// </summary>
        public string[] MaisOpcoes { get; set; }

        public bool Buscando { get; private set; }

        /// <summary>
        /// Set at the start of montarGrade, so later calls return at once. It also makes
        /// configurarListView return early unless forced.
        /// </summary>
        public bool gradeMontada;

        /// <summary>
        /// Result of the Inserir permission check in montarGrade. It gates the new button and the
        /// new-record path of MostrarFormPage.
        /// </summary>
        public bool PodeIncluir { get; private set; }

        public Grid LayVazia => layVazio;

        public bool CarregamentoPesado;

        #endregion

        /// <summary>
        /// Opens the page in normal list mode, not in choice mode.
        /// </summary>
        public GridPage(int gridId) : this(gridId, false)
        {
            
        }


        /// <summary>
        /// Token of the pending debounced search. Each keystroke swaps in a new source and cancels
        /// the old one.
        /// </summary>
        CancellationTokenSource throttleCts = new CancellationTokenSource();

        /// <summary>
        /// The view model is created and bound before InitializeComponent, so XAML bindings find
        /// it. Lista must be assigned before the paging event handler is attached.
        /// </summary>
        public GridPage(int gridId, bool isCampoEscolha)
        {
            Source = new GridViewModel(this);
            BindingContext = Source;
            GridId = gridId;
            IsCampoEscolha = isCampoEscolha;
            DLToolkit.Forms.Controls.FlowListView.Init();
            OpenFromStart = true;
            InitializeComponent();
            Lista = lstMain;
            Lista.CollectionView.RemainingItemsThresholdReached += CollectionView_RemainingItemsThresholdReached;
            ImagemNenhumRegistro = FontAwesome.Get("\uF583", Color.Gray, 80);
        }

        private void CollectionView_RemainingItemsThresholdReached(object sender, EventArgs e)
        {
            // Asks the view model to append the next page when the list nears its end.
            Source.LoadMore();
        }

        /// <summary>
        /// Counts removable columns of this grid that have layout rows, leaving out the listed
        /// "...Coluna1", invisible and icon modes. Any count above zero offers personalization.
        /// </summary>
        private async Task VerificaTemPersonalizacao()
        {
            using (var dados = new Data())
            {
                dados.Sql = @"SELECT count(*) FROM mobile.grade_coluna 
                            INNER JOIN grade_layout_mobile ON (grco_id = glmo_grco_id)
                            WHERE grco_grad_id = @grco_grad_id 
                            AND grco_removivel = TRUE 
                            AND grco_modo != 'ColunaSimples.Coluna1'
                            AND grco_modo != 'ColunaLadoALado.Coluna1'
                            AND grco_modo != 'ColunaFoto.Coluna1'
                            AND grco_modo != 'ColunaSimples.ColunaInvisivel'
                            AND grco_modo != 'ColunaSimples.ColunaIcone'
                            ORDER BY grco_modo";
                dados.AddParameter("@grco_grad_id", GridId);
                var quantidade = await dados.GetInteger();
                TemPersonalizacao = quantidade > 0;
            }
        }

        public virtual async Task AoPopularColuna(YsDataRow linha,ColunaBaseView coluna)
        {

        }

        protected override async void OnAppearing()
        {
            // On every appearance: choice-mode prompt, then grid build, then the personalization
            // check, then the scroll back to the last opened row.
            base.OnAppearing();
            if (IsCampoEscolha)
            {
                // For example, "Masculino" with entidadeNome "cliente" gives "Escolha o cliente
                // desejado."; any other gender gives "Escolha a ... desejada.".
                lblCampoEscolha.Text = "Escolha " + (entidadeGenero == "Masculino" ? "o" : "a") + " " + entidadeNome + " desejad" + (entidadeGenero == "Masculino" ? "o" : "a") + ".";
                await layCampoEscolha.MostrarElementoVisual();
                // In choice mode the new button is suppressed before the grid decides its
                // visibility.
                MostrarBotaoNovo = false;

                if (GridId == 31)
                {
                    flexAdicionarCliente.IsVisible = true;
                }
                // Marked open here and closed in OnDisappearing.
                CampoEscolha.Aberto = true;
            }
            // After the first appearance both calls return at once, because gradeMontada is
            // already true. Returning from the filter modal skips this block entirely.
            if (!OpenFromStart && !Filtrando)
            {
                configurarListView();
                montarGrade();
            }
            else if (!Filtrando)
            {
                montarLayoutInicial();
                montarGrade();
            }
            // Cleared so the next ordinary appearance runs the normal branches again.
            Filtrando = false;

            Lista.VerticalOptions = LayoutOptions.FillAndExpand;

            await VerificaTemPersonalizacao();

            var timeout = 1; //You can use 50ms or more depending on your scroll target element 
            if (ItemSelecionado > 0 && relocateOnAppearing)
            {
                // The one-shot timer (returning false stops it) defers the scroll until after the
                // list's layout pass.
                Device.StartTimer(TimeSpan.FromMilliseconds(timeout), () =>
                {
                    Lista.CollectionView.ScrollTo(ItemSelecionado, -1, ScrollToPosition.Center, false);
                    return false;
                });
            }
        }

        private async void btnPF_Clicked(object sender, EventArgs e)
        {
            // The type is looked up by name in the app assembly; if not found it is null and
            // MostrarFormPage opens nothing.
            formPageType = Reg.AppAssembly.GetType("IxlaVo.Modulo.ClientePfForm");
            await MostrarFormPage();
        }

        private async void btnPJ_Clicked(object sender, EventArgs e)
        {
            formPageType = Reg.AppAssembly.GetType("IxlaVo.Modulo.ClientePjForm");
            await MostrarFormPage();
        }

        protected override void OnDisappearing()
        {
            // The filter modal keeps OpenFromStart true; any other navigation away marks the first
            // appearance as done.
            base.OnDisappearing();
            if (!Filtrando)
            {
                OpenFromStart = false;
            }
            if (IsCampoEscolha)
            {
                CampoEscolha.Aberto = false;
            }
        }

        /// <summary>
        /// Loads rows into DataSource and then calls RePopular. With forcar it first clears the
        /// search text, the filters, the selection and Populado, so the query always runs. Without
        /// it, the query runs only while Populado is false.
        /// </summary>
        public virtual async Task Popular(bool forcar = false)
        {
            try
            {

                if (forcar)
                {
                    // Marshalled to the main thread, since Popular can be awaited from background
                    // continuations.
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

                if (!Populado)
                {
                    using (var dados = new Data())
                    {
                        // Distinct mode prefixes of grco_modo; for example "ColunaFoto.Coluna1"
                        // gives "ColunaFoto".
                        var formatoModosExibicao = TabelaColunas
                            .AsEnumerable()
                            .Where(l => l["grco_modo"].ToString().Contains("."))
                            .Select(l => l["grco_modo"].ToString().Split('.')[0]).Distinct();

                        var quantidadeModos = 0;
                        foreach (var modoExibicao in formatoModosExibicao)
                        {
                            if (modoExibicao == "ColunaSimples")
                            {
                                quantidadeModos += 1;
                            }
                            else if (modoExibicao == "ColunaFoto")
                            {
                                quantidadeModos += 1;
                            }
                            else if (modoExibicao == "ColunaLadoALado")
                            {
                                quantidadeModos += 1;
                            }
                        }

                        // The user's saved preference is applied only when all three modes are
                        // configured. An unknown or empty value leaves ModoExibicao as it is.
                        if (quantidadeModos == 3)
                        {
                            dados.Sql = "select cola_tipo_visualizacao_grade from colaborador where cola_id = @cola_id";
                            dados.AddParameter("@cola_id", UserSession.UserID);
                            var tipoDeVisualizacao = await dados.GetStringAsync();

                            if (tipoDeVisualizacao == "Normal")
                            {
                                ModoExibicao = GridPageModoExibicao.ColunaSimples;
                            }
                            else if (tipoDeVisualizacao == "Catálogo")
                            {
                                ModoExibicao = GridPageModoExibicao.ColunaFoto;
                            }
                            else if (tipoDeVisualizacao == "Lado a Lado")
                            {
                                ModoExibicao = GridPageModoExibicao.ColunaLadoALado;
                            }
                        }

                        // Adds constant columns for selection and display mode in front of the
                        // grid's query. For example, "SELECT * FROM x {0}" becomes "SELECT 'false'
                        // AS selecionado, '<mode number>' AS modo_exibicao, * FROM (SELECT * FROM
                        // x {0})".
                        var sqlRestrito = $"SELECT 'false' AS selecionado, '{(int)ModoExibicao}' AS modo_exibicao, * FROM ({sql})";
                        dados.Sql = sqlRestrito;
                        // The subclass hook runs before the "{0}" placeholder is replaced, so any
                        // placeholder it keeps or adds still gets the access clause.
                        ManipularConsulta(dados);
                        dados.Sql = await RestringirConsulta2(dados.Sql);

                        var ds = await dados.GetObservableCollection();


                        var indice = 0;
   
                        // Null or DBNull values of listed columns become empty strings, so later
                        // code that calls ToString on these fields does not meet null.
                        foreach (var linha in ds)
                        {
                            foreach (var coluna in TabelaColunas.AsEnumerable())
                            {
                               
                                if (linha[coluna["grco_campo"].ToString()] is DBNull || linha[coluna["grco_campo"].ToString()] == null)
                                {
                                    ds[indice][coluna["grco_campo"].ToString()] = string.Empty;
                                }
                            }

                            indice++;
                        }


                        DataSource = ds;
                        // An empty result leaves Populado false, so the next call without force
                        // queries again.
                        if (DataSource.Count > 0)
                            Populado = true;
                        await RePopular();
                    }
                }

               
            }
            finally
            {
                // Runs even when the query throws, so the refresh spinner always stops; the
                // exception still propagates.
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    Lista.IsRefreshing = false;
                });
            }
        }

        /// <summary>
        /// Delegates to RestringirConsulta2.
        /// </summary>
        public async Task<string> RestringirConsulta(string novoSql)
        {
            return await RestringirConsulta2(novoSql); ;
        }

        /// <summary>
        /// Replaces "{0}" with a ys_cola_id clause built from the ids the user may view. With
        /// TabelaNome "pedido" and ids "3,7", "... WHERE a=1 {0}" becomes "... WHERE a=1 AND
        /// pedido.ys_cola_id IN (3,7)". A query with no WHERE gets "WHERE pedido.ys_cola_id IN
        /// (3,7)". Without ids or a table name, or on any exception, the placeholder is removed.
        /// Text without "{0}" is returned unchanged.
        /// </summary>
        public async Task<string> RestringirConsulta2(string novoSql)
        {
            try
            {
                var sql = novoSql;
                var idsDeAcessoPermitido = await User.GetIdsAllowed(ModuleId, (int)NivelAcesso.Visualizar);

                if (!string.IsNullOrEmpty(idsDeAcessoPermitido))
                {
                    if (TabelaNome != null)
                    {
                        string nomeTabelaMaisPonto = TabelaNome + ".";

                        // WHERE is recognised only as "WHERE", "where" or "Where", anywhere in the
                        // text.
                        if ((sql.Contains("WHERE") || sql.Contains("where") || sql.Contains("Where")) && sql.Contains("{0}"))
                        {
                            sql = sql.Replace("{0}", $"AND {nomeTabelaMaisPonto}ys_cola_id IN ({idsDeAcessoPermitido})");
                        }
                        else
                        {
                            if (sql.Contains("{0}"))
                            {
                                sql = sql.Replace("{0}", $"WHERE {nomeTabelaMaisPonto}ys_cola_id IN ({idsDeAcessoPermitido})");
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
            catch (Exception err)
            {
                // caso alguma exceção, me retorna o sql original
                return novoSql.Replace("{0}", "");
            }
        }

        /// <summary>
        /// Filters, searches and sorts DataSource on a worker thread, then shows either the list or
        /// the empty-state layout on the main thread, and finally runs OnPostAppearing.
        /// </summary>
        public async Task RePopular()
        {
            
            // Always starts from the whole DataSource, so filters and search never build on an
            // earlier result.
            DataSourceFiltrado = DataSource;
            await Task.Run(() =>
            {
                if (paginaFiltro != null && paginaFiltro.Filtros != null && paginaFiltro.Filtros.Count > 0)
                {
                    paginaFiltro.AplicarFiltros();
                    // The filter bar is hidden when no filter holds any value. For example,
                    // filters with 0 and 2 values sum to 2, so the bar is shown.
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

                // Each row is tested against the trimmed, diacritic-free search text.
                if (txtSearch.Text != null && txtSearch.Text.Trim().Length > 0)
                {
                    var list = new List<YsDataRow>();
                    foreach (var l in DataSourceFiltrado)
                    {
                        if (condicaoBusca(l, Utilities.RemoveDiacritics(txtSearch.Text.Trim())))
                        {
                            list.Add(l);
                        }
                    }

                    DataSourceFiltrado = list;
                }

                //caso tenha pelo menos 1 item checado para ordenação no popup, ELE ordena pelo campo informado.
                var camposOrdem = CamposOrdenaveis.Where(l => l.Selecionado);
                // For example, fields [nome ASC, data DESC] sort by OrderBy(nome) and then
                // ThenByDescending(data); field values are compared as the objects stored in the
                // row.
                if (camposOrdem != null && camposOrdem.Count() > 0)
                {
                    IOrderedEnumerable<YsDataRow> a;
                    if (camposOrdem.First().Tipo == GridPageOrdemTipo.ASC)
                        a = DataSourceFiltrado.OrderBy(y => y[camposOrdem.First().Campo]);
                    else
                        a = DataSourceFiltrado.OrderByDescending(x => x[camposOrdem.First().Campo]);


                    foreach (var co in camposOrdem.Skip(1))
                    {
                        if (co.Tipo == GridPageOrdemTipo.ASC)
                            a = a.ThenBy(y => y[co.Campo]);
                        else
                            a = a.ThenByDescending(y => y[co.Campo]);
                    }

                    DataSourceFiltrado = a;
                }
            });

            // Count() enumerates the sequence, which runs any pending lazy sort.
            if (DataSourceFiltrado.Count() > 0)
            {
                {
                    layVazio.IsVisible = false;
                    layVazio.Children.Clear();
                    // With no form URL the button is hidden. Without insert permission it is
                    // hidden and MostrarBotaoNovo is cleared as well, so the empty-state add
                    // button is hidden too. Otherwise it follows MostrarBotaoNovo.
                    if (FormPageUrl == null)
                    {
                        btnNovo.IsVisible = false;
                    }
                    else
                    {
                        if (!PodeIncluir)
                            MostrarBotaoNovo = btnNovo.IsVisible = false;
                        else
                            btnNovo.IsVisible = MostrarBotaoNovo;
                    }

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Source.Popular(DataSourceFiltrado);
                        // The binding to the view model's Colecao is set after the view model is
                        // filled.
                        Lista.CollectionView.SetBinding(ItemsView.ItemsSourceProperty, "Colecao");
                        Lista.IsVisible = true;
                        gridList.IsVisible = true;
                        // For example, tituloOriginal "Clientes" with 12 rows shows "Clientes
                        // (12)" unless Titulo overrides it.
                        Titulo2.Text = Titulo != string.Empty ? Titulo : string.Format("{0} ({1})", tituloOriginal, DataSourceFiltrado.Count());
                        Lista.IsRefreshing = false;
                    });
                }
            }
            else
            {
                // The empty-state texts depend on whether filters exist and whether search text is
                // present. A masculine "cliente" with search only gives "Nenhum cliente encontrado
                // com a busca realizada."; a feminine entity gives "Nenhuma ... encontrada".
                Device.BeginInvokeOnMainThread(async () =>
                {

                    // This checks only whether filter objects exist, not whether they hold values.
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
                        else if (IsCampoEscolha)
                        {
                            lblNenhumRegistroSubtitulo.Text = "";
                        }
                        else
                        {
                            lblNenhumRegistroSubtitulo.Text = "Clique no (+) para adicionar " + (entidadeGenero == "Masculino" ? "um" : "uma") + " " + entidadeNome + ".";
                        }
                    }
                    Lista.IsVisible = false;
                    gridList.IsVisible = false;
                    layVazio.IsVisible = true;
                    // Children are created only when layVazio is empty. The non-empty branch
                    // clears them, so the next empty result builds them again with the current
                    // texts.
                    if (layVazio.Children.Count == 0)
                    {
                        // Hidden because the empty layout carries its own add button.
                        btnNovo.IsVisible = false;
                        MontaLaySemRegistro();
                    }
                    // The empty state shows no count; it falls back to an empty string when
                    // tituloOriginal is null.
                    Titulo2.Text = Titulo != string.Empty ? Titulo : tituloOriginal ?? "";

                });

            }

            await OnPostAppearing();
        }

        /// <summary>
        /// Runs the same filter, search and sort as RePopular, but synchronously on the calling
        /// thread and without querying again. When nothing matches, the messages only tell apart
        /// having search text or not, and both mention filters.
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
                var list = new List<YsDataRow>();
                foreach (var l in DataSourceFiltrado)
                {
                    if (condicaoBusca(l, Utilities.RemoveDiacritics(txtSearch.Text.Trim())))
                    {
                        list.Add(l);
                    }
                }
                DataSourceFiltrado = list;
            }

            //caso tenha pelo menos 1 item checado para ordenação no popup, ELE ordena pelo campo informado.
            var camposOrdem = CamposOrdenaveis.Where(l => l.Selecionado);
            if (camposOrdem != null && camposOrdem.Count() > 0)
            {
                IOrderedEnumerable<YsDataRow> a;
                if (camposOrdem.First().Tipo == GridPageOrdemTipo.ASC)
                    a = DataSourceFiltrado.OrderBy(y => y[camposOrdem.First().Campo]);
                else
                    a = DataSourceFiltrado.OrderByDescending(x => x[camposOrdem.First().Campo]);


                foreach (var co in camposOrdem.Skip(1))
                {
                    if (co.Tipo == GridPageOrdemTipo.ASC)
                        a = a.ThenBy(y => y[co.Campo]);
                    else
                        a = a.ThenByDescending(y => y[co.Campo]);
                }

                DataSourceFiltrado = a;
            }


            if (DataSourceFiltrado.Count() > 0)
            {

                layVazio.IsVisible = false;
                layVazio.Children.Clear();
                if (FormPageUrl == null)
                {
                    btnNovo.IsVisible = false;
                }
                else
                {
                    if (!PodeIncluir)
                        MostrarBotaoNovo = btnNovo.IsVisible = false;
                    else
                        btnNovo.IsVisible = MostrarBotaoNovo;
                }


                // Updated directly, since TxtSearch_TextChanged schedules Busca on the UI
                // synchronization context.
                Source.Popular(DataSourceFiltrado);
                Lista.CollectionView.SetBinding(ItemsView.ItemsSourceProperty, "Colecao");
                Lista.IsVisible = true;
                gridList.IsVisible = true;
                Titulo2.Text = Titulo != string.Empty ? Titulo : string.Format("{0} ({1})", tituloOriginal, DataSourceFiltrado.Count());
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
                        btnNovo.IsVisible = false;
                        MontaLaySemRegistro();
                    }
                    Titulo2.Text = Titulo != string.Empty ? Titulo : tituloOriginal ?? "";

                });

            }

            Buscando = false;
            OnPostAppearing();
        }

        /// <summary>
        /// Virtual, so a subclass can replace the post-load step. Here it schedules the same
        /// one-shot scroll as OnAppearing, without the relocateOnAppearing check.
        /// </summary>
        protected virtual async Task OnPostAppearing()
        {
            var timeout = 1; //You can use 50ms or more depending on your scroll target element 
            if (ItemSelecionado > 0)
            {
                Device.StartTimer(TimeSpan.FromMilliseconds(timeout), () =>
                {
                    Lista.CollectionView.ScrollTo(ItemSelecionado, -1, ScrollToPosition.Center, false);
                    return false;
                });
            }
        }

        /// <summary>
        /// Fills layVazio with an image, a title, a subtitle and a round add button. The label
        /// texts are copied at this moment from the holder labels, so they have to be set first.
        /// </summary>
        private void MontaLaySemRegistro()
        {
            var img = new Image
            {
                Margin = new Thickness(0, 150, 0, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Source = ImagemNenhumRegistro
            };
            var lbl = new Label
            {
                Margin = new Thickness(20, 0, 20, 0),
                FontSize = 18,
                TextColor = Color.Gray,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = lblNenhumRegistro.Text
            };
            var lblSubtitle = new Label
            {
                Margin = new Thickness(20, 150, 20, 0),
                TextColor = Color.Gray,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = lblNenhumRegistroSubtitulo.Text
            };
            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += async (s, e) =>
            {
                await MostrarFormPage();
            };
            // Visibility is fixed from MostrarBotaoNovo when the button is built.
            YsImageButton botao = new YsImageButton
            {
                IsVisible = MostrarBotaoNovo,
                BackgroundColor = (Color)Application.Current.Resources["CorPrimaria"],
                CornerRadius = 30,
                WidthRequest = 60,                
                HeightRequest = 60,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 80, 5, 5),
                ImageSource = FontAwesome.Get("\uF067", Color.White, 30),                
            };
            botao.Clicked += async (s, e) =>
            {
                await MostrarFormPage();
            };
            StackLayout stackLay = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, };
            layVazio.Children.Add(img);
            layVazio.Children.Add(lbl);
            layVazio.Children.Add(lblSubtitle);
            layVazio.Children.Add(botao);
        }

        /// <summary>
        /// Hook called by Popular with the Data already holding the wrapped query, before
        /// placeholder substitution. A subclass can change dados.Sql or add parameters here.
        /// </summary>
        public virtual void ManipularConsulta(Data dados)
        {
        }

        /// <summary>
        /// Opens the grid's form inside a loading dialog. With a row it opens in edit mode after
        /// the edit permission check; without one it opens a new record and requires PodeIncluir.
        /// Returning early disposes the dialog through the using block.
        /// </summary>
        public virtual async Task MostrarFormPage(YsDataRow linha = null)
        {
            using (UserDialogs.Instance.Loading("Carregando", null, null, true, MaskType.Black))
            {
                // Remembers the row's position so the list can scroll back to it after the form
                // closes.
                if (Source.Source != null)
                    this.ItemSelecionado = Source.Source.IndexOf(linha);

                if (formPageType != null)
                {
                    // A positive idForm selects the constructor that takes an int; otherwise the
                    // parameterless constructor is used.
                    if (idForm > 0)
                        formPage = Activator.CreateInstance(formPageType, idForm) as FormPage;
                    else
                        formPage = Activator.CreateInstance(formPageType) as FormPage;

                    // Gives the form a reference back to this grid.
                    formPage.GridPage = this;
                    if (linha != null)
                    {
                        // The primary key value has to convert to Int32, both for the check and
                        // for RegistroId.
                        if (!await VerificaPermissaoEditar(Convert.ToInt32(linha[chavePrimaria])))
                            return;

                        formPage.Operacao = FormOperacao.Editar;
                        formPage.RegistroId = Convert.ToInt32(linha[chavePrimaria]);
                        await formPage.Popular();
                    }
                    else
                    {
                        if (!PodeIncluir)
                        {
                            await DisplayAlert("Você não tem permissão inserir um novo registro.", "OK");
                            return;
                        }
                        formPage.Operacao = FormOperacao.Novo;
                    }
                    await Navigation.PushAsync(formPage);
                }
            }
       
        }

        /// <summary>
        /// Has three outcomes. Allowed with record restriction: the record's ys_cola_id must equal
        /// the user, for example owner 9 against user 7 denies. Not allowed: denies. Allowed
        /// without restriction: true. Each denial shows an alert.
        /// </summary>
        public async Task<bool> VerificaPermissaoEditar(int registroId)
        {
            var (acessoPermitido, verificarPermissaoRegistro) = await User.CheckPermissionRestrict(ModuleId, (int)NivelAcesso.Alterar);
            if (acessoPermitido && verificarPermissaoRegistro)
            {
                using (var dados = new Data())
                {
                    // The table and key names come from the grid definition; only the id is passed
                    // as a parameter.
                    dados.Sql = $"SELECT ys_cola_id FROM {TabelaNome} WHERE {chavePrimaria} = @id";
                    dados.AddParameter("@id", registroId);
                    var idRegistro = await dados.GetInteger();
                    if (idRegistro != UserSession.UserID)
                    {
                        await DisplayAlert("Você não tem permissão para alterar o registro.", "OK");
                        return false;
                    }
                }
            }
            else if (!acessoPermitido)
            {
                await DisplayAlert("Você não tem permissão para alterar o registro.", "OK");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Chooses among three actions. Choice mode returns the row. If any row in DataSource is
        /// already selected, or select mode is on, the tap toggles the row. Otherwise the row's
        /// form opens.
        /// </summary>
        public virtual async Task ColunaTapped(YsDataRow linha)
        {
            if (FormOpening)
                return;
            FormOpening = true;
            if (IsCampoEscolha)
            {
                CampoEscolha.Info = linha;
                await Navigation.PopAsync();
            }
            else if ((DataSource.Where(l => l["selecionado"].ToString() == "true").Count() > 0 || selecting))
            {
                // Selection is held as the strings "true" and "false".
                linha["selecionado"] = linha["selecionado"].ToString() == "true" ? "false" : "true";
            }
            else
            {
                
                await MostrarFormPage(linha);
            }

            FormOpening = false;
        }

        /// <summary>
        /// Counts selected rows across all of DataSource, not only the visible ones. The bar and
        /// counter update only while select mode is on; otherwise the counter goes back to "0".
        /// </summary>
        internal virtual async Task SelecaoAlterada(View celula)
        {
            var celulasSelecionadas = DataSource.Where(l => l["selecionado"].ToString() == "true").Count();
            if (celulasSelecionadas > 0 &&
                selecting)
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
        /// Sets the item layout for the current mode: side by side uses 3 columns on tablets and 2
        /// elsewhere, and the other modes use 1. Without forcar it does nothing once the grid is
        /// built.
        /// </summary>
        private void configurarListView(bool forcar = false)
        {
            var montado = gradeMontada;
            if (forcar) montado = false;

            if (montado) return;


            if (ModoExibicao == GridPageModoExibicao.ColunaLadoALado)
            {
                Lista.MinimumWidthRequest = 180;
                Lista.Margin = new Thickness(0);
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

            // Checks the field rather than the local flag, so a forced call after montarGrade has
            // started only changes the layout. In that case the rows are pushed by RePopular and
            // Busca.
            if (DataSourceFiltrado != null && !gradeMontada)
            {
                Source.Popular(DataSourceFiltrado);


                Lista.CollectionView.SetBinding(ItemsView.ItemsSourceProperty, "Colecao");
                Titulo2.Text = Titulo != string.Empty ? Titulo : string.Format("{0} ({1})", tituloOriginal, DataSourceFiltrado.Count());                
            }
            
        }
        /// <summary>
        /// Sets the flag before any await, so repeated calls return at once. It then reads the
        /// definition, checks permissions, syncs the layout rows, loads columns, sets the template
        /// and resolves the form type, and loads rows if needed. Any exception, including a GridId
        /// with no row, logs the error, alerts and pops the page.
        /// </summary>
        public async void montarGrade()
        {
            try
            {
                if (gradeMontada)
                    return;
                gradeMontada = true;
                using (var dados = new Data())
                {
                    dados.Sql = "SELECT * FROM mobile.grade WHERE grad_id = @grad_id";
                    dados.AddParameter("@grad_id", GridId);
                    var tabela = await dados.GetDataTable();
                    var info = tabela.Rows[0];
                    Title = (Titulo != string.Empty) ? Titulo : info["grad_titulo"].ToString();
                    // A non-empty sqlAlterado takes precedence over the stored query.
                    sql = string.IsNullOrEmpty(sqlAlterado) ? info["grad_sql_consulta"].ToString() : sqlAlterado;
                    tituloOriginal = info["grad_titulo"].ToString();
                    TabelaNome = info["grad_tabela"] is DBNull ? null : info["grad_tabela"].ToString();
                    chavePrimaria = info["grad_chave_primaria"].ToString();
                    ModuleId = Convert.ToInt32(info["grad_modu_id"]);
                    FormPageUrl = info["grad_form_page_url"] is DBNull ? null : info["grad_form_page_url"].ToString();
                    entidadeGenero = info["grad_genero"].ToString();
                    entidadeNome = info["grad_entidade_nome"].ToString();
                    entidadeNomePlural = info["grad_entidade_nome_plural"].ToString();

                    var liberadoIncluir = await User.CheckPermission(ModuleId, (int)NivelAcesso.Inserir);
                    PodeIncluir = liberadoIncluir;
                    if (FormPageUrl == null)
                    {
                        btnNovo.IsVisible = false;
                    }
                    else
                    {
                        if (!PodeIncluir)
                        {
                            // Clears the button, the local flag and MostrarBotaoNovo together.
                            liberadoIncluir = btnNovo.IsVisible = false;
                            MostrarBotaoNovo = liberadoIncluir;
                        }
                    }

                    var liberadoExcluir = await User.CheckPermission(ModuleId, (int)NivelAcesso.Excluir);
                    // Without the Excluir permission the delete button is hidden.
                    if (!liberadoExcluir)
                        btnExcluir.IsVisible = false;


                    sqlExclusao = info["grad_sql_exclusao"].ToString();


                    // Has to run before the column query, because that query's inner join,
                    // filtered by user, leaves out columns that have no layout row for the user.
                    if (!await SincronizaGradeLayout())
                    {
                        await DisplayAlert("ERRO AO MONTAR A LISTA!", "OK");
                        return;
                    }
                    dados.Sql = @"SELECT * FROM mobile.grade_coluna
                              INNER JOIN grade_layout_mobile ON (grco_id = glmo_grco_id)
                              WHERE grco_grad_id = @grco_grad_id AND grco_ativo = TRUE AND glmo_ativo = TRUE AND glmo_cola_id = @glmo_cola_id
                              ORDER BY grco_ordem";
                    dados.AddParameter("@grco_grad_id", GridId);
                    dados.AddParameter("@glmo_cola_id", UserSession.UserID);

                    tabela = await dados.GetDataTable();
                    TabelaColunas = tabela;
                    

                    // grad_ordem_padrao decides the initial sort. "nome ASC" selects field "nome"
                    // as ASC, because it starts with "nome " including the space, so
                    // "nome_fantasia" does not match. Any other text containing "ASC" also gives
                    // ASC; otherwise DESC. Unmatched fields get SEM, and duplicates are removed
                    // with the comparer.
                    CamposOrdenaveis = TabelaColunas.AsEnumerable().Where(l => System.Convert.ToBoolean(l["grco_ordenavel"])).Select(l => new GridPageOrdem()
                    {
                        Campo = l["grco_campo"].ToString(),
                        Rotulo = l["grco_rotulo"].ToString(),
                        Selecionado = info["grad_ordem_padrao"].ToString().StartsWith($"{l["grco_campo"]} "),
                        Tipo = info["grad_ordem_padrao"].ToString().StartsWith($"{l["grco_campo"]} ") ? (info["grad_ordem_padrao"].ToString().Contains("ASC") ? GridPageOrdemTipo.ASC : GridPageOrdemTipo.DESC) : GridPageOrdemTipo.SEM
                    }
                    ).Distinct(new GridPageOrdemEqualityComparer()).ToList();

                    #region configurando o datatemplate da lista

                    // The selector receives the columns and this page to choose the item template
                    // for each row.
                    var selector = new ModoExibicaoDataTemplateSelector(TabelaColunas, this);
                    Lista.ItemTemplate = selector;
                    Lista.BackgroundColor = (Color)Application.Current.Resources["CorFundoPaginas"];
                    // Pull-to-refresh goes through Refreshing.
                    var command = new Command(() => Refreshing(null, null));
                    Lista.RefreshCommand = command;
                    if (FormPageUrl != null)
                    {
                        nomeTipoForm = FormPageUrl;

                        idForm = -1;
                        //variavel idForm que eu criei só para armazenar o id, caso seja para abrir outros tipos de form page, alem do que esta no tabelo do grid
                        if (FormPageUrl.Contains("("))
                        {
                            // For example, "ClienteForm(12)" gives the type name "ClienteForm" and
                            // idForm 12.
                            nomeTipoForm = FormPageUrl.Split('(')[0];
                            idForm = Convert.ToInt32(FormPageUrl.Split('(')[1].Replace(")", ""));
                        }

                        // Looked up in the app assembly first, then in the assembly that defines
                        // FormPage. If neither has it, formPageType stays null.
                        formPageType = Reg.AppAssembly.GetType(nomeTipoForm);
                        if (formPageType == null)
                        {
                            formPageType = typeof(FormPage).Assembly.GetType(nomeTipoForm);
                        }
                    }

                    #endregion

                }

                if (!Populado)
                    await Popular();
            }
            catch (Exception err)
            {
                SystemLog.Write(err);
                await DisplayAlert("Houve um erro ao montar a grade.", "OK");
                await Navigation.PopAsync();
            }

        }



        /// <summary>
        /// Makes sure every column of this grid has a layout row for the current user, inserting
        /// missing ones as active. It returns false when the column query returns null; after a
        /// bulk insert it returns that insert's result.
        /// </summary>
        private async Task<bool> SincronizaGradeLayout()
        {
            using (var dados = new Data())
            {

                var IdsInexistentes = new List<int>();
                dados.Sql = "SELECT * FROM mobile.grade_coluna WHERE grco_grad_id = @grad_id";
                dados.AddParameter("@grad_id", GridId);
                var Colunas = await dados.GetDataTable();
                if (Colunas != null)
                {
                    dados.Sql = "SELECT * FROM grade_layout_mobile WHERE glmo_cola_id = @glmo_cola_id";
                    dados.AddParameter("@glmo_cola_id", UserSession.UserID);
                    var tabela = await dados.GetDataTable();
                    if (tabela != null)
                    {
                        foreach (DataRow Coluna in Colunas.AsEnumerable())
                        {
                            // Layout rows are matched by column id; rows that belong to other
                            // grids simply find no match.
                            var Linha = tabela.AsEnumerable().Where(l => Convert.ToInt32(l["glmo_grco_id"]) == Convert.ToInt32(Coluna["grco_id"])).FirstOrDefault();

                            if (Linha == null)
                            {
                                IdsInexistentes.Add(Convert.ToInt32(Coluna["grco_id"]));
                            }
                        }
                        if (IdsInexistentes.Count > 0)
                        {
                            foreach (var id in IdsInexistentes)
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

                        return true;
                    }
                    else
                    {
                        dados.Sql = "INSERT INTO grade_layout_mobile (glmo_grco_id, glmo_ativo, glmo_cola_id) VALUES ";
                        foreach (DataRow linha in Colunas.AsEnumerable())
                        {
                            // Builds one tuple per column, for example "(5,True,7),(6,True,7),";
                            // the trailing comma is removed on the next line.
                            dados.Sql += $"({linha["grco_id"]},{true},{UserSession.UserID}),";
                        }
                        dados.Sql = dados.Sql.Remove(dados.Sql.Length - 1);

                        return await dados.ExecuteQuery();
                    }
                }
                else
                {
                    return false;
                }

            }
        }

        /// <summary>
        /// Adds the two toolbar items, the new button's icon and animation, and its click handler.
        /// Each call adds them again, which is why OnAppearing calls it only while OpenFromStart is
        /// true.
        /// </summary>
        private void montarLayoutInicial()
        {
            BackgroundColor = (Color)Application.Current.Resources["CorFundoPaginas"];
            layBarraAcoes.BackgroundColor = (Color)Application.Current.Resources["CorSecundaria"];
            //carrega botao do menu superior
            var menuBusca = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                Priority = 0,
                Text = "Buscar",
                IconImageSource = FontAwesome.Get("\uF002")
            };
            menuBusca.Clicked += TbiBusca_Clicked;
            ToolbarItems.Add(menuBusca);
            var maisAcoesMenuItem = new ToolbarItem
            {
                Order = ToolbarItemOrder.Primary,
                Priority = 0,
                Text = "Mais Ações",
                IconImageSource = FontAwesome.Get("\uF142", Color.White, 30)
            };
            maisAcoesMenuItem.Clicked += TbiAcoes_Clicked;
            ToolbarItems.Add(maisAcoesMenuItem);

            btnNovo.ImageSource = FontAwesome.Get("\uF067", Color.White, 30);
            if(AnimarBotaoNovo)
            {
                btnNovo.Animacao = async () =>
                {
                    // Scales up and turns 180 degrees at the same time, then snaps back at once
                    // without awaiting.
                    await Task.WhenAll(
                            btnNovo.ScaleTo(1.1, 250, Easing.BounceOut),
                            btnNovo.RotateTo(180, 400, Easing.CubicOut));

                    btnNovo.RotateTo(0, 0, null);
                    btnNovo.ScaleTo(1, 50, null);
                };
            }

            this.btnNovo.Clicked += async (s, e) =>
            {
                await MostrarFormPage();
            };
        }

        private async void TbiPesonaliza_Clicked(object sender, EventArgs e)
        {
            // Opens the personalization page for this grid, with a reference to this page.
            await Navigation.PushAsync(new PersonalizarGrid(GridId, this));
        }

        public async Task mostrarBarraBusca()
        {
            // Shows the bar at height 40 and focuses it when the animation completes.
            await txtSearch.MostrarElementoVisual(40, (x, y) =>
            {
                txtSearch.Focus();
            }, () => { });
            
        }

        public void ocultarBarraBusca()
        {
            txtSearch.OcultarElementoVisual(() => { });
        }

        /// <summary>
        /// A row matches when, in at least one searchable column, every term occurs inside some
        /// word of that column's value. For example, "joa sil" matches "João Silva", because "joa"
        /// is in "joao" and "sil" is in "silva". Double spaces produce empty terms, which match any
        /// word.
        /// </summary>
        private bool condicaoBusca(YsDataRow l, string termo)
        {
            var termos = Utilities.RemoveDiacritics(termo.ToLower()).Split(' ');
            foreach (var campo in TabelaColunas.AsEnumerable().Where(x => System.Convert.ToBoolean(x["grco_buscavel"])))
            {
                var strings = Utilities.RemoveDiacritics(l[campo["grco_campo"].ToString()].ToString().ToLower()).Split();
                bool b = true;
                foreach (var term in termos)
                {
                    if (!Array.Exists<string>(strings, x => x.Contains(term)))
                        b = false;
                }
                if(b)
                    return true;
            }
            return false;
        }

        public void deselecionarTudo()
        {
            // Clears every row in DataSource, including rows hidden by filters or search.
            foreach (var l in DataSource)
            {
                l["selecionado"] = "false";
            }
            lblContador.Text = "0";
        }


        private void selecionarTudo()
        {
            // Selects only the rows currently shown, and shows their count.
            foreach (var l in DataSourceFiltrado)
            {
                l["selecionado"] = "true";
            }
            lblContador.Text = DataSourceFiltrado.AsEnumerable().Count().ToString();
        }

        /// <summary>
        /// With one selected row that has a cell, the cell slides right, is hidden, moves back and
        /// fades in. With more rows, frames 0 to 72 of the trash animation play, and
        /// LotLixeira_OnFinish hides it afterwards.
        /// </summary>
        private async Task animacaoLixeira(IEnumerable<YsDataRow> linhasSelecionadas)
        {
            if (linhasSelecionadas.Count() == 1)
            {
                if (linhasSelecionadas.First().Celula != null)
                {
                    var celula = linhasSelecionadas.First().Celula;
                    var x = celula.X;
                    var y = celula.Y;
                    await celula.TranslateTo(celula.Width + x, y, 300);
                    await celula.FadeTo(0, 0);
                    await celula.TranslateTo(x, y, 0);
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
        /// Virtual with an empty body, so the base page adds nothing at this point.
        /// </summary>
        public virtual async Task ColunaSelecionada(YsDataRow info, ColunaBaseView colunaBaseView)
        {

        }


        #region bteis

        private async void TbiBusca_Clicked(object sender, EventArgs e)
        {
            // Toggles the search bar.
            if (txtSearch.IsVisible)
            {
                ocultarBarraBusca();
            }
            else
            {
                await mostrarBarraBusca();
            }
        }

        public virtual async void btnCoringa_Clicked(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Builds the "Mais Ações" sheet from the options that apply. Unused slots of the array
        /// stay null, and the count in index decides whether the sheet is shown at all. Then it
        /// dispatches the chosen entry.
        /// </summary>
        private async void TbiAcoes_Clicked(object sender, EventArgs e)
        {
            var incluirPesquisa = false;
            var incluirTipoVisualizacao = false;

            // Filters are offered only when some column has a grco_filtro value and DataSource has
            // at least one row.
            if (TabelaColunas.Select().Where(l => !(l["grco_filtro"] == DBNull.Value)).Count() > 0)
                incluirPesquisa = true;
            if(incluirPesquisa)
                incluirPesquisa = DataSource.Count() >= 1 ? true : false;       

            // The display-type option needs more than one distinct mode prefix.
            if (TabelaColunas
                .AsEnumerable()
                .Where(l => l["grco_modo"].ToString().Contains("."))
                .Select(l => l["grco_modo"].ToString().Split('.')[0]).Distinct().Count() > 1)
            {
                incluirTipoVisualizacao = true;
            }

            var selecionarItens = "Selecionar " + entidadeNomePlural;

            // Room for the four built-in entries plus every extra option.
            var opcoesActionSheet = new string[4 + (MaisOpcoes != null ? MaisOpcoes.Length : 0)];
            var index = 0;
            if (SelecionarItens)
            {
                opcoesActionSheet[index] = selecionarItens;
                index++;
            }
            if (incluirPesquisa)
            {
                opcoesActionSheet[index] = "Filtros e Ordenação";
                index++;
            }
            if (incluirTipoVisualizacao)
            {
                opcoesActionSheet[index] = "Tipo de Exibição";
                index++;
            }

            if (TemPersonalizacao && PodePersonalizar)
            {
                opcoesActionSheet[index] = "Personalizar Visualização";
                index++;
            }

            if (MaisOpcoes != null && MaisOpcoes.Length > 0)
            {
                for (int i = 0; i < MaisOpcoes.Length; i++)
                {
                    opcoesActionSheet[index] = MaisOpcoes[i];
                    index++;
                }
            }

            string response;
            if (index > 0)
            {
                response = await DisplayActionSheet("Mais Ações", "Cancelar", null, opcoesActionSheet);
            }
            else
            {
                await DisplayAlert("Nenhuma ação disponível.","OK");
                return;
            }


            // The handlers called below are async void, so they return at their first await and
            // the loading dialog closes then.
            using (UserDialogs.Instance.Loading("Aguarde", null, null, true, null))
            {
                await Task.Delay(10);

                if (response == "Filtros e Ordenação")
                {
                    TbiFiltro_Clicked(null,null);
                    return;
                }
                else if (response == "Tipo de Exibição")
                {
                    TbiModoExibicao_Clicked(null, null);
                    return;
                }
                else if (response == "Personalizar Visualização")
                {
                    TbiPesonaliza_Clicked(null, null);
                    return;
                }
                else if (response == selecionarItens)
                {
                    await habilitaSelecao();
                    return;
                }
                else if (MaisOpcoes != null && MaisOpcoes.Length > 0 && MaisOpcoes.Contains(response))
                {
                    // The subclass receives the rows selected anywhere in DataSource; the set is
                    // empty when none is selected.
                    var linhasSelecionadas = DataSource.Where(l => l["selecionado"].ToString() == "true");
                    await MaisAcoes(response, linhasSelecionadas);
                    return;
                }
            }
        }

        public virtual async Task MaisAcoes(string opcao, IEnumerable<YsDataRow> linhasSelecionadas)
        {

        }

        /// <summary>
        /// Created once and reused, so the filter state survives between openings until
        /// LimparFiltros clears it.
        /// </summary>
        GridFilterPage paginaFiltro;
        private async void TbiFiltro_Clicked(object sender, EventArgs e)
        {
            // Set before the guard, so OnDisappearing knows the modal is the reason the page is
            // leaving.
            Filtrando = true;

            if (FiltroOpening)
                return;
            FiltroOpening = true;
            if (paginaFiltro == null)
            {
                paginaFiltro = new GridFilterPage(this);
            }

            await Navigation.PushModalAsync(paginaFiltro, true);
            FiltroOpening = false;
        }


        /// <summary>
        /// Offers only the modes present in the columns. The chosen mode is applied (ModoExibicao
        /// reapplies the layout), stamped into every row's modo_exibicao, and saved under the same
        /// name Popular reads back. "Cancelar" skips the update.
        /// </summary>
        private async void TbiModoExibicao_Clicked(object sender, EventArgs e)
        {
            var opcoesModoExibicao = new List<string>();
            var formatoModosExibicao = TabelaColunas
                .AsEnumerable()
                .Where(l => l["grco_modo"].ToString().Contains("."))
                .Select(l => l["grco_modo"].ToString().Split('.')[0]).Distinct();


            foreach (var modoExibicao in formatoModosExibicao)
            {

                if (modoExibicao == "ColunaSimples")
                {
                    opcoesModoExibicao.Add("Normal");
                }
                else if (modoExibicao == "ColunaFoto")
                {
                    opcoesModoExibicao.Add("Catálogo");
                }
                else if (modoExibicao == "ColunaLadoALado")
                {
                    opcoesModoExibicao.Add("Lado a Lado");
                }
            }

            var response = await DisplayActionSheet("Modo de Exibição", "Cancelar", null, opcoesModoExibicao.ToArray());
            using (var dados = new Data())
            {
                dados.Sql = "update colaborador set cola_tipo_visualizacao_grade = @cola_tipo_visualizacao_grade where cola_id = @cola_id";
                dados.AddParameter("@cola_id", UserSession.UserID);
                if (response == "Normal")
                {
                    ModoExibicao = GridPageModoExibicao.ColunaSimples;
                    dados.AddParameter("@cola_tipo_visualizacao_grade", "Normal");

                    foreach (var linha in DataSource)
                    {
                        linha["modo_exibicao"] = ((int)ModoExibicao).ToString();
                    }
                }
                else if (response == "Catálogo")
                {
                    ModoExibicao = GridPageModoExibicao.ColunaFoto;
                    dados.AddParameter("@cola_tipo_visualizacao_grade", "Catálogo");
                    foreach (var linha in DataSource)
                    {
                        linha["modo_exibicao"] = ((int)ModoExibicao).ToString();
                    }
                }
                else if (response == "Lado a Lado")
                {
                    ModoExibicao = GridPageModoExibicao.ColunaLadoALado;
                    dados.AddParameter("@cola_tipo_visualizacao_grade", "Lado a Lado");
                    foreach (var linha in DataSource)
                    {
                        linha["modo_exibicao"] = ((int)ModoExibicao).ToString();
                    }
                }

                if (response != "Cancelar")
                    await dados.ExecuteQuery();
            }

        }

        private void LstMain_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Hides the search bar while scrolling, but only when it holds no text.
            if (Lista.IsScrolling)
            {
                if (txtSearch.Text == null || txtSearch.Text.Trim().Length == 0)
                    ocultarBarraBusca();
            }
        }

        /// <summary>
        /// Optionally syncs, then clears Populado so Popular queries again. Unlike Popular(true),
        /// it keeps the search text, the filters and the selection.
        /// </summary>
        private async void Refreshing(object sender, EventArgs e)
        {
            if (SincronizarAoPullToRefresh)
            {
                using (UserDialogs.Instance.Loading("Aguarde...", null, null, true, null))
                {
                    await Sync.IncrementalSync(Reg.AuthInfo, Reg.CaminhoXSD, Reg.DiretorioSincronia, Reg.DiretorioCacheImagens, Reg.Sistema, null, false, null);
                }
            }

            Populado = false;
            Lista.IsRefreshing = true;
            await Popular();
        }


        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            
            // Debounce: each keystroke cancels the previous 800 ms wait. Typing "abc" quickly runs
            // Busca once, about 800 ms after the "c", on the UI context.
            Interlocked.Exchange(ref throttleCts, new CancellationTokenSource()).Cancel();
            Task.Delay(TimeSpan.FromMilliseconds(800), throttleCts.Token)
                .ContinueWith(task => { Busca(); },
                    CancellationToken.None,
                    TaskContinuationOptions.OnlyOnRanToCompletion,
                    TaskScheduler.FromCurrentSynchronizationContext());
        }

        private async void BtnRemoverFiltros_Clicked(object sender, EventArgs e)
        {
            // Clears the filter page's filters and then calls the overridable hook.
            if (paginaFiltro != null)
            {
                await paginaFiltro.LimparFiltros();
            }

            BtnRemoverFiltrosClicked();
        }

        public virtual async void BtnRemoverFiltrosClicked()
        {

        }

        private void BtnCancelarAcoes_Clicked(object sender, EventArgs e)
        {
            // Leaving select mode calls the hook, clears every flag, resets the state and hides
            // the action bar.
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
        /// Deletes one record with sqlExclusao in its own transaction, shows the toast, then
        /// reloads with force. Any exception rolls back and returns false.
        /// </summary>
        public async Task<bool> ExcluirRegistro(int registroId)
        {
            using (Data dados = new Data())
            {
                try
                {
                    await dados.BeginTransaction();
                    dados.Sql = sqlExclusao;
                    dados.AddParameter("@id", registroId);
                    await dados.ExecuteQuery();
                    dados.CommitTransaction();

                    if (!string.IsNullOrEmpty(MsgExcluidoOverride))
                        YsToast.Toast(MsgExcluidoOverride, 2, ToastPosition.Top);
                    else
                        YsToast.Toast(entidadeNome + " excluíd" + (entidadeGenero == "Masculino" ? "o" : "a") + " com sucesso!", 2, ToastPosition.Top);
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

        private async void BtnExcluir_Clicked(object sender, EventArgs e)
        {
            var linhasSelecionadas = DataSource.Where(l => l["selecionado"].ToString() == "true");
            if (linhasSelecionadas.Count() == 0)
            {
                await DisplayAlert(AppInfo.Name, "Selecione " + (entidadeGenero == "Masculino" ? "algum" : "alguma") + " " + entidadeNome.ToLower() + " para excluir.", "OK");
                return;
            }

            // For example, 3 rows give "Tem certeza que deseja excluir 3 clientes?" using the
            // plural name. A single row with CampoDescricao names its value, and
            // MsgSolicitarExclusao overrides both.
            string msgConfirmaExclusao = $"Tem certeza que deseja excluir {linhasSelecionadas.Count()} {((linhasSelecionadas.Count() > 1) ? entidadeNomePlural : entidadeNome).ToLower()}?";
            if (linhasSelecionadas.Count() == 1 && !String.IsNullOrEmpty(CampoDescricao))
            {
                msgConfirmaExclusao = $"Tem certeza que deseja excluir {((entidadeGenero == "Masculino") ? "o" : "a")} {entidadeNome} {linhasSelecionadas.First()[CampoDescricao]}?";
            }
            if (!String.IsNullOrEmpty(MsgSolicitarExclusao))
            {
                msgConfirmaExclusao = MsgSolicitarExclusao;
            }

            if (await DisplayAlert(AppInfo.Name, msgConfirmaExclusao, "Sim", "Não"))
            {
                // Only the rows that passed the check are deleted. They share one transaction, so
                // any failure rolls back every delete and is logged.
                var PodeExcluir = await VerificaPermissaoExcluir(linhasSelecionadas);

                using (Data dados = new Data())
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
                    catch (Exception err)
                    {
                        dados.RollbackTransaction();
                        SystemLog.Write(err);
                        await DisplayAlert("Houve um erro ao excluir os registros.", "OK");
                    }
                }
            }
        }

        /// <summary>
        /// Returns the rows that may be deleted. Allowed with record restriction keeps only rows
        /// whose ys_cola_id is the user, with an alert if any were dropped. Not allowed returns an
        /// empty list after an alert. Allowed without restriction returns every selected row.
        /// </summary>
        private async Task<List<YsDataRow>> VerificaPermissaoExcluir(IEnumerable<YsDataRow> linhasSelecionadas)
        {
            var PodeExcluir = new List<YsDataRow>();
            var (acessoPermitido, verificarPermissaoRegistro) = await User.CheckPermissionRestrict(ModuleId, (int)NivelAcesso.Excluir);
            if (acessoPermitido && verificarPermissaoRegistro)
            {
                using (var dados = new Data())
                {
                    bool AlgumNaoPermitido = false;
                    foreach (var linha in linhasSelecionadas)
                    {
                        dados.Sql = $"SELECT ys_cola_id FROM {TabelaNome} WHERE {chavePrimaria} = @id";
                        dados.AddParameter("@id", linha[chavePrimaria]);
                        var idRegistro = await dados.GetInteger();
                        if (idRegistro == UserSession.UserID)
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
            else if (!acessoPermitido)
            {
                await DisplayAlert("Você não possui permissão para apagar esse(s) registro(s).", "OK");
            }
            else
            {
                PodeExcluir = linhasSelecionadas.ToList();
            }

            return PodeExcluir;
        }

        private async void BtnEditar_Clicked(object sender, EventArgs e)
        {
            // Edit needs exactly one selected row; none or several show different alerts.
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
        /// Calls the hook, resets the counter in simple mode only, shows the bar, and turns on
        /// select mode after the animation.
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

        public virtual async void SelecaoAtivada()
        {
        }

        public virtual async void SelecaoDesativada()
        {
        }

        private void LotLixeira_OnFinish(object sender, EventArgs e)
        {
            lotLixeira.IsVisible = false;
        }

        /// <summary>
        /// While selecting, back only leaves select mode and the page stays open.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (selecting)
            {
                BtnCancelarAcoes_Clicked(null, null);
                return true;
            }
            return false;
        }

        #endregion
    }
}
