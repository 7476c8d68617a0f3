/*
 * Column-chart report page that rewrites its query text, replacing the @clie_id and @ys_cola_id
 * placeholders with the current session's customer and user IDs.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DraroVio;
using DraroVio.Dados.SQLite;
using DraroVio.AccessControl;
using DraroVio.Relatorio;

using Syncfusion.SfChart.XForms;
using OblaTra.Common;

namespace IxlaVo.Modulo.ModuloRelatorio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VendasRegiao : DraroVio.Relatorio.Relatorio
    {
        public VendasRegiao() : base(RelatorioGrafico.Colunas)
        {
            InitializeComponent();


        }

        public override void AlteraSqlConsulta(Data dados)
        {
            // String.Replace swaps every occurrence of the placeholder; if it is absent, Sql is
            // left unchanged.
            dados.Sql = dados.Sql.Replace("@clie_id", UserSession.CustomerID.ToString());
            dados.Sql = dados.Sql.Replace("@ys_cola_id", UserSession.UserID.ToString());
        }
    }
}
