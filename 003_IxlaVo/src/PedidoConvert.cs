/*
 * Converts a quote (orçamento) into an order inside one database transaction. The order row is
 * retyped first. Then the commission (pedido_faturamento) and receivable (pedido_parcelas)
 * installments are checked, and their f_lancamento entries are either re-linked and restored or
 * generated through LancamentoUtil. When the order has no receivable installments, one installment
 * for the full value is created instead. Every step shares the single Data instance, so its
 * Sql/parameters pairs run one after another on the same transaction, and any exception rolls the
 * whole conversion back.
 */
using IxlaVo.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using DraroVio.AccessControl;
using DraroVio.Dados.SQLite;
using DraroVio.Logs;

public static class PedidoConvert
{
    public static async Task<bool> ConverterParaPedidoAsync(int idOrcamento)
    {
        using (Data Dados = new Data())
{
            // Everything between BeginTransaction and CommitTransaction is all-or-nothing: any
            // exception is logged, rolled back and reported as false, so callers only see true
            // when every update landed.
            try
            {
                await Dados.BeginTransaction();

                // The retype runs before any installment work. Later queries read pedido columns
                // through joins, and the row is already an order by then.
                await MudarTipo(Dados, idOrcamento);

                (bool ExisteParcelaComissao, bool ExisteParcelaRecebimento) = await ExistemParcelasAsync(Dados, idOrcamento);

                // The id list is read with the incoming id. When that id is 0, idOrcamento is then
                // replaced by the sequence value read right after the billing insert, so the
                // receivable ids and all later steps use the new id.
                List<int> IdsParcelaComissao = await ObterIdsPedidoComissaoAsync(Dados, idOrcamento);

                if (idOrcamento == 0)
                {
                    await InserirPedidoFaturamento(Dados, idOrcamento);
                    idOrcamento = ObterSequencePedidoFaturamento(Dados);
                }

                List<int> IdsParcelaRecebimento = await ObterIdsPedidoParcelasAsync(Dados, idOrcamento);

                if (ExisteParcelaComissao)
                {
                    foreach (int IdParcelaComissao in IdsParcelaComissao)
                    {
                        Dados.Sql = "SELECT COUNT(lanc_pefa_id) AS qtde, MAX(ys_cola_id) AS ys_cola_id FROM f_lancamento WHERE lanc_pefa_id = @lanc_pefa_id";
                        Dados.AddParameter("@lanc_pefa_id", IdParcelaComissao);
                        System.Collections.Generic.Dictionary<string, object> _lancamento = await Dados.GetFirstRow();
                        bool Existe = Convert.ToInt32(_lancamento["qtde"]) != 0;
                        // An existing entry keeps the highest ys_cola_id among its f_lancamento
                        // rows as its author; a missing entry falls back to the logged-in user.
                        int? YsColaIdLancamento = Existe ? Convert.ToInt32(_lancamento["ys_cola_id"]) : UserSession.UserID;

                        if (Existe)
                        {
                            Dados.Sql = "SELECT cola_tipo FROM colaborador WHERE cola_id=@cola_id";
                            Dados.AddParameter("@cola_id", YsColaIdLancamento);
                            // A stored author whose colaborador type is "CONTATO" is replaced by
                            // the current user, so restored entries never keep a contact as their
                            // author.
                            if (await Dados.GetString() == "CONTATO")
                            {
                                YsColaIdLancamento = UserSession.UserID;
                            }

                            Dados.Sql = @"SELECT pedi_cont_id, pedido.ys_cola_id as vendedor_cola_id, pedi_forn_id
                                        FROM pedido_faturamento
                                        INNER JOIN pedido ON (pedi_id=pefa_pedi_id)
                                        WHERE pefa_id=@pefa_id";
                            Dados.AddParameter("@pefa_id", IdParcelaComissao);
                            Dictionary<string, object> _parcela = await Dados.GetFirstRow();

                            // When no pedido_faturamento/pedido join row is found, the existing
                            // entry is left untouched instead of being overwritten with nulls.
                            if (_parcela != null)
                            {
                                // Re-links the entry to the order's contact, seller and supplier,
                                // and clears excluido, so an entry previously marked deleted
                                // becomes active again.
                                Dados.Sql = "UPDATE f_lancamento SET lanc_clie_id = @pedi_cont_id, lanc_cola_id=@vendedor_cola_id, lanc_forn_id=@pedi_forn_id, excluido=0, ys_cola_id=@ys_cola_id WHERE lanc_pefa_id=@pefa_id";
                                Dados.AddParameter("@ys_cola_id", YsColaIdLancamento);
                                Dados.AddParameter("@pefa_id", IdParcelaComissao);
                                Dados.AddParameter("@pedi_cont_id", _parcela["pedi_cont_id"]);
                                Dados.AddParameter("@vendedor_cola_id", _parcela["vendedor_cola_id"]);
                                Dados.AddParameter("@pedi_forn_id", _parcela["pedi_forn_id"]);

                                await Dados.ExecuteQuery();
                            }
                        }
                        else
                        {
                            await LancamentoUtil.GerarLancamentoParcela(IdParcelaComissao, Dados);
                        }
                    }

                    // Renumbering runs once, after all commission entries exist, so new and
                    // restored entries are numbered together.
                    await LancamentoUtil.AtualizarNumeracaoLancamentoParcelaComissao(idOrcamento, Dados, UserSession.Schema);
                }

                if (ExisteParcelaRecebimento)
                {
                    // Installment values are redistributed before the entries are synced, so the
                    // lanc_valor copied below reflects the new split.
                    await AtualizaParcelas(Dados, idOrcamento, IdsParcelaRecebimento);

                    foreach (int IdParcelaComissao in IdsParcelaRecebimento)
                    {
                        Dados.Sql = "SELECT COUNT(lanc_id) AS qtde, MAX(ys_cola_id) AS ys_cola_id FROM f_lancamento WHERE lanc_pepa_id=@pepa_id";
                        Dados.AddParameter("@pepa_id", IdParcelaComissao);
                        System.Collections.Generic.Dictionary<string, object> _lancamento = await Dados.GetFirstRow();
                        bool Existe = Convert.ToInt32(_lancamento["qtde"]) != 0;
                        int? YsColaIdLancamento = Existe ? Convert.ToInt32(_lancamento["ys_cola_id"]) : UserSession.UserID;

                        if (Existe)
                        {
                            Dados.Sql = "SELECT cola_tipo FROM colaborador WHERE cola_id=@cola_id";
                            Dados.AddParameter("@cola_id", YsColaIdLancamento);
                            if (await Dados.GetString() == "CONTATO")
                            {
                                YsColaIdLancamento = UserSession.UserID;
                            }

                            Dados.Sql = @"SELECT pedi_cont_id, pedido.ys_cola_id as vendedor_cola_id, pepa_valor, pepa_data, pepa_data_recebimento, pepa_valor_recebido, pedi_forn_id, pepa_tipo_documento, pepa_numero_documento
                                        FROM pedido_parcelas
                                        INNER JOIN pedido ON (pedi_id=pepa_pedi_id)
                                        WHERE pepa_id=@pepa_id";
                            Dados.AddParameter("@pepa_id", IdParcelaComissao);
                            Dictionary<string, object> _parcela = await Dados.GetFirstRow();

                            if (_parcela != null)
                            {
                                // Besides the links, this copies the installment's value, planned
                                // and effective dates, received value and document fields, so the
                                // entry mirrors the installment exactly.
                                Dados.Sql = @"UPDATE f_lancamento SET lanc_clie_id = @pedi_cont_id, lanc_cola_id=@vendedor_cola_id, lanc_forn_id=@pedi_forn_id,
                                    lanc_valor = @pepa_valor, lanc_data_prevista = @pepa_data, lanc_data_efetivado = @pepa_data_recebimento,
                                    lanc_valor_efetivado = @pepa_valor_recebido, lanc_tipo_documento = @pepa_tipo_documento, lanc_numero_documento = @pepa_numero_documento, excluido=0, ys_cola_id = @ys_cola_id
                                    WHERE lanc_pepa_id=@pepa_id";
                                Dados.AddParameter("@ys_cola_id", YsColaIdLancamento);
                                Dados.AddParameter("@pepa_id", IdParcelaComissao);
                                Dados.AddParameter("@pedi_cont_id", _parcela["pedi_cont_id"]);
                                Dados.AddParameter("@vendedor_cola_id", _parcela["vendedor_cola_id"]);
                                Dados.AddParameter("@pedi_forn_id", _parcela["pedi_forn_id"]);
                                Dados.AddParameter("@pepa_valor", _parcela["pepa_valor"]);
                                Dados.AddParameter("@pepa_data", _parcela["pepa_data"]);
                                Dados.AddParameter("@pepa_data_recebimento", _parcela["pepa_data_recebimento"]);
                                Dados.AddParameter("@pepa_valor_recebido", _parcela["pepa_valor_recebido"]);
                                Dados.AddParameter("@pepa_tipo_documento", _parcela["pepa_tipo_documento"]);
                                Dados.AddParameter("@pepa_numero_documento", _parcela["pepa_numero_documento"]);

                                await Dados.ExecuteQuery();
                            }
                        }
                        else
                        {
                            await LancamentoUtil.GerarLancamentoParcelaRecebimento(IdParcelaComissao, Dados);
                        }
                    }

                    await LancamentoUtil.AtualizarNumeracaoLancamentoParcelaRecebimento(idOrcamento, Dados, UserSession.Schema);
                }
                else
                {
                    // With no receivable installments, one installment carrying the full order
                    // value is created and its entry generated.
                    await GerarPedidoParcela(Dados, idOrcamento);
                    // last_insert_rowid must be read right after the insert on the same
                    // connection. Another insert in between would return the wrong id.
                    Dados.Sql = "SELECT last_insert_rowid()";
                    int IdPedidoParcela = await Dados.GetInteger();
                    await LancamentoUtil.GerarLancamentoParcelaRecebimento(IdPedidoParcela, Dados);
                }

                await AtualizarAnexo(Dados, idOrcamento);

                Dados.CommitTransaction();

                return true;
            }
            catch (Exception ex)
            {
                SystemLog.Write(ex);
                Dados.RollbackTransaction();
                return false;
            }
        }
    }

