/*
 * Footer view that totals the pedi_valor column of the rows it is given and shows the sum as a
 * currency label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraroVio.Dados;

namespace IxlaVo.Modulo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PedidoOrcamentoRodape : ContentView
    {
        public Pedidos Pagina { get; set; }
        public Orcamentos Pagina2 { get; set; }
        public IEnumerable<DraroVio.Dados.YsDataRow> DataSourceFiltradoO { get; set; }
        public PedidoOrcamentoRodape()
        {
            InitializeComponent();
        }

        public async void PopularValor(IEnumerable<DraroVio.Dados.YsDataRow> DataSourceFiltrado2)
        {
            // Each row's pedi_valor is converted to decimal and summed, so an empty sequence gives
            // a total of 0.
            decimal vlrTotal = DataSourceFiltrado2.AsEnumerable().Sum(x => Convert.ToDecimal(x["pedi_valor"]));
            // C2 formats with the current culture's currency symbol and two decimals.
            lblTotal.Text = "Total: " + vlrTotal.ToString("C2");
        }
    }
}
