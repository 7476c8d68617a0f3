/*
 * Splits an order's commission base into expected payments and inserts one pedido_faturamento row
 * per payment. Get reads the order's payment terms and commission settings, asks R128002 for the
 * base amount on the same IData, builds ParcelaComissao items by commission type, then writes them
 * in a loop. Any failure inside the task is logged and turned into false; true means every insert
 * ran.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using OblaTra.BusinessRules;
using OblaTra.Client;

namespace BrinoDor.RegrasNegocio
{
    public class R128001 : IBusinessRule<int, bool>
    {
        public bool Get(BusinessRuleUserSession userSession, IData data, int parameter)
        {
            // Grouping by the order and its joined settings gives one row per order; data_base is
            // the invoice date when set, otherwise the creation date, and copa_* come only from a
            // payment condition whose name matches pedi_condicao for the account joined through
            // pedi_forn_id.
            data.Sql = @"SELECT pedi_condicao, 
                        SUM(peit_qtde * peit_preco) AS valor,
                        (CASE WHEN pedi_data_fatura IS NULL THEN pedi_data_cadastro ELSE pedi_data_fatura END) AS data_base,
                        cont_comissao_pct_fatura, cont_comissao_tipo,
                        copa_parcelas, copa_intervalo_dias
                        FROM pedido
                        LEFT JOIN pedido_item ON peit_pedi_id=pedi_id
                        LEFT JOIN conta ON cont_id=pedi_forn_id
                        LEFT JOIN condicao_pagamento ON (copa_nome=pedi_condicao AND copa_cont_id = cont_id)
                        WHERE pedi_id = @pedi_id
                        GROUP BY pedi_id, pedi_condicao, data_base, cont_comissao_pct_fatura, cont_comissao_tipo,
                        copa_parcelas, copa_intervalo_dias";
            data.AddParameter("@pedi_id", parameter);
            var retorno = Task.Run(async () =>
            {
                // Read before R128002 runs, because that rule sets its own data.Sql on this same
                // IData.
                var InfoPedido = await data.GetDataRowAsync();
                var ListaParcelas = new List<ParcelaComissao>();
                DateTime DataBase = DateTime.Now.Date;

                try
                {
                    if (InfoPedido != null)
                    {
                        // Convert.ToDateTime throws if data_base is null, which also ends in
                        // false.
                        DataBase = Convert.ToDateTime(InfoPedido["data_base"]);                        

                        R128002 regraBaseCalculo = new R128002();
                        // A null base from R128002, such as for an unlisted base type, becomes 0.
                        decimal ValorBase = regraBaseCalculo.Get(userSession, data, parameter).GetValueOrDefault();

                        // A null column reads as an empty string here, since DBNull converts to
                        // "".
                        string CondicaoPagamento = InfoPedido["pedi_condicao"].ToString();
                        string TipoComissao = InfoPedido["cont_comissao_tipo"].ToString();

                        //Calcula as parcelas a serem inseridas
                        if (string.IsNullOrEmpty(CondicaoPagamento))
                        {                            
                            // Without a payment condition the full base becomes one row dated at
                            // data_base, whatever the commission type.
                            ListaParcelas.Add(new ParcelaComissao()
                            {
                                DataReferencia = DataBase,
                                DataPrevista = DataBase,
                                ValorPrevisto = ValorBase
                            });
                        }
                        else
                        {                            
                            // The type match is exact and case-sensitive; any other text, empty
                            // included, falls to the single invoice-commission row below.
                            if (TipoComissao.Equals("Liquidez"))
                            {                                
                                // Convert.ToInt32 throws on a null column, e.g. when no payment
                                // condition matched, and the catch then returns false before any
                                // insert.
                                int QtdeParcelas = Convert.ToInt32(InfoPedido["copa_parcelas"]);
                                int IntervaloDias = Convert.ToInt32(InfoPedido["copa_intervalo_dias"]);
                                // Zero payments throws DivideByZeroException here, which is also
                                // caught.
                                decimal ValorParcela = ValorBase / QtdeParcelas;
                                DateTime DataPrevistaCalculada = DataBase;

                                // The first payment falls one interval after data_base: 900 over 3
                                // payments every 30 days gives 300 at +30, +60 and +90 days.
                                for (int i = 1; i <= QtdeParcelas; i++)
                                {
                                    DataPrevistaCalculada = DataPrevistaCalculada.AddDays(IntervaloDias);
                                    ListaParcelas.Add(new ParcelaComissao()
                                    {
                                        DataReferencia = DataBase,
                                        DataPrevista = DataPrevistaCalculada,
                                        ValorPrevisto = ValorParcela
                                    });
                                }
                            }
                            else if (TipoComissao.Equals("Misto"))
                            {                                
                                int QtdeParcelas = Convert.ToInt32(InfoPedido["copa_parcelas"]);
                                int IntervaloDias = Convert.ToInt32(InfoPedido["copa_intervalo_dias"]);

                                decimal PctFatura = Convert.ToDecimal(InfoPedido["cont_comissao_pct_fatura"]);

                                // Example: base 1000 with 30 percent gives a first payment of 300,
                                // dated at data_base and flagged as invoiced.
                                decimal ValorPrimeiraParcela = ValorBase * (PctFatura / 100);

                                ListaParcelas.Add(new ParcelaComissao()
                                {
                                    DataReferencia = DataBase,
                                    DataPrevista = DataBase,
                                    Faturado = true,
                                    ValorPrevisto = ValorPrimeiraParcela
                                });

                                // The rest is spread evenly: with 2 payments every 30 days, 700
                                // becomes 350 at +30 days and 350 at +60 days.
                                decimal ValorParcela = (ValorBase - ValorPrimeiraParcela) / QtdeParcelas;

                                DateTime DataPrevistaCalculada = DataBase;

                                for (int i = 1; i <= QtdeParcelas; i++)
                                {
                                    DataPrevistaCalculada = DataPrevistaCalculada.AddDays(IntervaloDias);
                                    ListaParcelas.Add(new ParcelaComissao()
                                    {
                                        DataReferencia = DataBase,
                                        DataPrevista = DataPrevistaCalculada,
                                        ValorPrevisto = ValorParcela
                                    });
                                }
                            }
                            else
                            {
                                // Commissão de Fatura
                                ListaParcelas.Add(new ParcelaComissao()
                                {
                                    DataReferencia = DataBase,
                                    DataPrevista = DataBase,
                                    ValorPrevisto = ValorBase
                                });
                            }
                        }
                    }
                    else
                    {
                        //Caso não tenha nota calculada no pedido, calcular a comissão como se estivesse sido faturado hoje. Se já tiver calculada, ignora para não duplicar.

                        data.Sql = "SELECT COUNT(pefa_id) FROM pedido_faturamento WHERE pefa_pedi_id = @pefa_pedi_id";
                        data.AddParameter("@pefa_pedi_id", parameter);

                        var QtdeFaturaPedido = await data.GetIntegerAsync();

                        // Only a count of exactly 0 adds the zero-valued row dated now; a null
                        // count adds nothing.
                        if (QtdeFaturaPedido == 0)
                        {
                            ListaParcelas.Add(new ParcelaComissao()
                            {
                                DataReferencia = DateTime.Now,
                                DataPrevista = DateTime.Now,
                                ValorPrevisto = 0
                            });
                        }                        
                    }

                    // Each item becomes one row with pefa_valor and pefa_saldo both set to the
                    // expected value, received amount 0 and status NC; DataPrevista is stored
                    // without its time and DataReferencia goes in as pefa_data_agrupamento. An
                    // empty list writes nothing and still returns true.
                    foreach (ParcelaComissao parcela in ListaParcelas)
                    {
                        //USA A HORA, MINUTO ATUAL E DATA ORIGINAL DO INFO FATURA
                        DataBase = new DateTime(DataBase.Year, DataBase.Month, DataBase.Day, DateTime.Now.Hour, DateTime.Now.Minute, 0);

                        data.Sql = @"INSERT INTO pedido_faturamento (pefa_pedi_id, pefa_data, pefa_faturado, pefa_valor, pefa_valor_recebido, pefa_saldo, pefa_status, pefa_data_agrupamento)
                            VALUES (@pefa_pedi_id, @pefa_data, @pefa_faturado, @pefa_valor, 0, @pefa_saldo, @pefa_status, @pefa_data_agrupamento)";
                        data.AddParameter("@pefa_pedi_id", parameter);
                        data.AddParameter("@pefa_data", parcela.DataPrevista.Date);
                        data.AddParameter("@pefa_faturado", parcela.Faturado);
                        data.AddParameter("@pefa_valor", parcela.ValorPrevisto);
                        data.AddParameter("@pefa_saldo", parcela.ValorPrevisto);
                        data.AddParameter("@pefa_status", "NC");
                        data.AddParameter("@pefa_data_agrupamento", parcela.DataReferencia);
                        await data.ExecuteQueryAsync();
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    // Exceptions from the read, the base rule or any insert end here; rows
                    // inserted before a failing one are not removed by this code.
                    Log.Write(ex);
                    return false;
                }
            }).ConfigureAwait(true).GetAwaiter().GetResult();

            return retorno;
        }

        /// <summary>
        /// One expected payment; Faturado is true only for the up-front part of a mixed commission.
        /// </summary>
        private class ParcelaComissao
        {
            public DateTime DataReferencia { get; set; }
            public DateTime DataPrevista { get; set; }
            public decimal ValorPrevisto { get; set; }
            public bool Faturado { get; set; } = false;
        }
    }
}