    /// <summary>
    /// Splits the order total evenly and gives any rounding remainder to the last installment, so
    /// the values add up exactly. Example: total 100 over 3 ids gives 33.333…3 for the first two
    /// and 100 − 66.666…6 = 33.333…4 for the last. An empty list makes the division throw, which
    /// the caller's catch turns into a rollback.
    /// </summary>
    static async Task AtualizaParcelas(Data dados, int idOrcamento, List<int> idsParcela)
    {
        decimal ValorTotal = await ObterValorPedido(dados, idOrcamento);
        decimal ValorDividido = ValorTotal / idsParcela.Count;
        decimal ValorUltimaParcela = ValorTotal - (ValorDividido * (idsParcela.Count - 1));
        int cont = 1;
        foreach (int IdParcelaComissao in idsParcela)
        {
            dados.Sql = "UPDATE pedido_parcelas SET pepa_valor=@pepa_valor WHERE pepa_id=@pepa_id";
            dados.AddParameter("@pepa_id", IdParcelaComissao);
            // cont counts from 1, so only the final id in list order receives the adjusted value.
            dados.AddParameter("@pepa_valor", cont == idsParcela.Count ? ValorUltimaParcela : ValorDividido);
            await dados.ExecuteQuery();
            cont++;
        }
    }

