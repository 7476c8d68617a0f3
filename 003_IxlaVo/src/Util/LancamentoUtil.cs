/*
 * Writes the ledger entries of one order on a Data object the caller supplies.
 * GerarLancamentoPedido finds the order's billing rows that have no entry yet, inserts a
 * commission entry for each through GerarLancamentoParcela, and then renumbers all of the order's
 * commission entries through Numerar. Receivables are inserted one instalment at a time and
 * renumbered by a separate call. Every step replaces dados.Sql, so a step must finish reading its
 * results before the next step sets new SQL.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using DraroVio.AccessControl;
using DraroVio.Dados.SQLite;

namespace IxlaVo.Util
{
    /// <summary>
    /// The ledger entries (f_lancamento) of an order: one commission entry per billing row
    /// (pedido_faturamento) and one receivable per instalment (pedido_parcelas). Every method runs on
    /// the caller's connection, so it joins the caller's transaction.
    /// </summary>
    public static class LancamentoUtil
    {
        /// <summary>The commission entry of one billing row: its value times the order's commission %.</summary>
        public static async Task GerarLancamentoParcela(int idPedidoFaturamento, Data dados)
        {
            // The entry is built by INSERT ... SELECT, so an unknown pefa_id inserts nothing. For
            // example, pefa_valor 1000 with pedi_comissao 5 gives 50.00, and a null commission
            // gives 0. lanc_cola_id comes from the order's owner, while ys_cola_id is the
            // signed-in user.
            dados.Sql = @"INSERT INTO f_lancamento (lanc_tipo, lanc_clie_id, lanc_cola_id, lanc_forn_id, lanc_pefa_id, lanc_valor, lanc_data_prevista, lanc_descricao, ys_cola_id)
                          SELECT 'Receita', pedi_cont_id, pedido.ys_cola_id, pedi_forn_id, pefa_id,
                                 ROUND(pefa_valor * IFNULL(pedi_comissao, 0) / 100, 2), pefa_data, 'Comissão do pedido ' || pedi_id, @ys_cola_id
                          FROM pedido_faturamento INNER JOIN pedido ON (pedi_id = pefa_pedi_id)
                          WHERE pefa_id = @pefa_id";
            dados.AddParameter("@pefa_id", idPedidoFaturamento);
            dados.AddParameter("@ys_cola_id", UserSession.UserID);
            await dados.ExecuteQuery();
        }

        /// <summary>The receivable entry of one instalment, mirroring its value, dates and document.</summary>
        public static async Task GerarLancamentoParcelaRecebimento(int idPedidoParcela, Data dados)
        {
            // The received date and the received value are copied as they stand, so an instalment
            // that has not been received yet gives an entry with no effective date or effective
            // value.
            dados.Sql = @"INSERT INTO f_lancamento (lanc_tipo, lanc_clie_id, lanc_cola_id, lanc_forn_id, lanc_pepa_id, lanc_valor, lanc_data_prevista,
                                 lanc_data_efetivado, lanc_valor_efetivado, lanc_tipo_documento, lanc_numero_documento, lanc_descricao, ys_cola_id)
                          SELECT 'Receita', pedi_cont_id, pedido.ys_cola_id, pedi_forn_id, pepa_id, pepa_valor, pepa_data,
                                 pepa_data_recebimento, pepa_valor_recebido, pepa_tipo_documento, pepa_numero_documento, 'Pedido ' || pedi_id, @ys_cola_id
                          FROM pedido_parcelas INNER JOIN pedido ON (pedi_id = pepa_pedi_id)
                          WHERE pepa_id = @pepa_id";
            dados.AddParameter("@pepa_id", idPedidoParcela);
            dados.AddParameter("@ys_cola_id", UserSession.UserID);
            await dados.ExecuteQuery();
        }

        /// <summary>The commission entries of every billing row of the order that has none yet.</summary>
        public static async Task GerarLancamentoPedido(int idPedido, Data dados)
        {
            // The IS NOT NULL keeps nulls out of the NOT IN list; in SQL, a single null in that
            // list makes the test unknown for every row, and then no row would be selected.
            // Because of this filter, running the method again adds entries only for billing rows
            // that still lack one. Deleted billing rows are skipped.
            dados.Sql = @"SELECT pefa_id FROM pedido_faturamento
                          WHERE pefa_pedi_id = @pefa_pedi_id AND pedido_faturamento.excluido = 0
                          AND pefa_id NOT IN (SELECT lanc_pefa_id FROM f_lancamento WHERE lanc_pefa_id IS NOT NULL)";
            dados.AddParameter("@pefa_pedi_id", idPedido);
            // The ids are read into a table first, because GerarLancamentoParcela reuses this same
            // dados and overwrites its Sql.
            var parcelas = await dados.GetDataTable();
            foreach (var linha in parcelas.AsEnumerable())
                await GerarLancamentoParcela(Convert.ToInt32(linha["pefa_id"]), dados);
            // The renumbering runs after the inserts, so the total n also counts the entries just
            // added.
            await AtualizarNumeracaoLancamentoParcelaComissao(idPedido, dados, UserSession.Schema);
        }

        /// <summary>Numbers the order's commission entries "1/n".."n/n" by billing date.</summary>
        public static Task AtualizarNumeracaoLancamentoParcelaComissao(int idPedido, Data dados, string schema)
        {
            // Ties on billing date are ordered by pefa_id, so repeated runs number them the same
            // way.
            return Numerar(dados, idPedido, "Comissão do pedido ",
                @"SELECT lanc_id FROM f_lancamento INNER JOIN pedido_faturamento ON (pefa_id = lanc_pefa_id)
                  WHERE pefa_pedi_id = @pedi_id AND f_lancamento.excluido = 0 ORDER BY pefa_data, pefa_id");
        }

        /// <summary>Numbers the order's receivable entries "1/n".."n/n" by due date.</summary>
        public static Task AtualizarNumeracaoLancamentoParcelaRecebimento(int idPedido, Data dados, string schema)
        {
            return Numerar(dados, idPedido, "Pedido ",
                @"SELECT lanc_id FROM f_lancamento INNER JOIN pedido_parcelas ON (pepa_id = lanc_pepa_id)
                  WHERE pepa_pedi_id = @pedi_id AND f_lancamento.excluido = 0 ORDER BY pepa_data, pepa_id");
        }

        /// <summary>
        /// Overwrites each entry's description with the prefix, the order id and "(i/n)". For
        /// example, order 42 with three commission entries gives "Comissão do pedido 42 (1/3)"
        /// through "(3/3)". When there are no entries, nothing is updated.
        /// </summary>
        private static async Task Numerar(Data dados, int idPedido, string descricao, string sql)
        {
            dados.Sql = sql;
            dados.AddParameter("@pedi_id", idPedido);
            // The list is built before the loop, because each UPDATE replaces dados.Sql.
            var ids = (await dados.GetDataTable()).AsEnumerable().Select(l => Convert.ToInt32(l["lanc_id"])).ToList();
            for (int i = 0; i < ids.Count; i++)
            {
                dados.Sql = "UPDATE f_lancamento SET lanc_descricao = @lanc_descricao WHERE lanc_id = @lanc_id";
                dados.AddParameter("@lanc_descricao", descricao + idPedido + " (" + (i + 1) + "/" + ids.Count + ")");
                dados.AddParameter("@lanc_id", ids[i]);
                await dados.ExecuteQuery();
            }
        }
    }
}
