/*
 * Works out a client's credit position from the database: the account's configured credit limit,
 * the sum of the client's open receivables, and the remaining limit, which is the limit minus the
 * open amount and never below zero. VerificarClienteUltrapassaLimiteAsync combines these. It
 * checks only when the naoEmitirPedidoMaiorQCredito setting is on and the account has a positive
 * limit, and it takes off the taxed value of an already saved order before comparing.
 */
using System;
using System.Threading.Tasks;
using IxlaVo.Classes;
using DraroVio.Dados.SQLite;
using DraroVio.Logs;

namespace IxlaVo.Util
{
    public static class FinanceiroUtil
    {
        /// <summary>
        /// Reads cont_limite_credito for the account whose cont_id equals the client id, and
        /// converts the column's string form to a decimal.
        /// </summary>
        public static async Task<decimal> VerificarLimiteDoClienteAsync(int IdCliente)
        {
            using (Data dados = new Data())
            {
                dados.Sql = "SELECT cont_limite_credito FROM conta WHERE cont_id=@cont_id";
                dados.AddParameter("@cont_id", IdCliente);
                var command = await dados.GetFirstRow();
                return Convert.ToDecimal(command["cont_limite_credito"].ToString());
            }
        }

        public static async Task<decimal> ObterLimiteDoClienteAsync(int IdCliente, int PediId = 0)
        {
            var ValorEmAberto = Convert.ToDecimal(await ObterValorEmAbertoDoClienteAsync(IdCliente, PediId));
            // The remaining limit is the configured limit minus the open amount, floored at zero.
            // A limit of 1000 with 300 open gives 700, and with 1200 open it gives 0 rather than
            // -200. PediId is only passed on to the open-amount query.
            decimal Resultado = Convert.ToDecimal(await VerificarLimiteDoClienteAsync(IdCliente)) - ValorEmAberto;
            return Resultado > 0 ? Resultado : 0;
        }

        public static async Task<decimal> ObterValorEmAbertoDoClienteAsync(int IdCliente, int PediId = 0)
        {
            using (Data dados = new Data())
            {
                try
                {
                    // Sums the client's undeleted 'Receita' entries that have no lanc_pefa_id. An
                    // entry tied to an order installment counts while the installment is unpaid
                    // and its order is a live, non-draft, non-quote 'Pedido'. Any other entry
                    // counts while it has no effective value or date. The CASE turns an empty sum
                    // into 0.
                    dados.Sql = @"SELECT (CASE WHEN SUM(lanc_valor) IS NULL THEN 0 ELSE SUM(lanc_valor) END) FROM f_lancamento 
                    LEFT JOIN pedido_parcelas ON lanc_pepa_id = pepa_id
                    LEFT JOIN pedido ON (pepa_pedi_id=pedi_id)
                    WHERE  (CASE WHEN lanc_pepa_id IS NOT NULL 
                    THEN pedido_parcelas.excluido=0
                    AND pepa_valor_recebido IS NULL 
                    AND pepa_data_recebimento IS NULL 
                    AND pedido.excluido=0 
                    AND pedi_rascunho=FALSE 
                    AND pedi_orcamento=FALSE
                    AND pedi_tipo='Pedido'
                    ELSE lanc_valor_efetivado IS NULL
                    AND lanc_data_efetivado IS NULL END)
                    AND lanc_tipo = 'Receita'
                    AND lanc_pefa_id IS NULL
                    AND f_lancamento.excluido=0
                    AND lanc_clie_id=@clie_id";
                    dados.AddParameter("@clie_id", IdCliente);
                    return await dados.GetDecimal();
                }
                catch (Exception e)
                {
                    throw new Exception("Erro ao obter limite de credito do cliente", e);
                }
                finally
                {
                    dados.Dispose();
                }
            }
        }

        public static async Task<bool> VerificarClienteUltrapassaLimiteAsync(int IdCliente, decimal ValorPedido, int PediId)
        {
            try
            {
                if (IxlaVo.Classes.MovelReg.naoEmitirPedidoMaiorQCredito)
                {
                    var dados = await VerificarLimiteDoClienteAsync(IdCliente);
                    // A limit of zero or less means no check is made, so the method returns false.
                    if (Convert.ToDecimal(dados) > 0)
                    {
                        var LimiteCliente = await ObterLimiteDoClienteAsync(IdCliente, PediId);
                        // For a saved order, its taxed value is subtracted from ValorPedido. For
                        // example, with 700 remaining, a new value of 500 and 200 saved, 300 is
                        // compared, 700 - 300 is not negative, and the result is false.
                        if (PediId > 0)
                        {
                            var pedi = new Pedido { Pedi_id = PediId };
                            var PedidoComImposto = await pedi.ObtemValorPedidoComImposto();
                            ValorPedido = ValorPedido - PedidoComImposto;
                        }

                        if ((LimiteCliente - ValorPedido) < 0)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
            catch (Exception e)
            {
                // Any exception is logged and reported as the limit not being exceeded.
                SystemLog.Write(e);
                return false;
            }
        }
    }
}