    /// <summary>
    /// The new installment has status "NP", is dated now, is authored by the current user, and
    /// leaves the received value and received date null until payment.
    /// </summary>
    private static async Task GerarPedidoParcela(Data Dados, int idOrcamento)
    {
        decimal ValorPedido = await ObterValorPedido(Dados, idOrcamento);

        Dados.Sql = "INSERT INTO pedido_parcelas (pepa_pedi_id, pepa_valor, pepa_data, pepa_status,pepa_valor_recebido,pepa_data_recebimento, ys_cola_id) VALUES (@pepa_pedi_id, @pepa_valor, @pepa_data, @pepa_status, null, null, @ys_cola_id)";
        Dados.AddParameter("@pepa_valor", ValorPedido);
        Dados.AddParameter("@pepa_data", DateTime.Now);
        Dados.AddParameter("@pepa_status", "NP");
        Dados.AddParameter("@pepa_pedi_id", idOrcamento);
        Dados.AddParameter("@ys_cola_id", UserSession.UserID);

        await Dados.ExecuteQuery();
    }

    /// <summary>
    /// Order total with taxes. Each item line is rounded to the largest cont_casas_decimais among
    /// the accounts of the order's products, then summed. Example: with 2 places, unit 3.333 × qty
    /// 3 = 9.999 rounds to 10.00.
    /// </summary>
    static async Task<decimal> ObterValorPedido(Data Dados, int idOrcamento)
    {
        // The subquery takes the highest decimal-place setting per order over conta → produto →
        // pedido_item, and the outer query picks it for this order.
        Dados.Sql = @"SELECT MAX(industria.indu_casas_decimais) as casasDecimais 
                        FROM pedido
	                        LEFT JOIN(
			                        SELECT MAX(cont_casas_decimais) as indu_casas_decimais, pedido_item.peit_pedi_id as peit_pedi_id_2
			                        FROM conta
			                        LEFT JOIN produto ON (prod_cont_id=cont_id)
			                        LEFT JOIN pedido_item ON (peit_prod_id=prod_id)
			                        GROUP BY peit_pedi_id_2
		                        ) AS 'industria' ON (peit_pedi_id_2 = pedi_id)
	                        LEFT JOIN conta AS f ON(f.cont_id= pedi_forn_id)
	                        WHERE pedido.pedi_id=@pedi_id
	                        GROUP BY pedi_id,pedi_data_cadastro";
        Dados.AddParameter("@pedi_id", idOrcamento);
        int CasasDecimais = await Dados.GetInteger();

        // Only items with excluido=0 count toward this total.
        Dados.Sql = "SELECT peit_preco,peit_st,peit_ipi,peit_qtde FROM pedido_item WHERE peit_pedi_id=@pedi_id AND excluido=0";
        Dados.AddParameter("@pedi_id", idOrcamento);
        DataTable _pedidoItemDataTable = await Dados.GetDataTable();

        decimal ValorTotalOrcamento = 0;

        foreach (DataRow Item in _pedidoItemDataTable.AsEnumerable())
        {
            // Math.Round on decimal uses banker's rounding by default, so a line ending in exactly
            // 5 at the cut-off rounds to the even digit.
            ValorTotalOrcamento += Math.Round(PedidoUtil.CalcularPrecoUnitarioComImpostos(Item) * Convert.ToDecimal(Item["peit_qtde"]), CasasDecimais);
        }

        return ValorTotalOrcamento;
    }

