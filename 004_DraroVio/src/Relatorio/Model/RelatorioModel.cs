/*
 * Holds one report's settings and data: its query text, the field and column names, the entity
 * naming, the default order, four named totals, the loaded DataTable and the chart type. It has
 * only auto-properties, with no checks or logic, so whatever code fills it decides which values
 * are set and whether they fit together.
 */
using System.Data;
using static DraroVio.UI.YsCharts;

namespace DraroVio.Relatorio.Model
{
    public class RelatorioModel
    {
        public int ID { get; set; }
        public string Nome { get; set; }
        public string Titulo { get; set; }
        public string SQL { get; set; }
        public string CampoId { get; set; }
        public string CampoNome { get; set; }
        public string CampoValor { get; set; }
        public string NomeColunaNome { get; set; }
        public string NomeColunaValor { get; set; }
        public int ModuleId { get; set; }
        public string EntidadeGenero { get; set; }
        public string EntidadeNome { get; set; }
        public string EntidadeNomePlural { get; set; }
        public string OrdemPadrao { get; set; }
        public string NomeTotal1 { get; set; }
        public string NomeTotal2 { get; set; }
        public string NomeTotal3 { get; set; }
        public string NomeTotal4 { get; set; }
        public string Total1 { get; set; }
        public string Total2 { get; set; }
        public string Total3 { get; set; }
        public string Total4 { get; set; }
        /// <summary>
        /// Dados is a separate reference; nothing in this class fills it from SQL or keeps the two
        /// in step.
        /// </summary>
        public DataTable Dados { get; set; }

        /// <summary>
        /// GraficoTipo is the chart type nested in YsCharts, which the static using import lets
        /// this property name without qualification.
        /// </summary>
        public GraficoTipo TipoGrafico { get; set; }
    }
}
