/*
 * Recalculates, copies and trims order records in the database, and builds price-table choice
 * lists for order screens. Methods that touch the database open their own Data instance, except
 * AtualizarParcelasAsync, which uses the caller's. Each call works the same way: set Sql, add
 * named parameters, then run a read or a write. The two duplication methods run every insert
 * inside one transaction on a single instance, and read each new row id with last_insert_rowid()
 * right after its insert. They pass that same instance to LancamentoUtil, so its work shares their
 * commit or rollback. The price-table lookups add a string tapr_id_base column, copied from
 * tapr_id, to the non-empty tables they return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DraroVio.Dados.SQLite;
using Xamarin.Forms;
using static DraroVio.Utilities;
using DraroVio.AccessControl;
using static DraroVio.Logs.ErroLog;
using static DraroVio.Logs.ConsoleLog;
using static DraroVio.Logs.SystemLog;
using Rg.Plugins.Popup.Services;
using System.Data;
using IxlaVo.Classes;
using DraroVio.Logs;

namespace IxlaVo.Util
{
    /// <summary>
    /// Has no fields of its own. Its methods share nothing between calls except what they write to
    /// the database and what they read from UserSession.
    /// </summary>
    public class PedidoUtil
    {
        /// <summary>
        /// Spreads the order's current total over its existing pedido_faturamento rows and writes
        /// the new values back. The total is the item total plus pedi_acrescimo minus
        /// pedi_desconto. It returns false when the query finds no installment rows, and true after
        /// the updates. It runs on the caller's Data without beginning, committing or closing
        /// anything, so its writes belong to whatever transaction the caller holds.
        /// </summary>
        public static async Task<bool> AtualizarParcelasAsync(Data Data, int IdPedido)
        {
            try
            {
                // Inner joins to pedido and to conta through pedi_forn_id, so an installment whose
                // order has no matching conta row is not returned at all. Surcharge, discount and
                // decimal places come from the order and its account, so they repeat on every row
                // and only row 0 is read.
                Data.Sql = "SELECT pefa_id,pefa_valor,pefa_data,cont_casas_decimais, pedi_acrescimo, pedi_desconto FROM pedido_faturamento ";
                Data.Sql += "INNER JOIN pedido ON (pedi_id=pefa_pedi_id) ";
                Data.Sql += "INNER JOIN conta ON (cont_id=pedi_forn_id) ";
                Data.Sql += "WHERE pefa_pedi_id=@pefa_pedi_id";

                Data.AddParameter("@pefa_pedi_id", IdPedido);

                DataTable Parcelas = await Data.GetDataTable();
                if(Parcelas.Rows.Count == 0) 
                {
                    return false;
                }

                // A DBNull surcharge or discount becomes 0, so a missing value leaves the total
                // unchanged rather than failing the conversion.
                decimal pedi_acrescimo = Convert.ToDecimal(Parcelas.Rows[0]["pedi_acrescimo"] == DBNull.Value ? 0 : Parcelas.Rows[0]["pedi_acrescimo"]);
                decimal pedi_desconto = Convert.ToDecimal(Parcelas.Rows[0]["pedi_desconto"] == DBNull.Value ? 0 : Parcelas.Rows[0]["pedi_desconto"]);

                // Sums price times quantity over every pedido_item row of the order; the query has
                // no excluido filter.
                Data.Sql = "SELECT SUM(peit_preco*peit_qtde) FROM pedido_item WHERE peit_pedi_id=@peit_pedi_id";
                Data.AddParameter("@peit_pedi_id", IdPedido);
                
                // Example: items summing to 1000, acréscimo 50 and desconto 20 give ValorItens
                // 1030.
                decimal ValorItens = Convert.ToDecimal(await Data.GetObject()) + pedi_acrescimo - pedi_desconto;

                // Number of decimal places used to round each installment when there are several.
                // A DBNull here makes Convert.ToInt32 throw, and that exception is logged and
                // rethrown below.
                int CasasDecimais = Convert.ToInt32(Parcelas.Rows[0]["cont_casas_decimais"]);

                // A single installment takes the whole total with no rounding, so no remainder
                // handling is needed.
                if(Parcelas.Rows.Count == 1)
                {
                    // Filters by order id alone; with only one installment row read, this reaches
                    // that row.
                    Data.Sql = "UPDATE pedido_faturamento SET pefa_valor=@pefa_valor WHERE pefa_pedi_id=@pefa_pedi_id";
                    Data.AddParameter("@pefa_valor", ValorItens);
                    Data.AddParameter("@pefa_pedi_id", IdPedido);
                    await Data.ExecuteQuery();
                }
                else
                {
                    // Chooses between two ways of splitting. If every installment currently holds
                    // the same value as the first, the new total is split evenly. Otherwise each
                    // installment keeps its share of the old sum.
                    decimal PrimeiroValor = Convert.ToDecimal(Parcelas.Rows[0]["pefa_valor"]);
                    if (Parcelas.AsEnumerable().Where(l => Convert.ToDecimal(l["pefa_valor"]) != PrimeiroValor).Count() == 0)
                    {
                        // Even split rounded to CasasDecimais with decimal Math.Round, which
                        // rounds midpoints to even by default. Example: 100 over 3 rows at 0
                        // places gives 33 each, which is 99. The branch below then raises the
                        // latest installment to 34.
                        decimal valorDaParcela = Math.Round(ValorItens / System.Convert.ToDecimal(Parcelas.Rows.Count), CasasDecimais);

                        // These assignments change only the in-memory DataTable; the database is
                        // written in the loop at the end.
                        foreach(DataRow Parcela in Parcelas.Rows)
                        {
                            Parcela["pefa_valor"] = valorDaParcela;
                        }

                        // Example for this branch: 200 over 3 rows at 0 places gives 66.67,
                        // rounded to 67; 3 × 67 = 201 exceeds 200, so the latest installment drops
                        // to 66.
                        if (ValorItens < (valorDaParcela * Parcelas.Rows.Count))
                        {
                            decimal Dif = (valorDaParcela * Parcelas.Rows.Count) - ValorItens;
                            decimal Aux = valorDaParcela - Dif;
                         
                            // The rounding difference goes to the installment with the latest
                            // pefa_data. OrderBy is stable, so among rows with the same date the
                            // one later in the table wins. A DBNull date makes Convert.ToDateTime
                            // throw.
                            Parcelas.AsEnumerable().OrderBy(l => Convert.ToDateTime(l["pefa_data"])).Last()["pefa_valor"] = Aux;
                        } 
                        else if(ValorItens > (valorDaParcela * Parcelas.Rows.Count))
                        {
                            decimal Dif = ValorItens - (valorDaParcela * Parcelas.Rows.Count);
                            decimal Aux = valorDaParcela + Dif;

                            Parcelas.AsEnumerable().OrderBy(l => Convert.ToDateTime(l["pefa_data"])).Last()["pefa_valor"] = Aux;
                        }
                    }
                    else
                    {
                        // Proportional split. Each row gets its old value divided by the old sum,
                        // times the new total, rounded to CasasDecimais. If the old values sum to
                        // zero, the decimal division throws DivideByZeroException, which is logged
                        // and rethrown.
                        decimal TotalDosValoresOriginais = Parcelas.AsEnumerable().Select(l => Convert.ToDecimal(l["pefa_valor"])).Sum();
                        foreach (DataRow Parcela in Parcelas.Rows)
                        {                            
                            decimal Aux = Convert.ToDecimal(Parcela["pefa_valor"]);
                            Aux = Math.Round(Aux / TotalDosValoresOriginais * ValorItens, CasasDecimais);
                            Parcela["pefa_valor"] = Aux;
                        }

                        // Rounding can leave the rounded shares short of or above ValorItens.
                        // Example: old values 1, 1 and 2 (sum 4) and a new total of 10 at 0 places
                        // give 2.5, 2.5 and 5.0. The first two round to even, giving 2, 2 and 5, a
                        // sum of 9. The next branch adds the missing 1 to the latest installment.
                        decimal TotalDosValoresAjustados = Parcelas.AsEnumerable().Select(l => Convert.ToDecimal(l["pefa_valor"])).Sum();
                        if (ValorItens < TotalDosValoresAjustados)
                        {
                            decimal Dif = TotalDosValoresAjustados - ValorItens;
                            // Sorts twice, here and in the assignment below; both pick the same
                            // row because the data and the stable ordering are unchanged between
                            // them.
                            decimal Aux = Convert.ToDecimal(Parcelas.AsEnumerable().OrderBy(l => Convert.ToDateTime(l["pefa_data"])).Last()["pefa_valor"]) - Dif;

                            Parcelas.AsEnumerable().OrderBy(l => Convert.ToDateTime(l["pefa_data"])).Last()["pefa_valor"] = Aux;
                        }
                        else if (ValorItens > TotalDosValoresAjustados)
                        {
                            decimal Dif = ValorItens - TotalDosValoresAjustados;
                            decimal Aux = Convert.ToDecimal(Parcelas.AsEnumerable().OrderBy(l => Convert.ToDateTime(l["pefa_data"])).Last()["pefa_valor"]) + Dif;

                            Parcelas.AsEnumerable().OrderBy(l => Convert.ToDateTime(l["pefa_data"])).Last()["pefa_valor"] = Aux;
                        }
                    }

                    // Writes every row back, one UPDATE each, with Sql and parameters set again on
                    // each pass. Rows left unchanged by the split are rewritten with their current
                    // value.
                    foreach (DataRow Parcela in Parcelas.Rows)
                    {
                        // Matches both pefa_id and the order id, so each statement touches exactly
                        // the installment read for this row.
                        Data.Sql = "UPDATE pedido_faturamento SET pefa_valor=@pefa_valor WHERE pefa_id=@pefa_id AND pefa_pedi_id=@pefa_pedi_id";
                        Data.AddParameter("@pefa_valor", Parcela["pefa_valor"]);
                        Data.AddParameter("@pefa_id", Parcela["pefa_id"]);
                        Data.AddParameter("@pefa_pedi_id", IdPedido);
                        await Data.ExecuteQuery();
                    }
                }
                
                return true;
            }
            catch (Exception err)
            {
                // Logs the failure and passes it to the caller. No rollback happens here, because
                // this method never began a transaction on Data.
                SystemLog.Write(err);
                throw err;
            }
        }
        /// <summary>
        /// Ordinary copy: not turned into an orçamento and not marked as a customer copy.
        /// </summary>
        public static async Task<int> DuplicarPedidoAsync(int IdPedidoOrigem)
        {
            return await DuplicarPedidoAsync(IdPedidoOrigem, false);
        }
        /// <summary>
        /// Same copy with the customer flag off.
        /// </summary>
        public static async Task<int> DuplicarPedidoAsync(int IdPedidoOrigem,bool IsOrcamento)
        {
            return await DuplicarPedidoAsync(IdPedidoOrigem, IsOrcamento, false);
        }
        /// <summary>
        /// Copies an order into a new one inside one transaction and returns the new pedi_id. It
        /// returns -1, with nothing written, when the order's account status is on the current
        /// customer's block list. The header, non-excluded items, non-excluded installments and
        /// their grade rows are copied. All pedido_parcelas rows are collapsed into one. On any
        /// exception the transaction is rolled back, logged and rethrown, and the connection is
        /// closed in every case.
        /// </summary>
        public static async Task<int> DuplicarPedidoAsync(int IdPedidoOrigem, bool IsOrcamento, bool Cliente)
        {
            using (Data Dados = new Data())
            {
                try
                {
                    // The transaction starts before the status checks. The -1 return below skips
                    // CommitTransaction, but only SELECTs have run by then.
                    await Dados.BeginTransaction();

                    // Reads the customer's comma-separated list of account statuses that block
                    // duplication. When the column is NULL, the single entry 'Inativo' is used
                    // instead.
                    Dados.Sql = "SELECT (CASE WHEN clie_nao_emitir_status IS NULL THEN 'Inativo' ELSE clie_nao_emitir_status END) FROM public.cliente WHERE clie_id=@clie_id";
                    Dados.AddParameter("@clie_id", UserSession.CustomerID);
                    // Each entry is trimmed, lowercased and passed through RemoveDiacritics. The
                    // account status gets the same treatment below, so both sides are compared in
                    // one form. Example: "Inativo, Bloqueado" becomes the entries "inativo" and
                    // "bloqueado" before RemoveDiacritics.
                    var StatusNaoEmitirPedido = (await Dados.GetString()).Split(',').Select(l=>RemoveDiacritics(l.Trim().ToLower())).ToArray();

                    // LEFT JOIN, so an order with no account still yields a row, with a NULL
                    // status.
                    Dados.Sql = @"SELECT cont_status
                            FROM pedido
                            LEFT JOIN conta ON (cont_id=pedi_cont_id)
                            WHERE pedi_id=@pedi_id";
                    Dados.AddParameter("@pedi_id", IdPedidoOrigem);
                    var StatusConta = await Dados.GetString();

                    // A null status skips the check. Otherwise the match is on a whole list entry,
                    // not a substring.
                    if (StatusConta != null && StatusNaoEmitirPedido.Contains(RemoveDiacritics(StatusConta.Trim().ToLower())))
                    {
                        return -1;
                    }

                    // INSERT ... SELECT copies the source header row. The conditional fragments
                    // sit at the same position in the column list and the select list and must
                    // stay aligned. For an orçamento, pedi_dolar, pedi_comissao, pedi_data_fatura
                    // and the first pedi_cont_id_transp are left out, so they take the table's
                    // defaults. Otherwise pedi_data_fatura is set to today. pedi_orcamento becomes
                    // true when Cliente or IsOrcamento is set, and otherwise is copied from the
                    // source.
                    Dados.Sql = @"INSERT INTO pedido (pedi_quem_digitou,
                                                           pedi_tipo,
                                                           " + (IsOrcamento ? "" : @"pedi_dolar,
                                                                 pedi_cont_id_transp,
                                                                 pedi_comissao,
                                                                 pedi_data_fatura,") + @"
                                                           pedi_desconto,
                                                           pedi_desconto_encadeado,
                                                           pedi_condicao,
                                                           pedi_cont_id,
                                                           pedi_cola_id,
                                                           pedi_obs,
                                                           ys_cola_id,
                                                           pedi_percentual,
                                                           pedi_comissao_padrao,
                                                           pedi_orcamento,
                                                           pedi_origem,
                                                           pedi_pest_id,
                                                           pedi_cont_id_transp,
                                                           excluido,
                                                           pedi_frete,
                                                           pedi_forn_id)

                                                   SELECT @pedi_quem_digitou,
                                                           pedi_tipo,
                                                           " + (IsOrcamento ? "" : @"pedi_dolar,
                                                                 pedi_cont_id_transp,
                                                                 pedi_comissao,
                                                                 current_date,") + @"
                                                           pedi_desconto,
                                                           pedi_desconto_encadeado,
                                                           pedi_condicao,
                                                           pedi_cont_id,
                                                           pedi_cola_id,
                                                           pedi_obs,
                                                          @ys_cola_id,
                                                           pedi_percentual,
                                                           pedi_comissao_padrao,
                                                           " + (Cliente || IsOrcamento ? "true" : "pedi_orcamento") + @",
                                                          @pedi_origem,
                                                           pedi_pest_id,
                                                           pedi_cont_id_transp,
                                                           excluido,
                                                           pedi_frete, 
                                                           pedi_forn_id
                                                    FROM pedido
                                                    WHERE pedi_id=@pedi_id";
                    
                    // The new header records the current user as both typist and ys_cola_id, and
                    // its origin as "APP".
                    Dados.AddParameter("@ys_cola_id", UserSession.UserID);
                    Dados.AddParameter("@pedi_quem_digitou", UserSession.UserID);
                    Dados.AddParameter("@pedi_id", IdPedidoOrigem);
                    Dados.AddParameter("@pedi_origem", "APP");
                    await Dados.ExecuteQuery();

                    // last_insert_rowid() gives the rowid of the most recent insert on this
                    // connection. It must be read right after the header insert, before any other
                    // insert runs.
                    Dados.Sql = "SELECT last_insert_rowid()";
                    int IdNovoPedido = await Dados.GetInteger();

                    // Copies the source's non-excluded items into the new order. peit_dup_id keeps
                    // each source peit_id, which the grade copy at the end relies on.
                    // peit_qtde_faturada starts at 0, and ys_cola_id is the current user. ORDER BY
                    // peit_id inserts the copies in source order.
                    Dados.Sql = @"INSERT INTO pedido_item(peit_desconto, 
                                  peit_peso_liquido, 
                                  peit_altura, 
                                  peit_largura, 
                                  peit_comprimento, 
                                  peit_moeda, 
                                  peit_cotacao, 
                                  peit_pedi_id,
                                  peit_prod_id,
                                  peit_preco,
                                  peit_qtde,
                                  peit_obs,
                                  ys_cola_id,
                                  peit_ipi,
                                  peit_comissao,
                                  peit_dup_id,
                                  peit_preco_real,
                                  peit_qtde_faturada,
                                  peit_embalagem,
                                  peit_cor, peit_peso,peit_st) 
                                  SELECT peit_desconto, 
                                  peit_peso_liquido, 
                                  peit_altura, 
                                  peit_largura, 
                                  peit_comprimento, 
                                  peit_moeda, 
                                  peit_cotacao, 
                                  @peit_pedi_id,
                                  peit_prod_id,
                                  peit_preco,
                                  peit_qtde,
                                  peit_obs,
                                  @ys_cola_id,
                                  peit_ipi,
                                  peit_comissao,
                                  peit_id,
                                  peit_preco_real,
                                  0,
                                  peit_embalagem,
                                  peit_cor,
                                  peit_peso, peit_st 
                                  FROM pedido_item 
                                  WHERE peit_pedi_id=@pedi_id AND pedido_item.excluido=0 
                                  ORDER BY peit_id";
                    Dados.AddParameter("@peit_pedi_id", IdNovoPedido);
                    Dados.AddParameter("@ys_cola_id", UserSession.UserID);
                    Dados.AddParameter("@pedi_id", IdPedidoOrigem);
                    await Dados.ExecuteQuery();

                    // Only the non-orçamento path clears received value, receipt date and invoice,
                    // and creates lançamentos. Both paths copy non-excluded installments dated
                    // today with status 'NC'.
                    if (!IsOrcamento)
                    {
                        Dados.Sql = @"INSERT INTO pedido_faturamento(ys_cola_id, pefa_pedi_id,pefa_data,pefa_valor,pefa_status,pefa_valor_recebido,pefa_data_recebimento,pefa_nota_fiscal) ";
                        Dados.Sql += @"SELECT @ys_cola_id, @pefa_pedi_id,current_date,pefa_valor,'NC',null,null,null FROM pedido_faturamento WHERE pefa_pedi_id=@pedi_id AND pedido_faturamento.excluido=0;";
                        Dados.AddParameter("@pefa_pedi_id", IdNovoPedido);
                        Dados.AddParameter("@pedi_id", IdPedidoOrigem);
                        Dados.AddParameter("@ys_cola_id", UserSession.UserID);
                        await Dados.ExecuteQuery();

                        // Receives the same Dados, so whatever it writes through it commits or
                        // rolls back with the copy.
                        await LancamentoUtil.GerarLancamentoPedido(IdNovoPedido, Dados);
                    }
                    else
                    {
                        // Orçamento path: the same installment copy, without naming the
                        // received-value, receipt-date and invoice columns and without generating
                        // a lançamento.
                        Dados.Sql = "INSERT INTO pedido_faturamento(ys_cola_id, pefa_pedi_id,pefa_data,pefa_valor,pefa_status) ";
                        Dados.Sql += "SELECT @ys_cola_id, @pefa_pedi_id,current_date,pefa_valor,'NC' FROM pedido_faturamento WHERE pefa_pedi_id=@pedi_id AND pedido_faturamento.excluido=0;";
                        Dados.AddParameter("@pefa_pedi_id", IdNovoPedido);
                        Dados.AddParameter("@pedi_id", IdPedidoOrigem);
                        Dados.AddParameter("@ys_cola_id", UserSession.UserID);
                        await Dados.ExecuteQuery();
                    }

                    // Sums all of the source's pedido_parcelas rows, with no excluido filter. The
                    // new order gets a single row for that total, dated now with status 'NP'.
                    // Example: source parcels of 40 and 60 become one parcel of 100.
                    Dados.Sql = "SELECT SUM(pepa_valor) FROM pedido_parcelas WHERE pepa_pedi_id=@pepa_pedi_id";
                    Dados.AddParameter("@pepa_pedi_id", IdPedidoOrigem);
                    decimal Total = await Dados.GetDecimal();
                    Dados.Sql = "INSERT INTO pedido_parcelas (pepa_pedi_id, pepa_valor, pepa_data, pepa_status,pepa_valor_recebido,pepa_data_recebimento, ys_cola_id) VALUES (@pepa_pedi_id, @pepa_valor, @pepa_data, @pepa_status, null, null, @ys_cola_id)";
                    Dados.AddParameter("@pepa_valor", Total);
                    Dados.AddParameter("@pepa_data", DateTime.Now);
                    Dados.AddParameter("@pepa_status", "NP");
                    Dados.AddParameter("@pepa_pedi_id", IdNovoPedido);
                    Dados.AddParameter("@ys_cola_id", UserSession.UserID);
                    await Dados.ExecuteQuery();

                    // Read immediately after the parcel insert, for the same reason as the header
                    // id above.
                    Dados.Sql = "SELECT last_insert_rowid()";
                    int IdPedidoParcelas = await Dados.GetInteger();

                    // Runs on the same Dados and transaction as the parcel insert.
                    await LancamentoUtil.GerarLancamentoParcelaRecebimento(IdPedidoParcelas, Dados);

                        // Reads back the new items. For each one, the grade rows of its source
                        // item (peit_dup_id) are copied under the new peit_id. A source item
                        // without grade rows inserts nothing.
                        Dados.Sql = "SELECT peit_id,peit_dup_id FROM pedido_item WHERE peit_pedi_id=@peit_pedi_id";
                        Dados.AddParameter("@peit_pedi_id", IdNovoPedido);
                        DataView Itens = await Dados.GetDataView();
                        foreach(DataRowView Item in Itens)
                        {
                            Dados.Sql = "INSERT INTO pedido_item_x_grade(pixg_peit_id,pixg_grade,pixg_valor,pixg_qtde,pixg_ordem) ";
                            Dados.Sql += "SELECT @peit_id,pixg_grade,pixg_valor,pixg_qtde,pixg_ordem FROM pedido_item_x_grade WHERE pixg_peit_id=@pixg_peit_id";
                            Dados.AddParameter("@peit_id", Item["peit_id"]);
                            Dados.AddParameter("@pixg_peit_id", Item["peit_dup_id"]);
                            await Dados.ExecuteQuery();
                        }

                    // Commits only after every step has succeeded, so the new id is returned only
                    // for a fully written copy.
                    Dados.CommitTransaction();
                    return IdNovoPedido;
                }
                catch (Exception err)
                {
                    // Undoes every write made through Dados in this call, including anything
                    // LancamentoUtil wrote through it.
                    Dados.RollbackTransaction();
                    SystemLog.Write(err);
                    throw err;
                }
                finally
                {
                    // Runs on every exit, including the -1 return.
                    Dados.CloseConnection();
                }
            }
        }

        /// <summary>
        /// Moves the unbilled quantity of an order into a new order inside one transaction. It
        /// returns -1 if any item has grade rows and 0 if nothing is left to bill, both before any
        /// write. Otherwise it returns the new pedi_id. The source loses the moved quantity: items
        /// are deleted or reduced, and its unbilled installments are lowered by the moved value.
        /// </summary>
        public static async Task<int> DuplicarPedidoComSaldoAsync(int IdPedidoOrigem, bool Cliente)
        {
            using (Data Dados = new Data())
            {
                try
                {
                    // Value of the moved quantities. It becomes the new order's only installment
                    // and is then taken off the source's installments.
                    decimal TotalParcela = 0;
                    await Dados.BeginTransaction();

                    // Counts grade rows over all of the order's items, excluded ones included; one
                    // is enough to refuse. IN with a single parameter acts as equality.
                    Dados.Sql = @"SELECT COUNT(pixg_peit_id) FROM pedido_item_x_grade 
                            INNER JOIN  pedido_item ON (peit_id = pixg_peit_id) WHERE peit_pedi_id IN (@peit_pedi_id)";
                    Dados.AddParameter("@peit_pedi_id", IdPedidoOrigem);
                    if (await Dados.GetInteger() > 0)
                    {
                        // pedidos com grade não entram no duplica saldo
                        return -1;
                    }

                    // Net unbilled quantity, with a NULL billed quantity counted as 0. Example:
                    // qtde 10 with 4 billed, plus qtde 5 with none billed, gives 6 + 5 = 11. An
                    // over-billed item lowers the sum.
                    Dados.Sql = "SELECT SUM(peit_qtde - (CASE WHEN peit_qtde_faturada IS NULL THEN 0 ELSE peit_qtde_faturada END)) as saldo FROM pedido_item WHERE peit_pedi_id IN (@peit_pedi_id) AND pedido_item.excluido=0";
                    Dados.AddParameter("@peit_pedi_id", IdPedidoOrigem);
                    var resultado = await Dados.GetInteger();
                    if (resultado <= 0)
                    {
                        // pedido sem saldo a faturar
                        return 0;
                    }

                    // The new header stores the source id in pedi_origem_saldo and in a private
                    // note, with the current user as typist and today as pedi_data_fatura. Unlike
                    // DuplicarPedidoAsync, it copies ys_cola_id from the source and does not set
                    // pedi_origem, pedi_forn_id, pedi_frete or pedi_pest_id. pedi_orcamento is
                    // true only when Cliente is set.
                    Dados.Sql = @"INSERT INTO pedido(pedi_origem_saldo, pedi_obs_privada, pedi_quem_digitou, pedi_tipo, pedi_dolar, pedi_desconto, pedi_desconto_encadeado, pedi_cont_id,pedi_cola_id,pedi_cont_id_transp,pedi_condicao,pedi_comissao,pedi_data_fatura,pedi_obs,ys_cola_id,pedi_percentual,pedi_comissao_padrao,pedi_orcamento,excluido) ";
                    Dados.Sql += @"SELECT @pedi_origem_saldo, @pedi_obs_privada, @pedi_quem_digitou, pedi_tipo, pedi_dolar, pedi_desconto, pedi_desconto_encadeado, pedi_cont_id,pedi_cola_id,pedi_cont_id_transp,pedi_condicao,pedi_comissao,current_date,pedi_obs,ys_cola_id,pedi_percentual,pedi_comissao_padrao," + (Cliente ? "true" : "pedi_orcamento") + ",excluido FROM pedido WHERE pedi_id=@pedi_id";
                    Dados.AddParameter("@pedi_quem_digitou", UserSession.UserID);
                    Dados.AddParameter("@pedi_id", IdPedidoOrigem);
                    Dados.AddParameter("@pedi_origem_saldo", IdPedidoOrigem);
                    Dados.AddParameter("@pedi_obs_privada", "Pedido gerado por saldo. Pedido original: " + IdPedidoOrigem.ToString());
                    await Dados.ExecuteQuery();

                    Dados.Sql = "SELECT last_insert_rowid()";
                    int IdNovoPedido = await Dados.GetInteger();

                    // Copies only non-excluded items with a positive remainder, each with its
                    // remainder as peit_qtde and nothing billed. peit_dup_id keeps the source
                    // peit_id. ys_cola_id is copied from the source item rather than set to the
                    // current user.
                    Dados.Sql = @"INSERT INTO pedido_item(peit_desconto,
                            peit_peso_liquido, 
                            peit_altura, 
                            peit_largura, 
                            peit_comprimento, 
                            peit_moeda, 
                            peit_cotacao, 
                            peit_pedi_id,
                            peit_prod_id,
                            peit_preco,
                            peit_qtde,
                            peit_obs,
                            ys_cola_id,
                            peit_ipi,
                            peit_comissao,
                            peit_dup_id,
                            peit_preco_real,
                            peit_qtde_faturada,
                            peit_embalagem,
                            peit_cor, 
                            peit_peso, peit_st)
                            SELECT peit_desconto, 
                            peit_peso_liquido, 
                            peit_altura, 
                            peit_largura, 
                            peit_comprimento, 
                            peit_moeda, 
                            peit_cotacao, 
                            @peit_pedi_id,
                            peit_prod_id,
                            peit_preco,
                            (peit_qtde - (CASE WHEN peit_qtde_faturada IS NULL THEN 0 ELSE peit_qtde_faturada END)),
                            peit_obs,
                            ys_cola_id,
                            peit_ipi,
                            peit_comissao,
                            peit_id,
                            peit_preco_real,
                            0,
                            peit_embalagem,
                            peit_cor,
                            peit_peso, peit_st 
                            FROM pedido_item 
                            WHERE peit_pedi_id=@pedi_id AND pedido_item.excluido=0 AND (peit_qtde - (CASE WHEN peit_qtde_faturada IS NULL THEN 0 ELSE peit_qtde_faturada END)) > 0 
                            ORDER BY peit_id";
                    Dados.AddParameter("@peit_pedi_id", IdNovoPedido);
                    Dados.AddParameter("@pedi_id", IdPedidoOrigem);
                    await Dados.ExecuteQuery();

                    // Same item filter as the copy above, valued at peit_preco with no order
                    // discount or surcharge applied. Example: remainders of 6 at 2.50 and 5 at 10
                    // give 15 + 50 = 65.
                    Dados.Sql = @"SELECT SUM(peit_preco * (peit_qtde - (CASE WHEN peit_qtde_faturada IS NULL THEN 0 ELSE peit_qtde_faturada END))) as total FROM pedido_item WHERE
                        peit_pedi_id IN (@peit_pedi_id) AND pedido_item.excluido=0 AND (peit_qtde - (CASE WHEN peit_qtde_faturada IS NULL THEN 0 ELSE peit_qtde_faturada END)) > 0";
                    Dados.AddParameter("@peit_pedi_id", IdPedidoOrigem);
                    TotalParcela = await Dados.GetDecimal();

                    // Insert na pedido_faturamento para criar pelo menos uma parcela
                    Dados.Sql = @"INSERT INTO pedido_faturamento (ys_cola_id, pefa_pedi_id,pefa_data,pefa_valor,pefa_status,pefa_valor_recebido,pefa_data_recebimento,pefa_nota_fiscal) VALUES
                         (@ys_cola_id, @pefa_pedi_id, @pefa_data, @pefa_valor,'NC',NULL,NULL,NULL) ";
                    // One installment dated today holds the whole moved value, so the new order
                    // has at least one.
                    Dados.AddParameter("@pefa_pedi_id", IdNovoPedido);
                    Dados.AddParameter("@pefa_data", DateTime.Today);
                    Dados.AddParameter("@pefa_valor", TotalParcela);
                    Dados.AddParameter("@ys_cola_id", UserSession.UserID);
                    await Dados.ExecuteQuery();
                    // Runs on the same Dados and transaction.
                    await LancamentoUtil.GerarLancamentoPedido(IdNovoPedido, Dados);

                    // Snapshot of the source items with a remainder, taken before any of them
                    // change. The deletes and updates in the loop cannot affect which rows it
                    // visits.
                    Dados.Sql = @"SELECT peit_id, peit_qtde, (peit_qtde - (CASE WHEN peit_qtde_faturada IS NULL THEN 0 ELSE peit_qtde_faturada END)) as saldo FROM pedido_item WHERE peit_pedi_id IN (@peit_pedi_id) AND pedido_item.excluido=0 AND (peit_qtde - (CASE WHEN peit_qtde_faturada IS NULL THEN 0 ELSE peit_qtde_faturada END)) > 0";
                    Dados.AddParameter("@peit_pedi_id", IdPedidoOrigem);
                    var ItensSaldo = await Dados.GetDataTable();
                    if (ItensSaldo.Rows.Count > 0)
                    {
                        foreach (DataRow Item in ItensSaldo.Rows)
                        {
                            // Quantities are compared as text. An item with nothing billed has
                            // remainder equal to quantity, so it is deleted from the source. That
                            // delete runs on this same Data instance and transaction.
                            if (Item["peit_qtde"].ToString() == Item["saldo"].ToString())
                            {
                                // nesse caso o script vai apagar o item inteiro do pedido original
                                Dados.Sql = "DELETE FROM pedido_item WHERE peit_id=@peit_id";
                                Dados.AddParameter("@peit_id", Convert.ToInt32(Item["peit_id"]));
                                await Dados.ExecuteQuery();
                                // Runs after each delete. pedi_forn_id on the source is cleared
                                // only once no pedido_item row at all, excluded ones included, is
                                // left for that order.
                                Dados.Sql = "UPDATE pedido SET pedi_forn_id=NULL WHERE pedi_id=@pedi_id AND NOT EXISTS (SELECT 1 FROM pedido_item WHERE peit_pedi_id=@pedi_id)";
                                Dados.AddParameter("@pedi_id", IdPedidoOrigem);
                                await Dados.ExecuteQuery();
                            }
                            else
                            {
                                // Partly billed item: its quantity drops by the remainder, leaving
                                // only what was billed, and a note is appended. The $1 marker in
                                // both CASE branches is replaced with text before the statement
                                // runs. Example: qtde 10 with 4 billed becomes 4, with the note "6
                                // itens gerados como saldo no pedido N." and the new order id.
                                Dados.Sql = "UPDATE pedido_item SET peit_qtde=peit_qtde - @saldo, peit_obs=(CASE WHEN peit_obs is null THEN '$1' ELSE peit_obs || ' - ' || '$1' END)  WHERE peit_id=@peit_id";
                                Dados.AddParameter("@peit_id", Convert.ToDecimal(Item["peit_id"]));
                                Dados.AddParameter("@saldo", Convert.ToDecimal(Item["saldo"]));
                                // The note is spliced into the SQL text rather than passed as a
                                // parameter; it is built only from the remainder and the new order
                                // id.
                                Dados.Sql = Dados.Sql.Replace("$1", Item["saldo"].ToString() + " itens gerados como saldo no pedido N. " + IdNovoPedido.ToString());
                                await Dados.ExecuteQuery();
                            }
                        }
                    }

                    // Only installments with pefa_faturado FALSE are reduced; billed ones keep
                    // their values. There is no excluido filter.
                    Dados.Sql = @"SELECT * FROM pedido_faturamento WHERE pefa_pedi_id IN (@pefa_pedi_id) AND pefa_faturado = FALSE";
                    Dados.AddParameter("@pefa_pedi_id", IdPedidoOrigem);
                    var ParcelasFaturamento = await Dados.GetDataTable();
                    decimal TotalDaParcelaQueSeraDescontadaMAC = 0;
                    decimal TotalDaParcelaQueSeraDescontadaValorRecebido = 0;

                    // Several unbilled installments: each is lowered by an equal, unrounded share
                    // of TotalParcela. Example: 65 over two installments of 50 leaves 17.5 on
                    // each. pefa_valor_recebido is not touched in this branch.
                    if (ParcelasFaturamento.Rows.Count > 1)
                    {
                        decimal ValorDasParcelas = TotalParcela / ParcelasFaturamento.Rows.Count;
                        foreach (DataRow ParcelaFaturamento in ParcelasFaturamento.Rows)
                        {                            
                            TotalDaParcelaQueSeraDescontadaMAC = Convert.ToDecimal(ParcelaFaturamento["pefa_valor"]) - ValorDasParcelas;

                            Dados.Sql = "UPDATE pedido_faturamento SET pefa_valor=@pefa_valor WHERE pefa_id=@pefa_id";
                            Dados.AddParameter("@pefa_valor", TotalDaParcelaQueSeraDescontadaMAC);
                            Dados.AddParameter("@pefa_id", System.Convert.ToDecimal(ParcelaFaturamento["pefa_id"]));
                            await Dados.ExecuteQuery();
                        }
                    }
                    else if (ParcelasFaturamento.Rows.Count == 1)
                    {
                        // Single unbilled installment: lowered by the whole moved value. Example:
                        // 100 - 65 = 35.
                        TotalDaParcelaQueSeraDescontadaMAC = Convert.ToDecimal(ParcelasFaturamento.Rows[0]["pefa_valor"]) - TotalParcela;
                        // Compares as text. If the installment was fully received, the received
                        // value follows the new value. Otherwise the old received amount is kept,
                        // with decimal.MinValue marking a DBNull so it can be written back as NULL
                        // below.
                        if (ParcelasFaturamento.Rows[0]["pefa_valor_recebido"].ToString().Equals(ParcelasFaturamento.Rows[0]["pefa_valor"].ToString()))
                        {
                            TotalDaParcelaQueSeraDescontadaValorRecebido = TotalDaParcelaQueSeraDescontadaMAC;
                        }
                        else
                        {
                            TotalDaParcelaQueSeraDescontadaValorRecebido = DBNull.Value.Equals(ParcelasFaturamento.Rows[0]["pefa_valor_recebido"])
                                ? decimal.MinValue
                                : Convert.ToDecimal(ParcelasFaturamento.Rows[0]["pefa_valor_recebido"]);
                        }

                        Dados.Sql = "UPDATE pedido_faturamento SET pefa_valor=@pefa_valor, pefa_valor_recebido=@pefa_valor_recebido WHERE pefa_id=@pefa_id";
                        Dados.AddParameter("@pefa_valor", TotalDaParcelaQueSeraDescontadaMAC);
                        // Turns the decimal.MinValue marker back into a database NULL.
                        if (decimal.MinValue == TotalDaParcelaQueSeraDescontadaValorRecebido)
                        {
                            Dados.AddParameter("@pefa_valor_recebido", DBNull.Value);
                        }
                        else
                        {
                            Dados.AddParameter("@pefa_valor_recebido", TotalDaParcelaQueSeraDescontadaValorRecebido);
                        }
                        Dados.AddParameter("@pefa_id", System.Convert.ToDecimal(ParcelasFaturamento.Rows[0]["pefa_id"]));
                        await Dados.ExecuteQuery();
                    }

                    // Commits only after items, header, installments and lançamentos have all been
                    // written.
                    Dados.CommitTransaction();
                    return IdNovoPedido;
                }
                catch (Exception err)
                {
                    Dados.RollbackTransaction();
                    SystemLog.Write(err);
                    throw err;
                }
                finally
                {
                    Dados.CloseConnection();
                }
            }
        }
        /// <summary>
        /// Turns an orçamento into an order by setting pedi_orcamento false and pedi_tipo 'Pedido'.
        /// Declared async void, so callers cannot await it and cannot see when it finishes or
        /// whether it threw.
        /// </summary>
        public static async void TornarOrcamentoEmPedido(int idOrcamento)
        {
            using (Data dados = new Data())
            {
                dados.Sql = "UPDATE pedido SET pedi_orcamento=false, pedi_tipo='Pedido' WHERE pedi_id=@pedi_id";
                dados.AddParameter("@pedi_id", idOrcamento);
                await dados.ExecuteQuery();
            }
        }

        /// <summary>
        /// Splits a '+'-joined discount chain and formats each part with five decimals, parsed and
        /// formatted in the current culture. Blank parts are skipped, so "10++5" yields two
        /// entries. A DBNull gives a plain object instead of a list, so callers must check the
        /// type. A non-numeric part makes Convert.ToDecimal throw.
        /// </summary>
        private static object FormatarDescontos(object DescontoMultiplo)
        {
            if (DescontoMultiplo is System.DBNull)
            {
                return new object();
            }

            var Descontos = DescontoMultiplo.ToString().Split('+');
            var retorno = new List<string>();
            foreach (var item in Descontos)
            {
                if (!item.Trim().Equals(""))
                {
                    retorno.Add(System.Convert.ToDecimal(item).ToString("N5"));
                }
            }

            return retorno;
        }



        /// <summary>
        /// Unit price with IPI and ST added, both stored as percentages; a DBNull field counts as
        /// 0. Example with price 100, IPI 10 and ST 5: when the flag is set, ST applies to 110,
        /// giving 115.5. Otherwise both apply to the bare price, giving 115.
        /// </summary>
        public static decimal CalcularPrecoUnitarioComImpostos(DataRow Item)
        {
            decimal PrecoUnit = 0;
            decimal SubTrib = 0;
            decimal IPI = 0;
            decimal VlIPI = 0;
            PrecoUnit = System.Convert.ToDecimal((Item["peit_preco"] is System.DBNull) ? 0 : Item["peit_preco"]);
            SubTrib = System.Convert.ToDecimal((Item["peit_st"] is System.DBNull) ? 0 : Item["peit_st"]) / 100;
            IPI = System.Convert.ToDecimal((Item["peit_ipi"] is System.DBNull) ? 0 : Item["peit_ipi"]) / 100;

            VlIPI = PrecoUnit * IPI;

            // MovelReg.calcularSTnoIPIdoProduto decides whether ST is computed on the price that
            // already includes IPI.
            if (MovelReg.calcularSTnoIPIdoProduto)
            {
                PrecoUnit += VlIPI;
                PrecoUnit = (PrecoUnit * SubTrib) + PrecoUnit;
            }
            else
            {
                PrecoUnit = PrecoUnit + VlIPI + (PrecoUnit * SubTrib);
            }

            return PrecoUnit;
        }

        /// <summary>
        /// Returns the discount as a fraction, not a percent. Example: table 200, sale 150 gives
        /// 0.25. A sale above table price gives a negative value, and a zero table price returns 0
        /// instead of dividing.
        /// </summary>
        private static decimal CalcularDescontoPercentualReal(decimal PrecoTabela, decimal PrecoVenda)
        {
            if (PrecoTabela == 0)
                return 0;

            return (PrecoTabela - PrecoVenda) / PrecoTabela;
        }

        /// <summary>
        /// Lists the distinct price tables used by the products in the order. Products without a
        /// table appear as -1 '[Nenhuma]', and GROUP BY tapr_id merges repeats. The tapr_id_base
        /// column is added even when the result is empty.
        /// </summary>
        public static async Task<DataTable> ObterTabelaPrecoPedidoAsync(int PedidoID)
        {
            using (Data Dados = new Data())
            {
                Dados.Sql = @"SELECT (CASE WHEN tapr_id IS NULL THEN -1 ELSE tapr_id END) AS tapr_id,
							(CASE WHEN tapr_id IS NULL THEN '[Nenhuma]' ELSE tapr_nome END) AS tapr_nome
							FROM
							(
								SELECT prod_tapr_id AS prod_tapr_id
								FROM produto
								INNER JOIN pedido_item ON (peit_pedi_id = @pedi_id)
								WHERE prod_id = peit_prod_id
							) AS tabelaitem
							LEFT JOIN tabela_preco ON (tapr_id = tabelaitem.prod_tapr_id)
							GROUP BY tapr_id
							ORDER BY tapr_nome";
                Dados.AddParameter("@pedi_id", PedidoID);

                var retorno = await Dados.GetDataTable();

                // tapr_id_base holds the id as text, so -1 becomes "-1".
                retorno.Columns.Add("tapr_id_base", typeof(string));
                foreach (DataRow item in retorno.Rows)
                {
                    item["tapr_id_base"] = item["tapr_id"].ToString();
                }

                return retorno;
            }
        }
        /// <summary>
        /// Lists the price tables linked to one client and supplier pair. An empty result comes
        /// back without the tapr_id_base column.
        /// </summary>
        public static async Task<DataTable> ObterTabelaPrecoDoClienteAsync(int ClienteID, int IndustriaID)
        {
            using (Data Dados = new Data())
            {
                Dados.Sql = @"SELECT (CASE WHEN tapr_id IS NULL THEN -1 ELSE tapr_id END) AS tapr_id,
                        (CASE WHEN tapr_id IS NULL THEN '[Nenhuma]' ELSE tapr_nome END) AS tapr_nome
                        FROM tabela_preco
                        LEFT JOIN cliente_x_fornecedor ON (tapr_id = cxfo_tapr_id)
                        WHERE cxfo_clie_id = @clie_id AND cxfo_forn_id = @forn_id";
                Dados.AddParameter("@clie_id", ClienteID);
                Dados.AddParameter("@forn_id", IndustriaID);

                DataTable retorno = await Dados.GetDataTable();
                if (retorno.Rows.Count > 0)
                {
                    retorno.Columns.Add("tapr_id_base", typeof(string));
                    foreach (DataRow item in retorno.Rows)
                    {
                        item["tapr_id_base"] = item["tapr_id"].ToString();
                    }
                }

                return retorno;
            }
        }
        /// <summary>
        /// Three outcomes. If the client has no cliente_x_fornecedor rows, the result is
        /// '[Nenhuma]' plus the supplier's tables. If the client's first row has no table, it is
        /// the same list. Otherwise it is the client-supplier tables also used by the order's
        /// products, or null when there are none. Callers must handle both null and an empty table.
        /// </summary>
        public static async Task<DataTable> ObterTabelaPrecoDoClienteSobrePedidoAsync(int ClienteID, int IndustriaID, int PedidoID)
        {
            using (Data Dados = new Data())
            {
                DataTable retorno = new DataTable();

                Dados.Sql = @"SELECT (CASE WHEN cxfo_tapr_id IS NULL THEN -1 ELSE cxfo_tapr_id END) AS tapr_id,
                        (CASE WHEN tapr_nome IS NULL THEN '[Nenhuma]' ELSE tapr_nome END) AS tapr_nome
                        FROM cliente_x_fornecedor
                        LEFT JOIN tabela_preco ON (tapr_id = cxfo_tapr_id)
                        WHERE cxfo_clie_id = @clie_id";
                Dados.AddParameter("@clie_id", ClienteID);
                Dados.AddParameter("@forn_id", IndustriaID);

                // This first query selects by client alone, across every supplier.
                var pre = await Dados.GetDataTable();
                if (pre.Rows.Count > 0)
                {
                    // Only the first row is inspected, and with no ORDER BY the database decides
                    // which row that is.
                    if (pre.Rows[0][0].ToString() == "-1")
                    {
                        Dados.Sql = @"(SELECT -1 AS tapr_id, '[Nenhuma]' AS tapr_nome)
                                UNION
                                (
                                SELECT tapr_id, tapr_nome
                                FROM tabela_preco
                                WHERE tapr_cont_id = @forn_id
                                )";
                        Dados.AddParameter("@forn_id", IndustriaID);

                        retorno = await Dados.GetDataTable();
                    }
                    else
                    {
                        // Intersection. Example: the client-supplier pair allows tables 3 and 7
                        // and the order's products use 7 and 9, so only table 7 is returned.
                        // Products without a table count as -1, so they match a -1 link.
                        Dados.Sql = @"SELECT * FROM
                        (
                            SELECT (CASE WHEN cxfo_tapr_id IS NULL THEN -1 ELSE cxfo_tapr_id END) AS tapr_id,
                            (CASE WHEN tapr_nome IS NULL THEN '[Nenhuma]' ELSE tapr_nome END) AS tapr_nome
                            FROM cliente_x_fornecedor
                            LEFT JOIN tabela_preco ON (tapr_id = cxfo_tapr_id)
                            WHERE cxfo_clie_id = @clie_id AND cxfo_forn_id = @forn_id
                        ) AS tabela_pedido
                        WHERE tabela_pedido.tapr_id IN 
                        (
                            SELECT (CASE WHEN tapr_id IS NULL THEN -1 ELSE tapr_id END) AS tapr_id
                            FROM pedido_item
                            left join produto ON (prod_id = peit_prod_id)
                            left join tabela_preco ON (tapr_id = prod_tapr_id)
                            WHERE peit_pedi_id = @pedi_id
                        )";
                        Dados.AddParameter("@clie_id", ClienteID);
                        Dados.AddParameter("@forn_id", IndustriaID);
                        Dados.AddParameter("@pedi_id", PedidoID);

                        retorno = await Dados.GetDataTable();
                    }

                    if (retorno.Rows.Count > 0)
                    {
                        retorno.Columns.Add("tapr_id_base", typeof(string));
                        foreach (DataRow item in retorno.Rows)
                        {
                            item["tapr_id_base"] = item["tapr_id"].ToString();
                        }
                        return retorno;
                    }

                    // Null only here, when the intersection or supplier list is empty; the other
                    // paths return a table.
                    return null;
                }
                // Reached only when the client has no cliente_x_fornecedor rows at all.
                Dados.Sql = @"(SELECT -1 AS tapr_id, '[Nenhuma]' AS tapr_nome)
                                UNION
                                (
                                SELECT tapr_id, tapr_nome
                                FROM tabela_preco
                                WHERE tapr_cont_id = @forn_id
                                )";
                Dados.AddParameter("@forn_id", IndustriaID);

                retorno = await Dados.GetDataTable();

                if (retorno.Rows.Count > 0)
                {
                    retorno.Columns.Add("tapr_id_base", typeof(string));
                    foreach (DataRow item in retorno.Rows)
                    {
                        item["tapr_id_base"] = item["tapr_id"].ToString();
                    }
                }

                return retorno;
            }
        }
        /// <summary>
        /// Offers '[Nenhuma]' as -1 plus the supplier's non-excluded price tables. The ORDER BY
        /// sorts the whole union by name, and the tapr_id_base column is added in every case.
        /// </summary>
        public static async Task<DataTable> ObterTabelaPrecoAsync(int IndustriaID)
        {
            using (Data Dados = new Data())
            {
                Dados.Sql = @"SELECT -1 as tapr_id, '[Nenhuma]' as tapr_nome
                        UNION
                        SELECT tapr_id, tapr_nome
                        FROM tabela_preco
                        WHERE tapr_cont_id = @tapr_cont_id AND excluido = 0
                        ORDER BY tapr_nome";
                Dados.AddParameter("@tapr_cont_id", IndustriaID);

                DataTable retorno = await Dados.GetDataTable();

                retorno.Columns.Add("tapr_id_base", typeof(string));

                foreach (DataRow item in retorno.Rows)
                {
                    item["tapr_id_base"] = item["tapr_id"].ToString();
                }

                return retorno;
            }
        }
        /// <summary>
        /// Same first lookup as the sale variant. When the client has links and the first has no
        /// table, it lists the table of each order item's product. When the first link has a table,
        /// it lists the client-supplier tables used by the order. When the client has no links, it
        /// lists per-item tables again. The per-item queries have no DISTINCT, so a table used by
        /// three items appears three times. This method never returns null.
        /// </summary>
        public static async Task<DataTable> ObterTabelaPrecoDoClienteCompraSobrePedidoAsync(int ClienteID, int IndustriaID, int PedidoID)
        {
            using (Data Dados = new Data())
            {
                DataTable retorno = new DataTable();

                Dados.Sql = @"SELECT (CASE WHEN cxfo_tapr_id IS NULL THEN -1 ELSE cxfo_tapr_id END) AS tapr_id,
                        (CASE WHEN tapr_nome IS NULL THEN '[Nenhuma]' ELSE tapr_nome END) AS tapr_nome
                        FROM cliente_x_fornecedor
                        LEFT JOIN tabela_preco ON (tapr_id = cxfo_tapr_id)
                        WHERE cxfo_clie_id = @clie_id";
                Dados.AddParameter("@clie_id", ClienteID);

                var pre = await Dados.GetDataTable();
                if (pre.Rows.Count > 0)
                {
                    if (pre.Rows[0][0].ToString() == "-1")
                    {
                        Dados.Sql = @"SELECT (CASE WHEN tapr_id IS NULL THEN -1 ELSE tapr_id END) AS tapr_id,
                                (CASE WHEN tapr_nome IS NULL THEN '[Nenhuma]' ELSE tapr_nome END) AS tapr_nome
                                FROM pedido_item
                                left join produto ON (prod_id = peit_prod_id)
                                left join tabela_preco ON (tapr_id = prod_tapr_id)
                                WHERE peit_pedi_id = @pedi_id";
                        Dados.AddParameter("@pedi_id", PedidoID);

                        retorno = await Dados.GetDataTable();
                    }
                    else
                    {
                        Dados.Sql = @"SELECT * FROM
                                (
                                    SELECT (CASE WHEN cxfo_tapr_id IS NULL THEN -1 ELSE cxfo_tapr_id END) AS tapr_id,
                                    (CASE WHEN tapr_nome IS NULL THEN '[Nenhuma]' ELSE tapr_nome END) AS tapr_nome
                                    FROM cliente_x_fornecedor
                                    LEFT JOIN tabela_preco ON (tapr_id = cxfo_tapr_id)
                                    WHERE cxfo_clie_id = @clie_id AND cxfo_forn_id = @forn_id
                                ) AS tabela_pedido
                                WHERE tabela_pedido.tapr_id IN 
                                (
                                    SELECT (CASE WHEN tapr_id IS NULL THEN -1 ELSE tapr_id END) AS tapr_id
                                    FROM pedido_item
                                    LEFT JOIN produto ON (prod_id = peit_prod_id)
                                    LEFT JOIN tabela_preco ON (tapr_id = prod_tapr_id)
                                    WHERE peit_pedi_id = @pedi_id
                                )";
                        Dados.AddParameter("@clie_id", ClienteID);
                        Dados.AddParameter("@forn_id", IndustriaID);
                        Dados.AddParameter("@pedi_id", PedidoID);

                        retorno = await Dados.GetDataTable();
                    }
                }
                else
                {
                    // The WHERE on peit_pedi_id drops products not in the order, so only rows for
                    // the order's items remain.
                    Dados.Sql = @"SELECT (CASE WHEN tapr_id IS NULL THEN -1 ELSE tapr_id END) AS tapr_id,
                            (CASE WHEN tapr_nome IS NULL THEN '[Nenhuma]' ELSE tapr_nome END) AS tapr_nome
                            FROM produto
                            LEFT JOIN pedido_item ON (peit_prod_id = prod_id)
                            LEFT JOIN tabela_preco ON (tapr_id = prod_tapr_id)
                            WHERE peit_pedi_id = @pedi_id";
                    Dados.AddParameter("@pedi_id", PedidoID);

                    retorno = await Dados.GetDataTable();
                }

                if (retorno.Rows.Count > 0)
                {
                    retorno.Columns.Add("tapr_id_base", typeof(string));
                    foreach (DataRow item in retorno.Rows)
                    {
                        item["tapr_id_base"] = item["tapr_id"].ToString();
                    }
                }

                return retorno;
            }
        }
        /// <summary>
        /// Wraps one id in an array so both overloads share the delete and cleanup below.
        /// </summary>
        public static async Task<bool> ExcluirItemPedidoAsync(int PedidoItemId)
        {
            return await ExcluirItemPedidoAsync(new int[] { PedidoItemId });
        }
        /// <summary>
        /// Deletes the given item ids. For each affected order left with no items, it clears
        /// pedi_forn_id. It returns true on success and false for an empty array or any exception,
        /// which is swallowed without logging. The ids are integers joined straight into the SQL
        /// text.
        /// </summary>
        public static async Task<bool> ExcluirItemPedidoAsync(int[] PedidoItemId)
        {
            using (Data Dados = new Data())
            {
                try
                {
                    if (PedidoItemId.Length > 0)
                    {
                        // Collects the affected orders before deleting, because afterwards the
                        // item rows that name them are gone. Example: items 5 and 6 in order 1 and
                        // item 9 in order 2 give orders 1 and 2.
                        Dados.Sql = @"SELECT DISTINCT(peit_pedi_id)
                            FROM pedido_item
                            WHERE peit_id IN (" + string.Join<int>(",", PedidoItemId) + ")";
                        DataTable Retorno = await Dados.GetDataTable();

                        int[] Pedidos = Retorno.AsEnumerable().Select(l => Convert.ToInt32(l["peit_pedi_id"])).ToArray();
                        var ItensParaExcluir = String.Join(",", PedidoItemId);
                        Dados.Sql = "DELETE FROM pedido_item WHERE peit_id IN (" + ItensParaExcluir + ")";
                        await Dados.ExecuteQuery();

                        foreach (var PedidoId in Pedidos)
                        {
                            // Counts through GetQtdeItensPedidoAsync, which opens its own Data
                            // instance rather than using Dados.
                            if ((await GetQtdeItensPedidoAsync(PedidoId)) == 0)
                            {
                                Dados.Sql = "UPDATE pedido SET pedi_forn_id=NULL WHERE pedi_id=@pedi_id";
                                Dados.AddParameter("@pedi_id", PedidoId);
                                await Dados.ExecuteQuery();
                            }
                        }

                        Dados.CommitTransaction();
                        return true;
                    }
                }
                catch
                {
                }

                // Reached for an empty id array or after any caught exception.
                return false;
            }
        }
        /// <summary>
        /// Counts every pedido_item row of the order, excluded ones included, through its own Data
        /// instance.
        /// </summary>
        public static async Task<int> GetQtdeItensPedidoAsync(int PedidoId)
        {
            using (Data Dados = new Data())
            {
                Dados.Sql = "SELECT COUNT(peit_pedi_id) FROM pedido_item WHERE peit_pedi_id=@pedi_id";
                Dados.AddParameter("@pedi_id", PedidoId);

                return await Dados.GetInteger();
            }
        }
    }
}