    /// <summary>
    /// Moves every attachment of this order to module id 35.
    /// </summary>
    static async Task AtualizarAnexo(Data dados, int idOrcamento)
    {
        dados.Sql = "UPDATE anexo SET anex_modu_id = 35 WHERE anex_pedi_id=@anex_pedi_id";
        dados.AddParameter("@anex_pedi_id", idOrcamento);
        await dados.ExecuteQuery();
    }

    static async Task MudarTipo(Data dados, int idOrcamento)
    {
        // Clears the quote flag and pedi_pest_id together with setting the type, so the row no
        // longer carries quote state.
        dados.Sql = "UPDATE pedido SET pedi_tipo = 'Pedido', pedi_orcamento = FALSE, pedi_pest_id = NULL WHERE pedi_id=@pedi_id";
        dados.AddParameter("@pedi_id", idOrcamento);
        await dados.ExecuteQuery();
    }

    /// <summary>
    /// The billing row is dated with today's date without time, valued at the raw item total, and
    /// created with status "NC".
    /// </summary>
    static async Task InserirPedidoFaturamento(Data dados, int IdOrcamento)
    {
        decimal Valor = await ObterValorOrcamentoAsync(dados, IdOrcamento);

        dados.Sql = @"INSERT INTO pedido_faturamento(ys_cola_id,pefa_pedi_id,pefa_data,pefa_valor,pefa_status)
                                VALUES (@ys_cola_id,@pefa_pedi_id,@pefa_data,@pefa_valor,@pefa_status)";
        dados.AddParameter("@ys_cola_id", UserSession.UserID);
        dados.AddParameter("@pefa_pedi_id", IdOrcamento);
        dados.AddParameter("@pefa_data", DateTime.Now.Date);
        dados.AddParameter("@pefa_valor", Valor);
        dados.AddParameter("@pefa_status", "NC");
        await dados.ExecuteQuery();
    }

