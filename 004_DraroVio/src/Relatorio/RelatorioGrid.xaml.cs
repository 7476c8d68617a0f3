/*
 * Shows the rows of a report in a searchable, filterable, sortable list. The list is built from
 * the model's SQL and from the active column definitions in mobile.relatorio_coluna. The first
 * OnAppearing runs montarGrade, which loads those columns, derives the sort options and item
 * template, and wires pull-to-refresh to Refreshing. Popular then runs the wrapped query into
 * DataSource and lets the parent page adjust it. RePopular layers filters, search text and
 * selected sorts into DataSourceFiltrado and shows either the list or an empty-state message, and
 * a footer shows the row count plus sums of up to three summable columns. The Filtrando flag keeps
 * the modal filter page's push and pop from rebuilding the page, and the export branches write a
 * worksheet through Syncfusion XlsIO and can convert it to PDF through the platform ISave service.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Permissions;
using Syncfusion.Pdf;
using Syncfusion.XlsIO;
using Syncfusion.XlsIORenderer;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using DraroVio.AccessControl;
using DraroVio.Dados;
using DraroVio.Dados.SQLite;
using DraroVio.UI;
using DraroVio.UI.Extensions;
using DraroVio.UI.Form;
using OblaTra.Client.Mobile;
using DLToolkit.Forms.Controls;
using Plugin.Permissions.Abstractions;
using DraroVio.Relatorio.Model;

namespace DraroVio.Relatorio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RelatorioGrid : AuthPage
    {
        public int RelaId { get; set; }

        /// <summary>
        /// Built in the constructor from FontAwesome's static SortUp and SortDown fields, and each
        /// stays null when its field holds null; the footer toggle swaps them onto btnCollapse.
        /// </summary>
        private ImageSource IconUp;
        private ImageSource IconDown;

        /// <summary>
        /// Every row from the last query, each carrying the extra 'selecionado' and 'modo_exibicao'
        /// columns added by Popular; filtering never removes rows from it.
        /// </summary>
        public ObservableCollection<YsDataRow> DataSource { get; set; }
        /// <summary>
        /// Starts as DataSource on each RePopular; once search or sort is active it is a deferred
        /// LINQ query, so each Count(), ToList() or Sum over it runs the search and sort again.
        /// </summary>
        public IEnumerable<YsDataRow> DataSourceFiltrado { get; set; }
        /// <summary>
        /// Filled by montarGrade and wrapped as a subquery by Popular, so it must be a statement
        /// that can stand inside FROM ( ... ).
        /// </summary>
        public String sql;
        /// <summary>
        /// Used only when non-empty, and only if set before montarGrade runs, because gradeMontada
        /// stops any later rebuild.
        /// </summary>
        public String sqlAlterado = "";
        private String chavePrimaria { get; set; }
        /// <summary>
        /// The title without the row count: RePopular appends "(n)" to it, and SaveExcel starts the
        /// file name with it.
        /// </summary>
        public String tituloOriginal;

        /// <summary>
        /// Necessária para abertura programática de relatorios através de relatórios
        /// </summary>
        public String FormPageUrl { get; set; }

        private Dictionary<int, string> IndexToLinha = new Dictionary<int, string>();
        private int idForm = -1;
        /// <summary>
        /// Active column rows ordered by reco_ordem; stays null until montarGrade's query finishes,
        /// and the search, footer, menu and export code all read their column flags from it.
        /// </summary>
        public DataTable TabelaColunas { get; set; }
        /// <summary>
        /// Set before the first await in montarGrade, so a second OnAppearing during loading
        /// returns at once instead of starting another load.
        /// </summary>
        public bool gradeMontada = false;
        /// <summary>
        /// Created on the first filter tap and then kept, so chosen filters survive later visits;
        /// Popular(true) and the remove-filters button clear them.
        /// </summary>
        private GridFilterPage paginaFiltro;
        /// <summary>
        /// RePopular sorts by the selected entries in list order: the first is the primary key and
        /// the rest are tie-breakers.
        /// </summary>
        public List<GridPageOrdem> CamposOrdenaveis { get; set; } = new List<GridPageOrdem>();
        public bool SelecaoAtiva { get; set; } = true;
        private string entidadeGenero;
        private string entidadeNome;
        private string entidadeNomePlural;
        private string sqlExclusao;
        private string nomeTipoForm;
        /// <summary>
        /// True only while the body of Expandir or Contrair runs; the finally blocks reset it even
        /// when they return early.
        /// </summary>
        public bool IsExpandindoOuContraindo { get; set; }
        private Type formPageType;
        private FormPage formPage;
        public StackLayout LayoutSuperior { get { return layoutSuperior; } }
        public StackLayout LayoutInferior { get { return layoutInferior; } }
        /// <summary>
        /// Becomes true only when a query returns at least one row, so an empty result leaves it
        /// false and the next Popular call queries again; Refreshing and Popular(true) reset it.
        /// </summary>
        public bool Populado { get; set; }
        public CampoEscolha CampoEscolha { get; set; }
        /// <summary>
        /// Blocks a second tap from pushing the filter page again while the first PushModalAsync is
        /// still pending.
        /// </summary>
        private bool FiltroOpening;
        /// <summary>
        /// Set when the filter page opens, so the OnDisappearing and OnAppearing caused by the
        /// modal push and pop skip the reset and rebuild; OnAppearing clears it.
        /// </summary>
        private bool Filtrando = false;
        /// <summary>
        /// Captured from layoutInferior.HeightRequest the first time Expandir runs while it is
        /// still zero.
        /// </summary>
        private double alturaLayout;
        private GridPageModoExibicao modoExibicao;
        /// <summary>
        /// Each assignment reconfigures the list layout and reloads ItemsSource, even when the
        /// value does not change.
        /// </summary>
        public GridPageModoExibicao ModoExibicao 
        {
            get => modoExibicao;
            set
            {
                modoExibicao = value;
                configurarListView();
            }
        }
        /// <summary>
        /// Supplies the title, SQL, key field, module, entity wording and default sort order that
        /// montarGrade copies onto the page.
        /// </summary>
        private RelatorioModel Model { get; set; }
        /// <summary>
        /// Footer state: false shows only the 43-unit bar, true shows the totals row.
        /// </summary>
        private bool expandido = false;
        public RelatorioGrid(RelatorioModel model
                             , Relatorio ParentPage
            )
        {
            // The model and parent page are stored before InitializeComponent, and Lista is
            // assigned after it because lstMain exists only once the XAML is loaded.
            this.Model = model;
            this.RelaId = model.ID;
            this.ParentPage = ParentPage;
            FlowListView.Init();
            // True here so the first OnAppearing adds the toolbar items.
            OpenFromStart = true;
            InitializeComponent();
            Lista = lstMain;
            // GetValue(null) reads a static field, so SortUp and SortDown are read as static
            // members of FontAwesome.
            object fontUp = typeof(FontAwesome).GetField("SortUp").GetValue(null);
            object fontDown = typeof(FontAwesome).GetField("SortDown").GetValue(null);

            if(fontUp != null) this.IconUp = FontAwesome.Get(fontUp.ToString(), Color.White, 20);
            if (fontDown != null) this.IconDown = FontAwesome.Get(fontDown.ToString(), Color.White, 20);

            // The collapse button is hidden on iOS from the start; MontaRodape can also hide it on
            // other platforms when there are no totals.
            if (Device.RuntimePlatform == "iOS")
            {
                btnCollapse.IsVisible = false;
            }

        }

        /// <summary>
        /// Popular passes each freshly loaded collection through this page's ManipularRegistros,
        /// and whatever it returns becomes DataSource.
        /// </summary>
        public Relatorio ParentPage;

        /// <summary>
        /// These custom messages are used only when neither filters nor search are active;
        /// otherwise RePopular builds its own wording.
        /// </summary>
        public string MensagemNenhumRegistroTitulo { get; set; }
        public string MensagemNenhumRegistroSubTitulo { get; set; }

        /// <summary>
        /// Points at lstMain after construction; every list operation on this page goes through
        /// this property.
        /// </summary>
        public YsCollectionView Lista { get; set; }

        /// <summary>
        /// When true, pull-to-refresh runs Sync.IncrementalSync with the Reg settings before
        /// querying again.
        /// </summary>
        public bool SincronizarAoPullToRefresh { get; set; }

        public bool FormOpening { get; private set; }

        /// <summary>
        /// montarGrade is async void and is not awaited here, so montarLayoutInicial runs while the
        /// column query may still be pending.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (Filtrando == false)
            {
                // Skipped when coming back from the filter page, whose modal pop raises
                // OnAppearing again.
                montarGrade();
                if (this.OpenFromStart)
                {
                    // Adds the toolbar items; OpenFromStart is cleared on leaving the page, which
                    // keeps this from adding a second set.
                    montarLayoutInicial();
                }
            }
            // Cleared after the check so the next normal appearance behaves normally again.
            Filtrando = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (Filtrando == false)
            {
                // Leaving to the filter page keeps OpenFromStart; any other departure clears it.
                this.OpenFromStart = false;
            }
        }
        
        public bool OpenFromStart { get; set; }

        /// <summary>
        /// Picks the expanded footer height from which total labels have text: only label2 gives
        /// 65, label2 and label3 give 95, and all three give 110. With none it returns early, but
        /// the finally block still marks the footer expanded, so the next tap calls Contrair.
        /// </summary>
        public void Expandir()
        {
            if (expandido) { return; }

            try
            {
                IsExpandindoOuContraindo = true;
                if (this.alturaLayout == 0)
                {
                    // The height is read only once, while alturaLayout is still zero, so later
                    // expansions do not overwrite it.
                    alturaLayout = this.layoutInferior.HeightRequest;
                }

                if (label2.Text == null && label3.Text == null && label4.Text == null) { return; }

                // The earlier return guarantees label2 has text here, so this branch is the
                // single-total case.
                if (label3.Text == null && label4.Text == null)
                {
                    this.layoutInferior.HeightRequest = 65;
                    this.infSLSe.IsVisible = true;
                }
                else if (label4.Text == null)
                {
                    this.layoutInferior.HeightRequest = 95;
                    this.infSLSe.IsVisible = true;
                }
                else
                {
                    this.layoutInferior.HeightRequest = 110;
                    this.infSLSe.IsVisible = true;
                }
            }
            finally
            {
                expandido = true;
                IsExpandindoOuContraindo = false;
            }
        }

        /// <summary>
        /// Collapses to a fixed 43-unit footer and hides the totals row; it does nothing if the
        /// footer is not expanded.
        /// </summary>
        public void Contrair()
        {
            if (!expandido){ return; }
            try
            {
                IsExpandindoOuContraindo = true;
                this.layoutInferior.HeightRequest = 43;
                this.infSLSe.IsVisible = false;
            }
            finally
            {
                expandido = false;
                IsExpandindoOuContraindo = false;

            }
        }

        /// <summary>
        /// The icon is swapped before the state changes: IconDown while expanding and IconUp while
        /// collapsing.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (!expandido)
            {
                this.btnCollapse.ImageSource = IconDown;
                this.Expandir();
            }
            else
            {
                this.btnCollapse.ImageSource = this.IconUp;
                this.Contrair();
            }
        }

        /// <summary>
        /// Without forcar, it queries only while Populado is false. With forcar, it first clears
        /// the search text and filters and resets Populado. The finally block turns the refresh
        /// spinner off even when the query or the parent hook throws.
        /// </summary>
        public virtual async Task Popular(bool forcar = false)
        {
            try
            {
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    this.Lista.IsRefreshing = true;
                });

                if (forcar == true)
                {
                    await Device.InvokeOnMainThreadAsync(() =>
                    {
                        // UI controls are touched only through the main thread, because this
                        // method can continue off it after an await.
                        this.txtSearch.Text = "";
                    });

                    if (this.paginaFiltro != null)
                    {
                        await this.paginaFiltro.LimparFiltros();
                    }
                    this.Populado = false;
                }

                if (this.Populado == false)
                {
                    using (var dados = new Data())
                    {
                        // Wraps the report SQL as a subquery and prefixes two text columns. For
                        // example, a mode whose enum value is 1 gives '1' in modo_exibicao, and
                        // selecionado is the string 'false', which SelecaoAlterada compares
                        // against "true".
                        var sql = $"SELECT 'false' AS selecionado, '{(int)ModoExibicao}' AS modo_exibicao, * FROM ({this.sql})";
                        dados.Sql = sql;

                        // Hook that runs before the query executes; subclasses can change dados
                        // here, and the base version does nothing.
                        ManipularConsulta(dados);

                        this.DataSource = await dados.GetObservableCollection();
                        this.DataSource = ParentPage.ManipularRegistros(this.DataSource);

                        if (this.DataSource.Count > 0)
                        {
                            this.Populado = true;
                        }

                        // RePopular also runs MontaRodape on the main thread when rows exist, so
                        // in that case the footer is rebuilt twice.
                        await this.RePopular();

                        MontaRodape();
                    }
                }
            }
            finally
            {
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    this.Lista.IsRefreshing = false;
                });
            }
        }

        /// <summary>
        /// Rebuilds DataSourceFiltrado from the full DataSource in three steps: filter page,
        /// search, then sort. The filtering and sorting run inside Task.Run. After that it shows
        /// either the list with a counted title or an empty-state message chosen from which
        /// criteria are active.
        /// </summary>
        public async Task RePopular()
        {
            this.DataSourceFiltrado = this.DataSource;

            await Task.Run(() =>
            {
                if (paginaFiltro != null && paginaFiltro.Filtros != null && paginaFiltro.Filtros.Count > 0)
                {
                    // The filter page runs after DataSourceFiltrado is reset to DataSource and
                    // before the search and sort are layered on.
                    paginaFiltro.AplicarFiltros();
                    // The filter bar shows when the filters hold any values at all. For example,
                    // two filters with 0 and 2 values sum to 2, so the bar appears at height 30; a
                    // sum of 0 hides it.
                    if (this.paginaFiltro.Filtros.Select(l => l.Valores.Count()).Sum() == 0)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.layFiltros.OcultarElementoVisual();
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await this.layFiltros.MostrarElementoVisual(30);
                        });
                    }
                }

                if (this.txtSearch.Text != null && this.txtSearch.Text.Trim().Length > 0)
                {
                    // The term is trimmed and stripped of diacritics before condicaoBusca
                    // lowercases it and matches it against each row.
                    this.DataSourceFiltrado = this.DataSourceFiltrado.Where(l =>
                    {
                        return this.condicaoBusca(l, Utilities.RemoveDiacritics(this.txtSearch.Text.Trim()));
                    });
                }
                
                // Each selected field adds a sort key in CamposOrdenaveis order. For example,
                // [nome ASC, valor DESC] becomes OrderBy(nome).ThenByDescending(valor). Because a
                // C# foreach variable is new on each pass, every deferred ThenBy keeps its own
                // field.
                var camposOrdem = CamposOrdenaveis.Where(l => l.Selecionado);
                if(camposOrdem != null && camposOrdem.Count() > 0)
                {
                    IOrderedEnumerable<YsDataRow> ordenadoParcial;
                    if (camposOrdem.First().Tipo == GridPageOrdemTipo.ASC)
                    {
                        ordenadoParcial = this.DataSourceFiltrado.OrderBy(y => y[camposOrdem.First().Campo]);
                    }
                    else
                    {
                        ordenadoParcial = this.DataSourceFiltrado.OrderByDescending(x => x[camposOrdem.First().Campo]);
                    }

                    foreach (var ordem in camposOrdem.Skip(1))
                    {
                        if(ordem.Tipo == GridPageOrdemTipo.ASC)
                        {
                            ordenadoParcial = ordenadoParcial.ThenBy(y => y[ordem.Campo]);
                        }
                        else
                        {
                            ordenadoParcial = ordenadoParcial.ThenByDescending(y => y[ordem.Campo]);
                        }
                    }

                    this.DataSourceFiltrado = ordenadoParcial;
                }
            });

            // Count() runs the deferred chain, and ToList() inside the posted block runs it again
            // to take the snapshot the list shows.
            if (this.DataSourceFiltrado.Count() > 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.layNenhumRegistro.IsVisible = false;
                    this.Lista.ItemsSource =  this.DataSourceFiltrado.ToList();
                    this.Lista.IsVisible = true;
                    // For example, a title of "Vendas" with 12 visible rows becomes "Vendas (12)".
                    base.Title = String.Format("{0} ({1})", this.tituloOriginal, this.DataSourceFiltrado.Count());
                    this.Lista.IsRefreshing = false;
                    MontaRodape();
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread( async () =>
                {
                    // Having filters counts as active even when none of them holds a value, so
                    // this branch can be chosen with an empty filter bar.
                    if (paginaFiltro != null && paginaFiltro.Filtros != null && paginaFiltro.Filtros.Count > 0)
                    {
                        if(this.txtSearch.Text != null && this.txtSearch.Text.Trim().Length > 0)
                        {
                            // The gender switch turns the wording into "Nenhum ... encontrado"
                            // when entidadeGenero is "Masculino" and "Nenhuma ... encontrada"
                            // otherwise. entidadeNome must be non-null, because it is lowercased
                            // here.
                            this.lblNenhumRegistro.Text = "Nenhum" + (this.entidadeGenero == "Masculino" ? "" : "a") + " " + this.entidadeNome.ToLower() + " encontrad" + (this.entidadeGenero == "Masculino" ? "o" : "a") + " com os filtros e a busca realizada.";
                            this.lblNenhumRegistroSubtitulo.Text = "Limpe os filtros ou remova a busca para ver alguma coisa.";
                        }
                        else
                        {
                            this.lblNenhumRegistro.Text = "Nenhum" + (this.entidadeGenero == "Masculino" ? "" : "a") + " " + this.entidadeNome.ToLower() + " encontrad" + (this.entidadeGenero == "Masculino" ? "o" : "a") + " com os filtros aplicados.";
                            this.lblNenhumRegistroSubtitulo.Text = "Altere ou limpe os filtros para ver alguma coisa.";
                        }
                    }
                    else if (this.txtSearch.Text != null && this.txtSearch.Text.Trim().Length > 0)
                    {
                        this.lblNenhumRegistro.Text = "Nenhum" + (this.entidadeGenero == "Masculino" ? "" : "a") + " " + this.entidadeNome.ToLower() + " encontrad" + (this.entidadeGenero == "Masculino" ? "o" : "a") + " com a busca realizada.";
                        this.lblNenhumRegistroSubtitulo.Text = "Por favor, refaça a busca.";
                    }
                    else
                    {
                        if (this.MensagemNenhumRegistroTitulo != null)
                        {
                            this.lblNenhumRegistro.Text = this.MensagemNenhumRegistroTitulo;
                        }
                        else
                        {
                            this.lblNenhumRegistro.Text = "Nenhum" + (this.entidadeGenero == "Masculino" ? "" : "a") + " " + this.entidadeNome.ToLower() + " foi cadastrad" + (this.entidadeGenero == "Masculino" ? "o" : "a") + " ainda.";
                        }

                        if (this.MensagemNenhumRegistroSubTitulo != null)
                        {
                            this.lblNenhumRegistroSubtitulo.Text = this.MensagemNenhumRegistroSubTitulo;
                        }
                        else
                        {
                            this.lblNenhumRegistroSubtitulo.Text = "";
                        }
                    }

                    this.imgNenhumRegistro.Source = FontAwesome.Get("\uf583", Color.Gray, 80);

                    // The image is made transparent at once, the empty layout replaces the list,
                    // and then the image fades in over 300 ms.
                    await this.imgNenhumRegistro.FadeTo(0, 0);
                    this.Lista.IsVisible = false;
                    this.layNenhumRegistro.IsVisible = true;
                    // The title drops the count, and null falls back to an empty string.
                    base.Title = this.tituloOriginal ?? "";
                    await this.imgNenhumRegistro.FadeTo(1, 300, Easing.CubicIn);
                });
            }
        }

        public virtual void ManipularConsulta(Data dados)
        {
        }

        /// <summary>
        /// Shows the action bar while any row's selecionado text equals "true". It scans the full
        /// DataSource, so selected rows hidden by the current filters still count.
        /// </summary>
        internal virtual async Task SelecaoAlterada(View celula)
        {
            if (this.DataSource.Where(l => l["selecionado"].ToString() == "true").Count() > 0)
            {
                await this.layBarraAcoes.MostrarElementoVisual(40);
            }
            else
            {
                this.layBarraAcoes.OcultarElementoVisual();
            }
        }

        /// <summary>
        /// Clears ItemsSource, applies the layout for the mode, and reloads the current filtered
        /// snapshot if one exists. Side-by-side mode uses 3 columns on a tablet and 2 elsewhere;
        /// simple and photo modes use one column.
        /// </summary>
        private void configurarListView()
        {
            this.Lista.ItemsSource = null;
            if (ModoExibicao == GridPageModoExibicao.ColunaLadoALado)
            {
                this.Lista.MinimumWidthRequest = 180;
                this.Lista.Margin = new Thickness(0);
                this.Lista.ItemsLayout = new GridItemsLayout(Device.Idiom == TargetIdiom.Tablet ? 3 : 2, ItemsLayoutOrientation.Vertical);
            }
            else if (ModoExibicao == GridPageModoExibicao.ColunaSimples)
            {
                this.Lista.Margin = new Thickness(0);
                this.Lista.ItemsLayout = new GridItemsLayout(1, ItemsLayoutOrientation.Vertical);
            }
            else if (ModoExibicao == GridPageModoExibicao.ColunaFoto)
            {
                this.Lista.Margin = new Thickness(0);
                this.Lista.ItemsLayout = new GridItemsLayout(1, ItemsLayoutOrientation.Vertical);
            }

            if (this.DataSourceFiltrado != null)
            {
                this.Lista.ItemsSource = this.DataSourceFiltrado.ToList();
            }
        }

        /// <summary>
        /// Runs once per page instance. It copies the model's fields, loads the active columns,
        /// builds the sort options, and installs the item template and the pull-to-refresh command.
        /// Because it is async void, callers cannot await it, and exceptions from the column query
        /// are not returned to them.
        /// </summary>
        public async void montarGrade()
        {
            if (this.gradeMontada)
            {
                return;
            }
            this.gradeMontada = true;
            using (var dados = new Data())
            {
                base.Title = this.Model.Titulo;
                this.sql = String.IsNullOrEmpty(this.sqlAlterado) ? this.Model.SQL : sqlAlterado;
                this.tituloOriginal = this.Model.Titulo;
                this.chavePrimaria = this.Model.CampoId;
                this.ModuleId = this.Model.ModuleId;
                this.entidadeGenero = this.Model.EntidadeGenero;
                this.entidadeNome = this.Model.EntidadeNome;
                this.entidadeNomePlural = this.Model.EntidadeNomePlural;

                // The order of these rows drives the header and cell order in the export and the
                // order in which searchable columns are tried.
                dados.Sql = "SELECT * FROM mobile.relatorio_coluna WHERE reco_rela_id=@reco_rela_id AND reco_ativo=TRUE ORDER BY reco_ordem";
                dados.AddParameter("@reco_rela_id", this.RelaId);
                this.TabelaColunas = await dados.GetDataTable();

                // A column starts selected when OrdemPadrao begins with its field name plus a
                // space. For example, "nome DESC" selects nome, with DESC because the string
                // contains no "ASC". Columns not in the default order get the enum's default Tipo.
                // OrdemPadrao must be non-null, and duplicates are dropped by
                // GridPageOrdemEqualityComparer.
                this.CamposOrdenaveis = this.TabelaColunas.AsEnumerable().Where(l => Convert.ToBoolean(l["reco_ordenavel"])).Select(l => new GridPageOrdem
                                                                                                                                {
                                                                                                                                    Campo = l["reco_campo"].ToString(),
                                                                                                                                    Rotulo = l["reco_rotulo"].ToString(),
                                                                                                                                    Selecionado = this.Model.OrdemPadrao.StartsWith($"{l["reco_campo"]} "),
                                                                                                                                    Tipo = this.Model.OrdemPadrao.StartsWith($"{l["reco_campo"]} ") ? (this.Model.OrdemPadrao.Contains("ASC") ? GridPageOrdemTipo.ASC : GridPageOrdemTipo.DESC) : default(GridPageOrdemTipo)
                                                                                                                                })
                                                                                                                      .Distinct(new GridPageOrdemEqualityComparer())
                                                                                                                      .ToList();

                // The selector gets the column table and this page, so the row templates are
                // chosen from the column metadata.
                var modoTpl = new ModoExibicaoDataTemplateSelector(this.TabelaColunas, this);

                Lista.ItemTemplate = modoTpl;
                
                this.Lista.BackgroundColor = (Color)Application.Current.Resources["CorFundoPaginas"];

                // Pull-to-refresh goes through Refreshing, which resets Populado and queries again
                // without clearing search or filters.
                var comando = new Command(() => { Refreshing(null, null); });
                Lista.RefreshCommand = comando;
                Lista.IsRefreshing = true;
            }
        }

        private void montarLayoutInicial() {

            // The resource keys CorFundoPaginas and CorSecundaria must exist in the application
            // resources, because the indexer plus cast reads them directly.
            this.BackgroundColor = (Color)Application.Current.Resources["CorFundoPaginas"];
            this.layBarraAcoes.BackgroundColor = (Color)Application.Current.Resources["CorSecundaria"];

            //Colocar filtro e pesquisa
            ToolbarItem toolbarItem = new ToolbarItem();
                toolbarItem.Order = ToolbarItemOrder.Primary;
                toolbarItem.Priority = 0;
                //texto
                toolbarItem.Text = "Buscar";
                // The search item toggles the search bar; the second item opens the actions menu.
                toolbarItem.IconImageSource = FontAwesome.Get("\uf002");

                toolbarItem.Clicked += TbiBusca_Clicked;

            this.ToolbarItems.Add(toolbarItem);
            //filtro
            ToolbarItem filterBarItem = new ToolbarItem();
            filterBarItem.Order = ToolbarItemOrder.Primary;
            filterBarItem.Priority = 0;
            //texto
            filterBarItem.Text = "Mais Ações";
            filterBarItem.IconImageSource = FontAwesome.Get("\uf550");

            filterBarItem.Clicked += TbiAcoes_Clicked;

            this.ToolbarItems.Add(filterBarItem);
        }

        /// <summary>
        /// Offers "Filtros e Ordenação" when at least one column has a non-null reco_filtro, and
        /// otherwise shows an alert and leaves response empty. Each branch below runs inside a
        /// "Aguarde" loading dialog, and an empty or cancelled response matches none of them.
        /// </summary>
        private async void TbiAcoes_Clicked(object sender, EventArgs e)
        {
            var response = string.Empty;

            if (this.TabelaColunas.AsEnumerable().Where(l => l["reco_filtro"] != DBNull.Value).Count() > 0)
            {
                // The filters choice opens the filter page through TbiFiltro_Clicked.
                response = await this.DisplayActionSheet("Mais Ações", "Cancelar", null, "Filtros e Ordenação");
            }
            else
            {
                await DisplayAlert("Nenhuma ação disponível.", "OK");
            }

            using (var d = UserDialogs.Instance.Loading("Aguarde"))
            {
                if (response == "Filtros e Ordenação")
                {
                    this.TbiFiltro_Clicked(null, null);
                }
                else if (response == "Exportar Excel")
                {

                    // Storage permission is checked or requested first. Failures show a generic
                    // alert and then the exception message.
                    try
                    {
                        if (await CheckPermission())
                        {
                            // The export is posted to the main thread under its own loading
                            // dialog, with a 300 ms delay before the synchronous workbook build;
                            // the success alert is shown from inside that posted block.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                using (var d1 = UserDialogs.Instance.Loading("Exportando. . .")) {
                                    await Task.Delay(300);
                                    this.ExportarExcel();
                                    await Application.Current.MainPage.DisplayAlert(Reg.Sistema, "Relatório convertido com sucesso!", "OK");
                                }
                            });
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert(Reg.Sistema, "Infelizmente não foi possível converter o relatório, pois a permissão não foi concedida.", "OK");
                        }
                    }
                    catch (Exception ex)
                    {
                        await Application.Current.MainPage.DisplayAlert(Reg.Sistema, "Houve um erro ao converter o relatório.", "OK");
                        await Application.Current.MainPage.DisplayAlert(Reg.Sistema, ex.Message, "OK");
                    }
                }
                else if (response == "Exportar PDF")
                {
                    try
                    {
                        if (await CheckPermission())
                        {
                            // Runs synchronously: it writes the xlsx first and then converts that
                            // file.
                            this.ExportarPDF();

                            await Application.Current.MainPage.DisplayAlert(Reg.Sistema, "Relatório convertido com sucesso!", "OK");
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert(Reg.Sistema, "Infelizmente não foi possível converter o relatório, pois a permissão não foi concedida.", "OK");
                        }
                    }
                    catch (Exception ex)
                    {
                        await Application.Current.MainPage.DisplayAlert(Reg.Sistema, "Houve um erro ao converter o relatório.", "OK");
                        await Application.Current.MainPage.DisplayAlert(Reg.Sistema, ex.Message, "OK");
                    }
                }
            }
        }

        private void ExportarExcel()
        {
            this.SaveExcel();
        }

        /// <summary>
        /// The PDF is made by saving the workbook as xlsx and then reading that saved file back by
        /// its returned name.
        /// </summary>
        private void ExportarPDF() {

            string arquivo = this.SaveExcel();

            this.SavePdf(arquivo);
        }

        private void DeleteFile(string file)
        {
            ISave deletion = DependencyService.Get<ISave>();
            deletion.Delete("pdf" + file);
        }

        /// <summary>
        /// Opens the saved workbook through ISave.GetFileStream, renders it with XlsIORenderer, and
        /// saves the result with a "pdf" prefix and a .pdf extension. For example, "Vendas...xlsx"
        /// becomes "pdfVendas...pdf".
        /// </summary>
        private void SavePdf(String file)
        {
            using (ExcelEngine excelEngine = new ExcelEngine())
            {
                Stream excelDocument = DependencyService.Get<ISave>().GetFileStream(file);
                //Loading an Excel workbook which is need to be converted to PDF
                IWorkbook workbook = excelEngine.Excel.Workbooks.Open(excelDocument);

                //Instantiate the spreadsheet rendering engine   
                XlsIORenderer renderer = new XlsIORenderer();

                //Convert the XlsIO instance to PDF instance 
                PdfDocument pdfDocument = renderer.ConvertToPDF(workbook);
                
                MemoryStream stream = new MemoryStream();
                //Save the PDF document   
                pdfDocument.Save(stream);

                //Close the instance of PDF document  
                pdfDocument.Close();

                //Save the file to disk
                DependencyService.Get<ISave>().SaveFileToDisk(stream, "pdf" + file.Replace(".xlsx", ".pdf"));
            }
        }
        
        /// <summary>
        /// Builds a single worksheet: the title goes in merged A3:E3, a large bold blue heading in
        /// merged D1:E1, column labels in row 5, and data from row 6. It saves the workbook through
        /// ISave.SaveAndView and returns the file name so SavePdf can find it.
        /// </summary>
        private String SaveExcel()
        {
            using (var excelEngine = new ExcelEngine())
            {
                //Initialize Application  
                IApplication application = excelEngine.Excel;

                //Set default version as Excel2016  
                application.DefaultVersion = ExcelVersion.Excel2016;

                //Create workbook by specifying the number of worksheets to be created  
                IWorkbook workbook = excelEngine.Excel.Workbooks.Create(1);

                //Get first worksheet  
                IWorksheet worksheet = workbook.Worksheets[0];

                var assembly = IntrospectionExtensions.GetTypeInfo(typeof(RelatorioGrid)).Assembly;
                
                worksheet.IsGridLinesVisible = false;

                worksheet.Range["A3:E3"].Merge();
                worksheet.Range["A3"].Text = this.Model.Titulo;
                worksheet.Range["A3"].CellStyle.Font.Bold = true;

                worksheet.Range["D1:E1"].Merge();
                worksheet.Range["D1"].Text = "RallaDex";
                worksheet.Range["D1"].CellStyle.Font.Bold = true;
                worksheet.Range["D1"].CellStyle.Font.RGBColor = Syncfusion.Drawing.Color.FromArgb(42, 118, 189);
                worksheet.Range["D1"].CellStyle.Font.Size = 35;
                worksheet.Range["D1"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignRight;
                worksheet.Range["D1"].CellStyle.VerticalAlignment = ExcelVAlign.VAlignTop;

                var dataSource = this.DataSourceFiltrado;

                #region criar cabecalho

                int linha = 0;
                int coluna = 0;
                int contadorColuna = 0;

                foreach (var col in this.TabelaColunas.ToList())
                {
                    // Header labels go in row 5. The first four columns map to A, C, D and E,
                    // because A is merged with B on these rows.
                    string valorLinha = "5";
                    string valorColuna = string.Empty;
                    if (contadorColuna == 0)
                        valorColuna = "A";
                    else if (contadorColuna == 1)
                        valorColuna = "C";
                    else if (contadorColuna == 2)
                        valorColuna = "D";
                    else if (contadorColuna == 3)
                        valorColuna = "E";

                    worksheet.Range[valorColuna + valorLinha].Text = col["reco_rotulo"].ToString();

                    contadorColuna++;
                }

                #endregion criar cabecalho

                #region criar conteudo 

                // Data starts at row 6 with one sheet row per visible row, so the third record
                // lands on row 8. The rows come from the current DataSourceFiltrado, which means
                // the sheet follows the active filters, search and sort.
                int linhaNumero = 6;

                foreach (YsDataRow dr in dataSource)
                {
                    coluna = 0;

                    foreach (var col in this.TabelaColunas.ToList())
                    {
                        string valorColuna = string.Empty;
                        if (coluna == 0)
                            valorColuna = "A";
                        else if (coluna == 1)
                            valorColuna = "C";
                        else if (coluna == 2)
                            valorColuna = "D";
                        else if (coluna == 3)
                            valorColuna = "E";

                        // Each cell gets the text of the row's value for the column's reco_campo.
                        worksheet.Range[valorColuna + linhaNumero.ToString()].Text = dr[col["reco_campo"].ToString()].ToString();

                        coluna++;
                    }

                    linhaNumero++;
                    linha++;
                }

                #endregion criar conteudo 

                // A and B are merged on rows 5 through 12, which makes the first column span both
                // sheet columns.
                worksheet.Range["A5:B5"].Merge();
                worksheet.Range["A6:B6"].Merge();
                worksheet.Range["A7:B7"].Merge();
                worksheet.Range["A8:B8"].Merge();
                worksheet.Range["A9:B9"].Merge();
                worksheet.Range["A10:B10"].Merge();
                worksheet.Range["A11:B11"].Merge();
                worksheet.Range["A12:B12"].Merge();

                // Enabling incremental formula calculation
                application.EnableIncrementalFormula = true;
                //Insert formula for calculation 
                worksheet.Range["E6:E10"].Formula = "=C6*D6";
                
                //Setting font name for the cell A3:E23
                worksheet.Range["A3:E23"].CellStyle.Font.FontName = "Arial";

                //Setting font size for the cell A3:E23.
                worksheet.Range["A3:E23"].CellStyle.Font.Size = 10;

                // Setting font color for Heading Rows
                worksheet.Range["A15:E15"].CellStyle.Font.Color = ExcelKnownColors.White;

                // Setting font Bold for Heading Rows
                worksheet.Range["A15:E15"].CellStyle.Font.Bold = true;

                // Setting font bold for the cell range D23:E23.

                worksheet.Range["D23:E23"].CellStyle.Font.Bold = true;

                // Setting background color

                worksheet.Range["A15:E15"].CellStyle.Color = Syncfusion.Drawing.Color.FromArgb(42, 118, 189);
                
                // Align the cell content to left for the cell "A15"
                worksheet.Range["A15"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignLeft;

                // Align the cell content to center for the cell range "C15:C22"
                worksheet.Range["C15:C22"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;

                //Align the cell to center for the cell range "D15:E15".
                worksheet.Range["D15:E15"].CellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;


                // The column widths and row heights, like the formula and style ranges above, are
                // fixed addresses that do not depend on how many rows were written.
                worksheet.Range["A1"].ColumnWidth = 36;
                worksheet.Range["B1"].ColumnWidth = 11;
                worksheet.Range["C1"].ColumnWidth = 8;
                worksheet.Range["D1:E1"].ColumnWidth = 18;

                worksheet.Range["A1"].RowHeight = 47;
                worksheet.Range["A2"].RowHeight = 15;
                worksheet.Range["A3:A4"].RowHeight = 15;
                worksheet.Range["A5"].RowHeight = 18;
                worksheet.Range["A6"].RowHeight = 29;
                worksheet.Range["A7"].RowHeight = 18;
                worksheet.Range["A8"].RowHeight = 15;
                worksheet.Range["A9:A14"].RowHeight = 15;
                worksheet.Range["A15:A23"].RowHeight = 18;

                // The name joins the title, UserSession.Schema, and a time stamp in HHmmssyyyyMMdd
                // form. For example, title "Vendas" and schema "abc" at 14:30:05 give
                // "Vendasabc143005" followed by the eight year-month-day digits and ".xlsx".
                string file = this.tituloOriginal + UserSession.Schema + DateTime.Now.ToString("HHmmssyyyyMMdd") + ".xlsx";

                MemoryStream stream = new MemoryStream();

                workbook.SaveAs(stream);

                //Close the instance of document  
                workbook.Close();

                ISave saveAndroid = DependencyService.Get<ISave>();

                // The platform ISave service receives the workbook stream and writes and opens the
                // file under this name.
                saveAndroid.SaveAndView(file, "application/msexcel", stream);

                return file;
            }
        }
        private async Task mostrarBarraBusca()
        {
            // Reveals the search bar at height 40, and the completion callback then gives the
            // field keyboard focus.
            await this.txtSearch.MostrarElementoVisual(40, (x,y) => {
                this.txtSearch.Focus();
            });
        }

        /// <summary>
        /// Returns true only when storage permission ends up granted. If it is not granted, the
        /// method requests it once and checks the status again.
        /// </summary>
        private async Task<bool> CheckPermission()
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
            if (status == PermissionStatus.Granted)
            {
                return true;
            }
            else
            {
                await CrossPermissions.Current.RequestPermissionAsync<StoragePermission>();
                var s = await CrossPermissions.Current.CheckPermissionStatusAsync<StoragePermission>();
                if (s == PermissionStatus.Granted)
                {
                    return true;
                }
            }

            return false;
        }

        private void ocultarBarraBusca() {
            // The hide is started but not awaited, and the completion callback does nothing.
            this.txtSearch.OcultarElementoVisual(() => {

            });
        }

        /// <summary>
        /// Returns true when any searchable column's value contains the term, ignoring case and
        /// accents. For example, the term "São" becomes "sao" and matches "SAO PAULO". Columns are
        /// tried in reco_ordem order, and the first match stops the loop.
        /// </summary>
        private bool condicaoBusca(YsDataRow l, string termo)
        {
            termo = Utilities.RemoveDiacritics(termo.ToLower());

            foreach (var c in TabelaColunas.AsEnumerable().Where(x => Convert.ToBoolean(x["reco_buscavel"])))
            {
                if(Utilities.RemoveDiacritics(l[c["reco_campo"].ToString()].ToString().ToLower()).Contains(termo))
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Itens de barra de acao
        /// Filtros, Busca, outras acoes.
        /// </summary>

        private async void TbiBusca_Clicked(object sender, EventArgs e)
        {
            // Hides the search bar if it is showing, and otherwise reveals and focuses it.
            if (this.txtSearch.IsVisible)
            {
                this.ocultarBarraBusca();
            }
            else
            {
                await this.mostrarBarraBusca();
            }
        }

        private async void TbiFiltro_Clicked(object sender, EventArgs e)
        {
            // Filtrando is set before the double-tap guard, so a second tap still keeps the coming
            // modal pop from rebuilding the page.
            this.Filtrando = true;
            if (this.FiltroOpening) { return; }

            this.FiltroOpening = true;

            if(this.paginaFiltro == null)
            {
                this.paginaFiltro = new GridFilterPage(this);
            }


            // The same filter page instance is pushed each time, so its state carries over between
            // visits.
            await this.Navigation.PushModalAsync(this.paginaFiltro);
            this.FiltroOpening = false;
        }


        private async void TbiModoExibicao_Clicked(object sender, EventArgs e)
        {
            // Modes come from reco_modo values containing a dot, taking the part before the first
            // dot. For example, "ColunaFoto.x" offers "Catálogo". Names other than the three known
            // modes add no option.
            var opcoes = new List<string>();
            var modos = this.TabelaColunas.AsEnumerable()
                                          .Where(l => l["reco_modo"].ToString().Contains("."))
                                          .Select(l => l["reco_modo"].ToString().Split('.')[0])
                                          .Distinct();

            foreach (var modo in modos)
            {
                if (modo == "ColunaSimples")
                {
                    opcoes.Add("Normal");
                }
                else if (modo == "ColunaFoto")
                {
                    opcoes.Add("Catálogo");
                }
                else if (modo == "ColunaLadoALado")
                {
                    opcoes.Add("Lado a Lado");
                }
            }

            var modoExibicaoResponse = await this.DisplayActionSheet("Modo de Exibição", "Cancelar", null, opcoes.ToArray());

            if(modoExibicaoResponse == "Normal")
            {
                ModoExibicao = GridPageModoExibicao.ColunaSimples;
                // Every row's modo_exibicao is rewritten to the new enum value so the template
                // selector picks the matching template; RePopular then rebinds the list.
                foreach(var d in DataSource)
                {
                    d["modo_exibicao"] = ((int)ModoExibicao).ToString();
                }
            }
            else if (modoExibicaoResponse == "Catálogo")
            {
                ModoExibicao = GridPageModoExibicao.ColunaFoto;
                foreach (var d in DataSource)
                {
                    d["modo_exibicao"] = ((int)ModoExibicao).ToString();
                }
            }
            else if (modoExibicaoResponse == "Lado a Lado")
            {
                ModoExibicao = GridPageModoExibicao.ColunaLadoALado;
                foreach (var d in DataSource)
                {
                    d["modo_exibicao"] = ((int)ModoExibicao).ToString();
                }
            }

            // This runs on cancel too, so the list is rebuilt even when the mode did not change.
            await RePopular();
        }

        private void LstMain_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            //Caso esteja roldando a lista e a barra de busca esteja aberta, fecha-la
            if(this.Lista.IsScrolling)
            {
                // Scrolling hides the search bar only while it is empty, so an active search stays
                // visible.
                if (this.txtSearch.Text == null || this.txtSearch.Text.Trim().Length == 0)
                {
                    this.ocultarBarraBusca();
                }
            }
        }

        private async void Refreshing(object sender, EventArgs e)
        {
            if (this.SincronizarAoPullToRefresh)
            {
                using (UserDialogs.Instance.Loading("Aguarde..."))
                {
                    await Sync.IncrementalSync(Reg.AuthInfo
                                                , Reg.CaminhoXSD
                                                , Reg.DiretorioSincronia
                                                , Reg.DiretorioCacheImagens
                                                , Reg.Sistema
                                                , null);
                }
            }

            // Only Populado is reset, so Popular(false) queries again while keeping the search
            // text and filters.
            this.Populado = false;
            this.Lista.IsRefreshing = true;
            await this.Popular(false);
        }

        private async void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only a change to empty or null reruns the list, which restores the unsearched rows;
            // typed text is applied only when the search button is pressed.
            if (e.NewTextValue == null || (e.NewTextValue == "" && e.NewTextValue != e.OldTextValue))
            {
                await this.RePopular();
            }
        }

        private async void BtnRemoverFiltros_Clicked(object sender, EventArgs e)
        {
            // The filters are cleared only if the filter page was ever opened; with no page there
            // is nothing to clear.
            if (this.paginaFiltro != null)
            {
                await this.paginaFiltro.LimparFiltros();
            }
        }

        private async void TxtSearch_SearchButtonPressed(object sender, EventArgs e)
        {
            await this.RePopular();
        }
        /// <summary>
        /// Shows the visible row count, then sums each reco_somavel column over the filtered rows
        /// and puts the first three totals in label2 to label4 with dots replaced by commas. For
        /// example, a "Total" sum of 1234.5 shows as "Total: 1234,5". Convert.ToDecimal must accept
        /// every value in those columns.
        /// </summary>
        private void MontaRodape() {
            var quantidadeRegistrosFiltrados = this.DataSourceFiltrado.AsEnumerable().Count();
            label1.Text = "Quantidade: " + quantidadeRegistrosFiltrados.ToString();
            var camposTotalizadores = this.TabelaColunas.AsEnumerable().Where(l => Convert.ToBoolean(l["reco_somavel"])).Select(l => new {Campo = l["reco_campo"].ToString(), Rotulo = l["reco_rotulo"].ToString()}).ToList();
            if (camposTotalizadores.Count > 0)
            {
                List<decimal> valores = new List<decimal>();
                foreach (var i in camposTotalizadores)
                {
                    // Each Sum runs the deferred filter and sort chain again.
                    valores.Add(this.DataSourceFiltrado.AsEnumerable().Sum(x => Convert.ToDecimal(x[i.Campo])));
                }
                label2.Text = camposTotalizadores[0] != null ? camposTotalizadores[0].Rotulo + ": " + valores[0].ToString().Replace(".",",") : "";
                if (camposTotalizadores.Count > 1)
                {
                    label3.Text = camposTotalizadores[1] != null ? camposTotalizadores[1].Rotulo + ": " + valores[1].ToString().Replace(".", ",") : "";
                }
                if (camposTotalizadores.Count > 2)
                {
                    label4.Text = camposTotalizadores[2] != null ? camposTotalizadores[2].Rotulo + ": " + valores[2].ToString().Replace(".", ",") : "";
                }
            }
            // With no totals in any label there is nothing to expand, so the collapse button is
            // hidden.
            if (label4.Text == null && label3.Text == null & label2.Text ==null)
            {
                btnCollapse.IsVisible = false;
            }

        }

        private void btnCollapse_Clicked(object sender, EventArgs e)
        {
            // The button reuses the tap handler, so both controls go through the same toggle and
            // icon logic.
            TapGestureRecognizer_Tapped(null, null);
        }
    }
}
