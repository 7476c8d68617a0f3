/*
 * A report-grid column filter cell that lets the user pick values of column Campo and narrows the
 * grid to rows matching them. OnAppearing builds Items once from PaginaGrid.DataSource, so it must
 * run before BtnAdd_Clicked or Popular use Items. The popup chooser, the cell's list and Valores
 * all read the selection flags of this one shared Items collection. AplicarFiltro narrows
 * DataSourceFiltrado, and LimparFiltro clears the flags.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.Dados;
using DraroVio.UI;

namespace DraroVio.Relatorio.GridViewFilters
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GridViewFiltroTexto : ViewCell, IGridViewFiltro
    {
        GridViewFiltroEscolher gridViewFiltroEscolher;
        public string Campo { get; set; }
        /// <summary>
        /// The setter stores upper-cased text, so the getter returns the upper-cased form, not what
        /// was assigned.
        /// </summary>
        public string Rotulo { get => lblRotulo.Text; set => lblRotulo.Text = value.ToUpper(); }
        public object[] Valores
        {
            get
            {
                // With no items this returns null, and with items but none selected it returns an
                // empty array; AplicarFiltro skips both cases.
                if (Items == null || Items.Count == 0)
                    return null;
                var ret =
                Items.Where(l => l.Selecionado)
                    .Select(l => l.Valor)
                    .ToArray();

                return ret;
            }
        }
        public RelatorioGrid PaginaGrid { get; set; }
        public GridFilterPage PaginaFiltro { get; set; }
        public ObservableCollection<GridViewFilterEscolherItem> Items { get; set; }
        public string ValorNulo { get; set; } = "";
        public GridViewFiltroTexto()
        {
            InitializeComponent();
            if (Device.RuntimePlatform == "iOS")
            {
                btnAdd.WidthRequest = 60;
                btnAdd.HeightRequest = 60;
                btnAdd.CornerRadius = 30;
                btnAdd.ImageSource = FontAwesome.Get("\uF067", Color.White, 30);
            }
        }
        protected override void OnAppearing()
        {
            // Blank cells keep their raw text as Valor but show ValorNulo as the label, so
            // filtering still matches them; for example "  " gets the label "" by default and the
            // Valor "  ".
            if (Items == null)
                Items = new ObservableCollection<GridViewFilterEscolherItem>(
                    PaginaGrid.DataSource
                    .OrderBy(l => l[Campo].ToString())
                    .Select
                    (l => new GridViewFilterEscolherItem()
                    {
                        Valor = l[Campo].ToString(),
                        Rotulo = l[Campo].ToString().Trim().Length == 0 ? ValorNulo : l[Campo].ToString()
                    }
                     )
                     .Distinct
                     (new GridViewFilterEscolherItemEquals())
                    );
        }
        public void Popular()
        {
            cvMain.ItemsSource = Items.Where(l => l.Selecionado);
        }
        private async void BtnAdd_Clicked(object sender, EventArgs e)
        {
            // The popup is created once and reused, and the selections made in it persist between
            // openings.
            if (gridViewFiltroEscolher == null)
            {
                gridViewFiltroEscolher = new GridViewFiltroEscolher(Items);
                gridViewFiltroEscolher.Filtro = this;
            }
            await PopupNavigation.Instance.PushAsync(gridViewFiltroEscolher);
        }

        public void AplicarFiltro()
        {
            if (Valores != null && Valores.Length > 0)
            {
                // Valores is a property that rebuilds its array on each read, so the picks are
                // read once and the lambda keeps them.
                var valores = Valores;
                // This chains onto the current DataSourceFiltrado, so it narrows whatever earlier
                // filters left, and cells are compared by their string form.
                PaginaGrid.DataSourceFiltrado = PaginaGrid.DataSourceFiltrado.Where(l => valores.Contains(l[Campo].ToString()));
            }
        }
        public void LimparFiltro()
        {
            if (Items == null || Items.Count == 0)
                return;
            // Only the selection flags are reset; DataSourceFiltrado is left unchanged.
            foreach (var item in Items)
            {
                item.Selecionado = false;
            }
        }
    }
}