    /// <summary>
    /// Plain quantity × price sum with no taxes, no rounding and no excluido filter. An order with
    /// no items gives NULL, which is returned as 0.
    /// </summary>
    static async Task<decimal> ObterValorOrcamentoAsync(Data dados, int idOrcamento)
    {
        dados.Sql = "SELECT SUM(peit_qtde * peit_preco) FROM pedido_item WHERE peit_pedi_id=@peit_pedi_id";
        dados.AddParameter("@peit_pedi_id", idOrcamento);
        object Valor = await dados.GetObject();
        return Valor != System.DBNull.Value ? (decimal)Convert.ToDecimal(Valor) : 0;
    }

    static int ObterSequencePedidoFaturamento(Data dados)
    {
        // currval returns the value most recently produced by this PostgreSQL session for the
        // sequence, so it must follow the billing insert in the same session.
        dados.Sql = "SELECT currval(('pedido_faturamento_pefa_id_seq'::text)::regclass)";
        return (int)Convert.ToInt32(dados.GetObject());
    }

    /// <summary>
    /// Only reports whether rows exist for each installment kind. The caller uses these flags to
    /// choose between syncing existing entries and generating new ones.
    /// </summary>
    static async Task<(bool ExisteParcelaComissao, bool ExisteParcelaRecebimento)> ExistemParcelasAsync(Data dados, int idOrcamento)
    {
        dados.Sql = "SELECT pefa_id FROM pedido_faturamento WHERE pefa_pedi_id=@pefa_pedi_id";
        dados.AddParameter("@pefa_pedi_id", idOrcamento);
        DataTable ParcelaComissaoTable = await dados.GetDataTable();
        bool ExisteParcelaComissao = ParcelaComissaoTable.Rows.Count > 0;

        dados.Sql = "SELECT pepa_id FROM pedido_parcelas WHERE pepa_pedi_id=@pepa_pedi_id";
        dados.AddParameter("@pepa_pedi_id", idOrcamento);
        DataTable ParcelaTable = await dados.GetDataTable();
        bool ExisteParcelaRecebimento = ParcelaTable.Rows.Count > 0;

        return (ExisteParcelaComissao, ExisteParcelaRecebimento);
    }

    /// <summary>
    /// The inner join drops installments whose pedido row is missing, and rows with a null pepa_id
    /// are skipped. The result keeps the query's row order, which decides which installment counts
    /// as last in AtualizaParcelas.
    /// </summary>
    static async Task<List<int>> ObterIdsPedidoParcelasAsync(Data dados, int idOrcamento)
    {
        dados.Sql = @"SELECT pepa_id FROM pedido_parcelas
                            INNER JOIN pedido ON pedi_id = pepa_pedi_id
                    WHERE pedi_id=@pedi_id";
        dados.AddParameter("@pedi_id", idOrcamento);
        DataTable ParcelasRecebimentoTable = await dados.GetDataTable();

        if (ParcelasRecebimentoTable.Rows.Count == 0)
        {
            return new List<int>();
        }

        List<int> IdsParcelaRecebimento = new List<int>();

        foreach (DataRow Row in ParcelasRecebimentoTable.AsEnumerable())
        {
            if (Row["pepa_id"] != DBNull.Value)
            {
                IdsParcelaRecebimento.Add(Convert.ToInt32(Row["pepa_id"].ToString()));
            }
        }

        return IdsParcelaRecebimento;
    }

    /// <summary>
    /// Same pattern as the receivable lookup, applied to pedido_faturamento. An empty result
    /// returns an empty list, which leaves the commission loop with nothing to do.
    /// </summary>
    static async Task<List<int>> ObterIdsPedidoComissaoAsync(Data dados, int idOrcamento)
    {
        dados.Sql = @"SELECT pefa_id FROM pedido_faturamento
                            INNER JOIN pedido ON pedi_id = pefa_pedi_id
                    WHERE pedi_id=@pedi_id";
        dados.AddParameter("@pedi_id", idOrcamento);
        DataTable ParcelaComissaoTable = await dados.GetDataTable();

        if (ParcelaComissaoTable.Rows.Count == 0)
        {
            return new List<int>();
        }

        List<int> IdsParcelaComissao = new List<int>();

        foreach (DataRow Row in ParcelaComissaoTable.AsEnumerable())
        {
            if (Row["pefa_id"] != DBNull.Value)
            {
                IdsParcelaComissao.Add(Convert.ToInt32(Row["pefa_id"].ToString()));
            }
        }

        return IdsParcelaComissao;
    }
}
