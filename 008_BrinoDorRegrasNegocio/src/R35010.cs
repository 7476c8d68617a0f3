/*
 * Loads one customer account's status, Suframa code, private and order notes, billing and delivery
 * addresses, linked seller, carrier and buyer ids, and active payment conditions. Five queries run
 * in turn on the same IData, each setting Sql and its parameter just before its Get call. All five
 * run before the account row is checked. A missing account throws BusinessRuleException R35010;
 * otherwise the row and the payment table are mapped into R35010Retorno.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using OblaTra.BusinessRules;
using OblaTra.Client;
using System.Collections.Generic;

namespace BrinoDor.RegrasNegocio
{
    /// <summary>
    /// Text fields come from ToString, so a DBNull column arrives as an empty string, not null.
    /// CondicaoPagamentos is null rather than an empty list when there are no conditions.
    /// </summary>
    public class R35010Retorno
    {
        public string Status { get; set; }
        public string Suframa { get; set; }
        public int? IDVendedor { get; set; }
        public string ObsPrivada { get; set; }
        public string ObsParaPedido { get; set; }
        public string EnderecoCobranca { get; set; }
        public string EnderecoEntrega { get; set; }
        public int? IDComprador { get; set; }
        public int? IDTransportadora { get; set; }
        public List<CondicaoPagamento> CondicaoPagamentos { get; set; }
    }

    /// <summary>
    /// One payment-condition row. R35010 reads DBNull installments as 1 and the other numeric
    /// columns as 0.
    /// </summary>
    public class CondicaoPagamento
    {
        public int ID { get; set; }
        public string Nome { get; set; }
        public decimal Desconto { get; set; }
        public int QtdeParcelas { get; set; }
        public int IntervaloDias { get; set; }
        public decimal PedidoMinimo { get; set; }
        public decimal ParcelaMinima { get; set; }
    }

    public class R35010 : IBusinessRule<int, R35010Retorno>
    {
        /// <summary>
        /// The parameter is the account id. It is used as cont_id and as the key in every link
        /// table.
        /// </summary>
        public R35010Retorno Get(BusinessRuleUserSession userSession, IData data, int parameter)
        {
            data.Sql = @"SELECT cont_status, cont_suframa, cont_observacao_privada, cont_observacao_pedido, cont_endereco_entrega, cont_endereco_cobranca
                        FROM conta as c
                        WHERE cont_id=@cont_id";
            data.AddParameter("@cont_id", parameter);

            R35010Retorno retorno = new R35010Retorno();

            return Task.Run(async () =>
            {
                var rowCliente = await data.GetDataRowAsync();

                // MAX keeps the highest seller id when several are linked. The aggregate always
                // returns one row, which holds NULL when there is no link.
                data.Sql = "SELECT MAX(cxpr_cola_id) AS cxpr_cola_id FROM cliente_x_preposto WHERE cxpr_cont_id=@cxpr_cont_id";
                data.AddParameter("@cxpr_cont_id", parameter);
                retorno.IDVendedor = await data.GetIntegerAsync();

                // The carrier link is keyed by cxtr_clie_id but receives the same account id.
                data.Sql = "SELECT MAX(cxtr_tran_id) AS cxtr_tran_id FROM cliente_x_transportadora WHERE cxtr_clie_id=@cxtr_clie_id";
                data.AddParameter("@cxtr_clie_id", parameter);
                retorno.IDTransportadora = await data.GetIntegerAsync();

                // Only non-deleted contacts flagged as buyer count, and the highest cola_id wins.
                data.Sql = "SELECT MAX(cola_id) AS cola_id FROM colaborador WHERE cola_cont_id=@cola_cont_id AND cola_comprador=1 AND excluido=0";
                data.AddParameter("@cola_cont_id", parameter);
                retorno.IDComprador = await data.GetIntegerAsync();

                // Deleted conditions are filtered out. No ORDER BY is given, so list order follows
                // the database.
                data.Sql = @"SELECT copa_id, copa_nome, copa_parcelas, copa_intervalo_dias, copa_desconto, copa_pedido_minimo, copa_parcela_minima
                            FROM condicao_pagamento
                            WHERE copa_cont_id=@copa_cont_id AND excluido=0";
                data.AddParameter("@copa_cont_id", parameter);
                var tabelaCondicaoPagamento = await data.GetDataTableAsync();

                // Checked only after every query has run, so a missing account still costs the
                // four other queries.
                if (rowCliente != null)
                {
                    retorno.Status = rowCliente["cont_status"].ToString();
                    retorno.Suframa = rowCliente["cont_suframa"].ToString();
                    retorno.ObsPrivada = rowCliente["cont_observacao_privada"].ToString();
                    retorno.ObsParaPedido = rowCliente["cont_observacao_pedido"].ToString();
                    retorno.EnderecoCobranca = rowCliente["cont_endereco_cobranca"].ToString();
                    retorno.EnderecoEntrega = rowCliente["cont_endereco_entrega"].ToString();

                    List<CondicaoPagamento> ListaCondicaoPagamento = new List<CondicaoPagamento>();

                    foreach (DataRow rowCondicaoPagamento in tabelaCondicaoPagamento.Rows)
                    {
                        var copa = new CondicaoPagamento();
                        copa.ID = Convert.ToInt32(rowCondicaoPagamento["copa_id"]);
                        copa.Nome = rowCondicaoPagamento["copa_nome"].ToString();
                        // A null installment count becomes 1, a single payment. Interval, discount
                        // and both minimums become 0.
                        copa.QtdeParcelas = (rowCondicaoPagamento["copa_parcelas"] == DBNull.Value ? 1 : Convert.ToInt32(rowCondicaoPagamento["copa_parcelas"]));
                        copa.IntervaloDias = (rowCondicaoPagamento["copa_intervalo_dias"] == DBNull.Value ? 0 : Convert.ToInt32(rowCondicaoPagamento["copa_intervalo_dias"]));
                        copa.Desconto = (rowCondicaoPagamento["copa_desconto"] == DBNull.Value ? 0 : Convert.ToDecimal(rowCondicaoPagamento["copa_desconto"]));
                        copa.PedidoMinimo = (rowCondicaoPagamento["copa_pedido_minimo"] == DBNull.Value ? 0 : Convert.ToDecimal(rowCondicaoPagamento["copa_pedido_minimo"]));
                        copa.ParcelaMinima = (rowCondicaoPagamento["copa_parcela_minima"] == DBNull.Value ? 0 : Convert.ToDecimal(rowCondicaoPagamento["copa_parcela_minima"]));
                        ListaCondicaoPagamento.Add(copa);
                    }
                    // An empty list is returned as null, so callers must handle a null
                    // CondicaoPagamentos.
                    retorno.CondicaoPagamentos = ListaCondicaoPagamento.Count > 0 ? ListaCondicaoPagamento : null;
                    return retorno;
                }
                else
                {
                    throw new BusinessRuleException { Code = "R35010", UserMessage = "O cliente não foi encontrado." };
                }
            }).ConfigureAwait(true).GetAwaiter().GetResult();
        }
    }
}
