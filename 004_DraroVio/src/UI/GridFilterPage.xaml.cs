/*
 * Shows a modal page of filter cells and sort-order buttons for either a GridPage or a report
 * grid, and asks that grid to reload when the user acts. Each constructor sets exactly one source
 * and builds the table from its TabelaColunas rows that name a filter type, giving every known
 * filter its own TableSection and an entry in Filtros. Report filters are wrapped in
 * FiltroRelatorio so both kinds share one IGridViewFiltro list. The Apply and Clear buttons close
 * the modal before the grid reloads, while the sort buttons reload it with the page still open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Sharpnado.Presentation.Forms.RenderedViews;
using Xamarin.Forms;
using DraroVio.UI.GridViewFilters;
using DraroVio.UI.GridViewFilters.Componentes;

namespace DraroVio.UI
{
    public partial class GridFilterPage : ContentPage
    {
        public GridPage PaginaGrid { get; set; }
        /// <summary>
        /// Holds one entry per cell added to the table, in the same order; created at declaration
        /// so either layout method can append to it.
        /// </summary>
        public List<IGridViewFiltro> Filtros { get; set; } = new List<IGridViewFiltro>();

        public GridFilterPage(GridPage paginaGrid)
        {
            // Must be set before montarLayout, which reads PaginaGrid.TabelaColunas and hands
            // PaginaGrid to every cell; InitializeComponent must also run first, since it creates
            // tbvMain, hlvOrdem and btnCancelar.
            PaginaGrid = paginaGrid;
            InitializeComponent();
            montarLayout();
        }

        /// <summary>The report grid this page filters, when it was opened from a report.</summary>
        public Relatorio.RelatorioGrid PaginaRelatorio { get; set; }

        /// <summary>
        /// Filter page of a report: its filters are built from the report's columns (reco_filtro)
        /// with the report's own filter cells.
        /// </summary>
        public GridFilterPage(Relatorio.RelatorioGrid paginaRelatorio)
        {
            PaginaRelatorio = paginaRelatorio;
            InitializeComponent();
            montarLayoutRelatorio();
        }

        private void montarLayoutRelatorio()
        {
            BackgroundColor = (Color)Application.Current.Resources["CorTerciaria"];
            tbvMain.Root = new TableRoot();

            // Only rows whose reco_filtro is not null are considered; unlike the grid path,
            // duplicate rows are not removed here.
            foreach (var linhaDados in PaginaRelatorio.TabelaColunas.AsEnumerable().Where(x => x["reco_filtro"] != DBNull.Value))
            {
                var campo = linhaDados["reco_campo"].ToString();
                var rotulo = linhaDados["reco_rotulo"].ToString();
                ViewCell celula;
                switch (linhaDados["reco_filtro"].ToString())
                {
                    case "GridViewFiltroTexto": celula = new Relatorio.GridViewFilters.GridViewFiltroTexto { Campo = campo, Rotulo = rotulo, PaginaGrid = PaginaRelatorio, PaginaFiltro = this }; break;
                    case "GridViewFiltroValor": celula = new Relatorio.GridViewFilters.GridViewFiltroValor { Campo = campo, Rotulo = rotulo, PaginaGrid = PaginaRelatorio, PaginaFiltro = this }; break;
                    case "GridViewFiltroData": celula = new Relatorio.GridViewFilters.GridViewFiltroData { Campo = campo, Rotulo = rotulo, PaginaGrid = PaginaRelatorio, PaginaFiltro = this }; break;
                    // An unrecognised filter type skips the row entirely: no section is added and
                    // nothing goes into Filtros.
                    default: continue;
                }

                // The cell is cast to the report's own filter interface and wrapped, so
                // AplicarFiltros and LimparFiltros can treat it like any grid filter.
                Filtros.Add(new FiltroRelatorio((Relatorio.GridViewFilters.IGridViewFiltro)celula));
                tbvMain.Root.Add(new TableSection { celula });
            }

            hlvOrdem.ItemsSource = PaginaRelatorio.CamposOrdenaveis;
            btnCancelar.ImageSource = FontAwesome.Get(FontAwesome.Times);
        }

        /// <summary>A report filter seen as a grid filter.</summary>
        private class FiltroRelatorio : IGridViewFiltro
        {
            readonly Relatorio.GridViewFilters.IGridViewFiltro filtro;
            public FiltroRelatorio(Relatorio.GridViewFilters.IGridViewFiltro filtro) => this.filtro = filtro;
            public GridPage PaginaGrid { get; set; }
            public string Campo { get => filtro.Campo; set => filtro.Campo = value; }
            public string Rotulo { get => filtro.Rotulo; set => filtro.Rotulo = value; }
            public object[] Valores => filtro.Valores;
            public void AplicarFiltro() => filtro.AplicarFiltro();
            public void LimparFiltro() => filtro.LimparFiltro();
        }

        private System.Threading.Tasks.Task RePopularGrade()
        {
            // Uses the report when PaginaRelatorio is set and falls back to PaginaGrid otherwise,
            // matching whichever constructor built the page.
            return PaginaRelatorio != null ? PaginaRelatorio.RePopular() : PaginaGrid.RePopular();
        }

        public void AplicarFiltros()
        {
            foreach (var filtro in Filtros)
            {
                filtro.AplicarFiltro();
            }
        }

        /// <summary>
        /// Clears every filter and then applies them all, so the grid receives the emptied values;
        /// it then closes the modal before the reload runs.
        /// </summary>
        public async System.Threading.Tasks.Task LimparFiltros()
        {
            foreach (var filtro in Filtros)
            {
                filtro.LimparFiltro();
            }

            AplicarFiltros();
            await Navigation.PopModalAsync(true);
            await RePopularGrade();
        }

        private void montarLayout()
        {
            BackgroundColor = (Color)Application.Current.Resources["CorTerciaria"];

            if (Device.RuntimePlatform == "iOS")
            {
                // On iOS only, the table view is shifted up by 30 units.
                tbvMain.Margin = new Thickness(0, -30, 0, 0);
            }

            tbvMain.Root = new TableRoot();

            // Rows that GridViewFilterDataRowEqualityComparer treats as equal produce a single
            // filter cell.
            foreach (var linhaDados in PaginaGrid.TabelaColunas.AsEnumerable().Where(x => x["grco_filtro"] != DBNull.Value).Distinct(new GridViewFilterDataRowEqualityComparer()))
            {
                var tableSectionFiltro = new TableSection();

                var tipoFiltro = linhaDados["grco_filtro"].ToString();
                var campo = linhaDados["grco_campo"].ToString();
                var rotulo = linhaDados["grco_rotulo"].ToString();
                // A DBNull format or null-value column becomes null; for text filters,
                // obterControleFiltro later turns a null ValorNulo into an empty string.
                var formato = linhaDados["grco_filtro_formato"] is DBNull ? default : linhaDados["grco_filtro_formato"].ToString();
                var valorNulo = linhaDados["grco_filtro_valor_nulo"] is DBNull ? default : linhaDados["grco_filtro_valor_nulo"].ToString();

                var viewCellFiltro = obterControleFiltro(tipoFiltro, campo, rotulo, formato, valorNulo);

                // A null result means the filter type was not recognised, so that row adds no
                // section and no filter.
                if (viewCellFiltro != default(ViewCell))
                {
                    Filtros.Add(viewCellFiltro as IGridViewFiltro);
                    tableSectionFiltro.Add(viewCellFiltro);
                    tbvMain.Root.Add(tableSectionFiltro);
                }
            }

            hlvOrdem.ItemsSource = PaginaGrid.CamposOrdenaveis;

            btnCancelar.ImageSource = FontAwesome.Get("\uF00D");
        }

        /// <summary>
        /// Maps the filter type name to a new cell using an exact, case-sensitive match. Only the
        /// text filter receives ValorNulo and only the value filter receives Formato. Any other
        /// name returns null.
        /// </summary>
        private ViewCell obterControleFiltro(string tipoFiltro, string campo, string rotulo, string formato, string valorNulo="")
        {
            if (tipoFiltro == "GridViewFiltroTexto")
            {
                return new GridViewFiltroTexto
                {
                    Campo = campo,
                    Rotulo = rotulo,
                    PaginaGrid = PaginaGrid,
                    PaginaFiltro = this,
                    ValorNulo = valorNulo == null ? "" : valorNulo
                };
            }
            else if (tipoFiltro == "GridViewFiltroValor")
            {
                return new GridViewFiltroValor
                {
                    Campo = campo,
                    Rotulo = rotulo,
                    Formato = formato,
                    PaginaGrid = PaginaGrid,
                    PaginaFiltro = this
                };
            }
            else if (tipoFiltro == "GridViewFiltroData")
            {
                return new GridViewFiltroData
                {
                    Campo = campo,
                    Rotulo = rotulo,
                    PaginaGrid = PaginaGrid,
                    PaginaFiltro = this
                };
            }

            return null;
        }

        private async void BtnCancelar_Clicked(object sender, EventArgs e)
        {
            // Closes the page without reloading the grid.
            await Navigation.PopModalAsync(true);
        }

        private async void BtnAplicar_Clicked(object sender, EventArgs e)
        {
            // The modal is closed first, and the grid reloads afterwards.
            await Navigation.PopModalAsync(true);

            await RePopularGrade();
        }

        private async void BtnLimparFiltros_Clicked(object sender, EventArgs e)
        {
            await LimparFiltros();
        }

        private async void BtnOrdem_Clicked(object sender, EventArgs e)
        {
            var button = (YsOrderButton)sender;
            // The button's BindingContext is expected to be a GridPageOrdem item from
            // CamposOrdenaveis, the source bound to hlvOrdem.
            var order = (GridPageOrdem)((YsOrderButton)sender).BindingContext;
            
            // An ASC or DESC state sets the direction and marks the field as selected. Any other
            // state only deselects the field and leaves Tipo unchanged.
            if (button.State == GridPageOrdemTipo.ASC)
            {
                order.Tipo = GridPageOrdemTipo.ASC;
                order.Selecionado = true;
            }
            else if (button.State == GridPageOrdemTipo.DESC)
            {
                order.Tipo = GridPageOrdemTipo.DESC;
                order.Selecionado = true;
            }
            else
            {
                order.Selecionado = false;
            }

            // The grid reloads right away, while this page is still shown.
            await RePopularGrade();
        }
    }
}
