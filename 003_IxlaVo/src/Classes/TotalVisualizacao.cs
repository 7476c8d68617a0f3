/*
 * Holds an order's totals as text that has already been formatted, one string per figure, so views
 * and the PDF can place them as they are. The type has no logic of its own.
 */
namespace IxlaVo.Classes
{
    /// <summary>An order's totals as shown on its views and PDF, already formatted.</summary>
    public class TotalVisualizacao
    {
        /// <summary>
        /// Every figure is a string, so rounding, currency symbols and decimal separators are fixed
        /// when the object is filled, not when it is shown.
        /// </summary>
        public string Tabela { get; set; }
        public string Acrescimo { get; set; }
        public string Desconto { get; set; }
        public string DescontoAplicado { get; set; }
        public string DescontoReaisTotal { get; set; }
        public string CotacaoDolar { get; set; }
        public string QuantidadeItem { get; set; }
        public string PesoBrutoToal { get; set; }
        public string PesoLiquidoTotal { get; set; }
        public string VolumeTotal { get; set; }
        public string IPIReais { get; set; }
        public string STReais { get; set; }
        public string Frente { get; set; }
        public string TotalSemImposto { get; set; }
        public string TotalItemUSS { get; set; }
        public string TotalFinal { get; set; }
        public string TotalTabela { get; set; }
    }
}
