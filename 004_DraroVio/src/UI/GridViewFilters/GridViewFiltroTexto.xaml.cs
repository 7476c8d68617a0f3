/*
 * A grid's text filter: when the cell appears, it builds a sorted, de-duplicated list of choices
 * from the grid data's column named by Campo. A popup lets the user tick choices in that shared
 * list, and Popular shows the ticked ones. AplicarFiltro narrows the grid's filtered data to rows
 * whose column text is among them, and LimparFiltro unticks everything. Items stays null until
 * OnAppearing runs.
 */
using Rg.Plugins.Popup.Services;
using Sharpnado.Presentation.Forms.RenderedViews;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraroVio.UI.GridViewFilters
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GridViewFiltroTexto : ViewCell, IGridViewFiltro
    {
        GridViewFiltroEscolher gridViewFiltroEscolher;
        public string Campo { get; set; }

        public string Rotulo
        {
            get { return lblRotulo.Text; }
            // Stored upper-cased, so setting "Nome" reads back as "NOME".
            set { lblRotulo.Text = value.ToUpper(); }
        }

        public object[] Valores
        {
            get
            {
                String[] Resultado = new String[0];

                if (Items == null || Items.Count == 0)
                {
                    return Resultado;
                }
                else
                {
                    // Returns the Valor of each ticked item.
                    return this.Items.Where(l => l.Selecionado).Select(l => l.Valor).ToArray() ?? Resultado;
                }
            }
        }

        public GridPage PaginaGrid { get; set; }

        public GridFilterPage PaginaFiltro { get; set; }

        public string ValorNulo { get; set; } = "";
        public ObservableCollection<GridViewFilterEscolherItem> Items { get; set; }

        public GridViewFiltroTexto()
        {
            InitializeComponent();

            // On iOS the add button becomes a 60x60 circle, with a radius of half its size.
            if (Device.RuntimePlatform == Device.iOS)
            {
                btnAdd.WidthRequest = 60;
                btnAdd.HeightRequest = 60;
                btnAdd.CornerRadius = 30;

                btnAdd.ImageSource = UI.FontAwesome.Get("\uF067", Color.White, 30);
            }
        }

        protected override void OnAppearing()
        {
            // Rebuilding replaces Items, so earlier ticks are lost. Blank or whitespace text shows
            // ValorNulo as its label but keeps the raw text as Valor.
            this.Items = new ObservableCollection<GridViewFilterEscolherItem>(
                this.PaginaGrid.DataSource.OrderBy(l => l[this.Campo].ToString())
                .Select(l => new GridViewFilterEscolherItem() { Valor = l[this.Campo].ToString(), Rotulo = l[this.Campo].ToString().Trim().Length == 0 ? this.ValorNulo : l[this.Campo].ToString() }).Distinct(new GridViewFilterEscolherItemEquals()));
        }

        public void Popular()
        {
            this.cvMain.ItemsSource = this.Items.Where(l => l.Selecionado);
        }

        async void BtnAdd_Clicked(System.Object sender, System.EventArgs e)
        {
            // The popup gets the same Items instance, so its ticks show up in Valores.
            this.gridViewFiltroEscolher = new GridViewFiltroEscolher(this.Items, this.Rotulo);
            this.gridViewFiltroEscolher.Filtro = this;
            await PopupNavigation.Instance.PushAsync(this.gridViewFiltroEscolher, true);
        }

        public void AplicarFiltro()
        {
            // With nothing ticked, the grid data is left unfiltered.
            if (this.Valores != null && this.Valores.Length > 0)
            {
                // Taking a snapshot keeps the deferred Where from rereading Valores per row.
                var valores = this.Valores;
                // Starting from DataSourceFiltrado makes this stack on earlier filters.
                this.PaginaGrid.DataSourceFiltrado = this.PaginaGrid.DataSourceFiltrado.Where(l => valores.Contains(l[this.Campo].ToString()));
            }
        }

        public void LimparFiltro()
        {
            if (this.Items == null || this.Items.Count == 0)
            {
                return;
            }
            foreach (var item in this.Items)
            {
                item.Selecionado = false;
            }
        }
    }
}
