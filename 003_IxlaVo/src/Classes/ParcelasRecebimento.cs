/*
 * Holds one receivable installment: its id, decimal amount and document type, plus its due date
 * and paid status as strings.
 */
namespace IxlaVo.Classes
{
    public class ParcelasRecebimento
    {
        public int PepaId { get; set; }
        public decimal PepaValor { get; set; }
        public string PepaTipoDocumento { get; set; }
        public string PepaVencimento { get; set; }
        public string PepaPago { get; set; }
    }
}
