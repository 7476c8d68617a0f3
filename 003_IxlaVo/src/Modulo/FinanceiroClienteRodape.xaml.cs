/*
 * Footer view that totals a set of financial rows: it sums the values of "Receita" rows and
 * "Despesa" rows separately and shows each sum in its own label.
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
    public partial class FinanceiroClienteRodape : ContentView
    {
        public FinanceiroCliente Pagina { get; set; }

        public FinanceiroClienteRodape ()
		{
			InitializeComponent ();

        }

        

        public void PopularValor(IEnumerable<YsDataRow> DataSourceFiltrado)
        {
            // Type match is exact and case-sensitive, so rows of any other type are left out. An
            // empty sequence gives zero.
            decimal somaReceita = DataSourceFiltrado.AsEnumerable().Where(x => x["lanc_tipo"].ToString() == "Receita").Select(x => Convert.ToDecimal(x["lanc_valor"])).Sum();
            decimal somaDespesa = DataSourceFiltrado.AsEnumerable().Where(x => x["lanc_tipo"].ToString() == "Despesa").Select(x => Convert.ToDecimal(x["lanc_valor"])).Sum();

            // "C2" formats with the current culture's currency symbol and two decimals.
            TotalDespesa.Text = somaDespesa.ToString("C2");
            TotalReceita.Text = somaReceita.ToString("C2");

        }

    }
}
