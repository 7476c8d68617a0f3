/*
 * Provides a date-range filter row for a report grid: two date pickers give a start and end date,
 * and applying the filter saves them and keeps only grid rows whose Campo value falls within that
 * range. Clearing forgets the saved range, so Valores turns empty.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.UI;

namespace DraroVio.Relatorio.GridViewFilters
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GridViewFiltroData : ViewCell, IGridViewFiltro
    {
        public String Campo { get; set; }
        public String Rotulo
        {
            get => lblRotulo.Text;
            set => lblRotulo.Text = value.ToUpper();
        }
        public Object[] Valores
        {
            get
            {
                // Both dates are saved and cleared together, so this yields either both or an
                // empty array.
                return (!ultimaDataInicial.HasValue && !ultimaDataFinal.HasValue) ? new Object[] { } : new Object[] { ultimaDataInicial.Value, ultimaDataFinal.Value };
            }
        }
        public RelatorioGrid PaginaGrid { get; set; }
        public GridFilterPage PaginaFiltro { get; set; }

        private DateTime? ultimaDataInicial;
        private DateTime? ultimaDataFinal;
        public GridViewFiltroData()
        {
            InitializeComponent();
            DateMin.Unfocused += Date_Unfocused;
            DateMax.Unfocused += Date_Unfocused;
        }

        protected override void OnAppearing()
        {
            // Restores the pickers to the last applied range when the cell is shown again.
            if (ultimaDataInicial != null && ultimaDataFinal != null)
            {
                DateMin.Date = ultimaDataInicial.Value;
                DateMax.Date = ultimaDataFinal.Value;
            }
        }

        private void Date_Unfocused(object sender, FocusEventArgs e)
        {
            // Keeps start from passing end: start 10 March with end 5 March moves end to 10 March.
            if (DateMin.Date > DateMax.Date)
                DateMax.Date = DateMin.Date;
        }
        public void AplicarFiltro()
        {
            ultimaDataInicial = DateMin.Date;
            ultimaDataFinal = DateMax.Date;
            if (Valores != null && Valores.Length > 0)
            {
                var dataInicial = Convert.ToDateTime(Valores[0]).Date;
                var dataFinal = Convert.ToDateTime(Valores[1]).Date;
                // Narrows the already filtered source, so earlier filters still hold; DBNull rows
                // are dropped and bounds compare by day, so 18:00 on the end date is kept.
                PaginaGrid.DataSourceFiltrado = PaginaGrid.DataSourceFiltrado.Where(l => l[Campo] != DBNull.Value && (Convert.ToDateTime(l[Campo]).Date >= dataInicial && Convert.ToDateTime(l[Campo]).Date <= dataFinal));
            }
        }

        public void LimparFiltro()
        {
            ultimaDataInicial = null;
            ultimaDataFinal = null;
        }
    }
}
