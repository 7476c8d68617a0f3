/*
 * Reads and updates orders and their items in an SQLite database. Each method opens its own Data
 * in a using block, sets Sql, binds the id as @pedi_id and awaits one Get or Execute call. Some
 * methods take the order id as an argument, while the two total methods read this instance's
 * Pedi_id, so it must be set before they are called. CarreagarPedido loads computed item columns
 * and passes them to ObtemLinhaItem, which copies them into the string properties as pt-BR text.
 * BuscaContato and CarreagarPedido are async void, so callers cannot await them or catch their
 * exceptions.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using DraroVio.Dados.SQLite;
using IxlaVo.Modulo.Visualizacoes;
using IxlaVo.Util;

namespace IxlaVo.Classes
{
/// <summary>
/// An instance holds one order's identifiers and, after CarreagarPedido has finished, the display
/// values of one item row.
/// </summary>
public class Pedido

{
        
        public int Pedi_id { get; set; }
        /// <summary>
        /// Matches pedido_status.pest_id and is written to pedi_pest_id by Atualizar.
        /// </summary>
        public int? Pedi_pest_id { get; set; }
        public string Numero { get; set; }
        public string Status { get; set; }
        public string DataEmissao { get; set; }
        public string CnpjIndustria { get; set; }
        public string CodRastreio { get; set; }
        public string DataFatura { get; set; }
        public string DataValidade { get; set; }
        public string PrevisaoEntrega { get; set; }
        public string CondiPag { get; set; }
        public string TipoFrete { get; set; }
        public string Nota { get; set; }
        public string OrdemCompra { get; set; }
        public string NoIndustria { get; set; }
        public string Talao { get; set; }
        public string EndEntrega { get; set; }
        public string EndCobranca { get; set; }
        /// <summary>
        /// ObtemLinhaItem sets the properties from here through TotalImposto, except PediTipo.
        /// Numeric ones hold pt-BR text such as 1.234,50, not numbers.
        /// </summary>
        public string Produto_codigo { get; set; }
        public string Produto_descricao { get; set; }
        public string ProdutoCodigoBarras { get; set; }
        public string Medida { get; set; }
        public string NomeFantasia { get; set; }
        public string PediTipo { get; internal set; }
        public string ProdutoCodigoOriginal { get; set; }
        public string PedidoCor { get; set; }
        public string PedidoEmbalagem { get; set; }
        public string ProdutoNcm { get; set; }
        public string ProdModelo { get; set; }
        public string PrecoDolar { get; set; }
        public string PrecoValor { get; set; }
        public string PrecoImposto { get; set; }
        public string PrecoTabela { get; set; }
        public string Ipi { get; set; }
        public string IpiReais { get; set; }
        public string St { get; set; }
        public string StReais { get; set; }
        public string Peso { get; set; }
        public string DescontoAplicado { get; set; }
        public string Desconto { get; set; }
        public string Total { get; set; }
        public string TotalImposto { get; set; }
        /// <summary>
        /// Comprador, Vendedor, Observacao and InfoDescarga are never assigned by any method in
        /// this class.
        /// </summary>
        public string Comprador { get; set; }
        public string Vendedor { get; set; }
        public string Observacao { get; set; }
        public string InfoDescarga { get; set; }

        /// <summary>
        /// Atualiza o status do pedido
        /// </summary>
        /// <param name="Pedi"></param>
        /// <returns></returns>
        public async Task<Boolean> Atualizar (Pedido Pedi)
        {
            // Uses the argument's ids, not this instance's. A null Pedi_pest_id is not equal to 0,
            // so it passes this check. If either id is 0, the method returns false without
            // touching the database.
            if (Pedi.Pedi_pest_id != 0 && Pedi.Pedi_id != 0)
            {
                using (Data data = new Data())
                {
                    // Changes only the status column of the single row matched by pedi_id.
                    data.Sql = @"UPDATE pedido SET pedi_pest_id=@pedi_pest_id WHERE pedi_id=@pedi_id ";

                    data.AddParameter("@pedi_pest_id", Pedi.Pedi_pest_id);
                    data.AddParameter("@pedi_id", Pedi.Pedi_id);


                    return await data.ExecuteQuery();

                }
            }

            return false;
        }


        /// <summary>
        /// Looks up the order account's collaborators that are typed CONTATO, not deleted and
        /// flagged as buyer. The first row is awaited but not stored on the instance.
        /// </summary>
        public async void BuscaContato(int PediId)
        {

            using (Data dados = new Data())
            {

                // The order is reached through its account (pedi_cont_id). The LEFT JOIN on conta
                // still behaves as an inner match because of the following INNER JOIN and the
                // WHERE filter.
                var sql = "SELECT cola_nome  , cola_id" +
                " FROM colaborador LEFT JOIN conta ON(cont_id= cola_cont_id)" +
                " INNER JOIN pedido on(cont_id = pedi_cont_id) " +
                " WHERE cola_tipo = 'CONTATO' AND colaborador.excluido = 0 AND cola_comprador = 1 AND pedi_id = @pedi_id; ";

                dados.Sql = sql;
                dados.AddParameter("@pedi_id", PediId);

                var retorno = await dados.GetFirstRow();
            }

        }

        /// <summary>
        /// Loads every non-deleted item of order PediId, ordered by peit_id, with computed tax and
        /// dollar columns, then copies them into this instance through ObtemLinhaItem.
        /// </summary>
        public async void CarreagarPedido(int PediId)
        {
            DataTable Dados = null;
            using (Data dados = new Data())
            {
                // The outer select builds on the inner columns. peit_preco_st is preco×st/100,
                // peit_st_reais adds the price, and peit_preco_bruto1 is (ipi2+preco)×(1+st/100).
                // Example with preco 100.0, peit_ipi2 10 and peit_st2 5: st 5, st_reais 105,
                // bruto1 110+5.5 = 115.5. The _dolar columns do the same from peit_preco_dolar,
                // but take IPI from peit_ipi_pct/100.0. peit_valor_desconto is the product's list
                // price minus the item price.
                var sql = @" SELECT *, peit_ipi2 AS peit_preco_ipi, 
                    (peit_preco * peit_st2/100) AS peit_preco_st,((peit_preco * peit_st2/100)+peit_preco) AS peit_st_reais,
                    (prod_preco - peit_preco) AS peit_valor_desconto,
                    ((peit_ipi2 + peit_preco) * peit_st2/100) AS peit_preco_st1, 
                    ((peit_ipi2 + peit_preco) + (peit_preco * peit_st2/100) ) AS peit_preco_bruto,  
                    ((peit_ipi2 + peit_preco) + ((peit_ipi2 + peit_preco) * peit_st2/100) ) AS peit_preco_bruto1,
                    (peit_preco_dolar * peit_st2/100) AS peit_preco_st_dolar, 
                    (((peit_preco_dolar * peit_ipi_pct/100.0) + peit_preco_dolar) * peit_st2/100) AS peit_preco_st1_dolar, 
                    (((peit_preco_dolar * peit_ipi_pct/100.0) + peit_preco_dolar) + (peit_preco_dolar * peit_st2/100) ) AS peit_preco_bruto_dolar,  
                    (((peit_preco_dolar * peit_ipi_pct/100.0) + peit_preco_dolar) + (((peit_preco_dolar * peit_ipi_pct/100.0) + peit_preco_dolar) * peit_st2/100) ) AS peit_preco_bruto1_dolar 
                    FROM (
                        SELECT 
                            prod_codigo, prod_preco, prod_descricao, prod_cod_barras, prod_marca, prod_codigo_original, peit_peso, peit_peso_liquido, prod_tapr_id, prod_ncm, prod_modelo,
                            peit_id, peit_preco, peit_obs, peit_altura, peit_largura, peit_comprimento, peit_cor, peit_embalagem, peit_qtde, peit_desconto,
                            tapr_nome, cont_id, cont_nome_fantasia, cont_inscricao_estadual, prfo_url,
                            (CASE WHEN peit_preco_real IS NULL THEN peit_preco ELSE peit_preco_real END) AS peit_preco_real,
                            (CASE WHEN peit_ipi IS NULL THEN (CASE WHEN peit_ipi_reais IS NULL THEN 0 ELSE peit_ipi_reais END) ELSE peit_preco * (peit_ipi/100) END) AS peit_ipi2,
                            (CASE WHEN peit_ipi IS NULL THEN 0 ELSE peit_ipi END) AS peit_ipi_pct,
                            (CASE WHEN peit_st IS NULL THEN '0' ELSE peit_st END) AS peit_st2,
                            (peit_altura * peit_largura * peit_comprimento) AS peit_volume,
                            (peit_largura || 'x' || peit_comprimento || 'x' || peit_altura) AS medida,
                            (peit_preco / (SELECT CASE WHEN pedi_dolar=0 THEN 1 ELSE pedi_dolar END FROM pedido WHERE pedi_id=@pedi_id)) AS peit_preco_dolar
                            FROM pedido_item                        
                            LEFT JOIN pedido ON (pedi_id=peit_pedi_id)
                            INNER JOIN produto ON (peit_prod_id=prod_id) 
                            INNER JOIN conta AS f ON (f.cont_id=prod_cont_id)
                            LEFT JOIN tabela_preco ON (prod_tapr_id=tapr_id)
                            LEFT JOIN (SELECT prfo_prod_id, min(prfo_url) prfo_url FROM produto_foto WHERE excluido=0 GROUP BY prfo_prod_id) AS ft ON (prfo_prod_id=peit_prod_id) 
                            WHERE pedi_id=@pedi_id AND pedido_item.excluido=0 ORDER BY peit_id ) AS A ";





                // The inner select sets the defaults. IPI value is preco×peit_ipi/100 when a
                // percentage exists, otherwise peit_ipi_reais or 0. A missing ST becomes '0', and
                // a missing real price falls back to peit_preco. The dollar price divides by
                // pedi_dolar, with 0 treated as 1, so price 50 with rate 0 stays 50. The first
                // photo URL by min() is joined per product.
                dados.Sql = sql;
                dados.AddParameter("@pedi_id", PediId);



                Dados = await dados.GetDataTable();

                // Must run after GetDataTable has filled Dados. Every computed column it reads
                // comes from the select above, so the column aliases must stay in step.
                ObtemLinhaItem(Dados);

                int Count = Dados.AsEnumerable().Count();
            }

        }

        /// <summary>
        /// Returns the order's status id, or 0 when no row comes back. The INNER JOIN also yields 0
        /// when pedi_pest_id does not match any pedido_status row.
        /// </summary>
        public async Task<int> BuscarStatus(int Pedi_id)
        {

            using (Data dados = new Data())
            {

                var sql = "SELECT pest_id  FROM pedido as p INNER JOIN pedido_status as ps on (ps.pest_id = p.pedi_pest_id) WHERE p.pedi_id = @pedi_id ";
                dados.Sql = sql;
                dados.AddParameter("@pedi_id", Pedi_id);

                var Retorno = await dados.GetFirstRow();

                if (Retorno != null)
                {
                    // The value goes through Convert.ToInt16, so it must lie within -32768..32767
                    // or the conversion throws OverflowException.
                    return Convert.ToInt16(Retorno["pest_id"]);
                }
                else
                {
                    return 0;
                }

            }

        }
        /// <summary>
        /// Returns the highest pedi_id currently stored, not a reserved next id. A concurrent
        /// insert can change it right after the read.
        /// </summary>
        public async Task<int> BuscarUltimoPedidoID()
        {

            using (Data dados = new Data())
            {

                var sql = "SELECT MAX(pedi_id) as pedi_id  FROM pedido ";
                dados.Sql = sql;

                var Retorno = await dados.GetFirstRow();

                if (Retorno != null)
                {
                    return Convert.ToInt32(Retorno["pedi_id"]);
                }
                else
                {
                    return 0;
                }

            }
        }

        /// <summary>
        /// Each row overwrites the same properties, so after the loop they hold the last row by
        /// peit_id. An empty table leaves them unchanged.
        /// </summary>
        private void ObtemLinhaItem(DataTable item)
        {
            foreach (var row in item.AsEnumerable())
            {
                Produto_codigo = row["prod_codigo"].ToString();
                Produto_descricao = row["prod_descricao"].ToString();
                ProdutoCodigoBarras = row["prod_cod_barras"].ToString();
                Medida = row["medida"].ToString();
                NomeFantasia = row["cont_nome_fantasia"].ToString();
                ProdutoCodigoOriginal = row["prod_codigo_original"].ToString();
                PedidoCor = row["peit_cor"].ToString();
                PedidoEmbalagem = row["peit_embalagem"].ToString();
                ProdutoNcm = row["prod_ncm"].ToString();
                ProdModelo = row["prod_modelo"].ToString();
                // Qtd and CusMoed are built from the row but not stored on the instance.
                var Qtd = new MyLabel(false) { Valor = row["peit_qtde"].ToString() };
                var CusMoed = new MyLabel(false);
                // PrecoDolar is peit_preco_dolar alone. Example: preco 50 and rate 5 give 10,00.
                PrecoDolar = Convert.ToDecimal(row["peit_preco_dolar"]).ToString("N2", CultureInfo.CreateSpecificCulture("pt-BR"));
                // Every Convert.ToDecimal here throws on a DBNull column. The SQL defaults keep
                // IPI and ST non-null, but peit_preco itself has no default.
                PrecoValor = Convert.ToDecimal(row["peit_preco"]).ToString("N2", CultureInfo.CreateSpecificCulture("pt-BR"));
                PrecoImposto = Convert.ToDecimal(row["peit_preco_bruto1"]).ToString("N2", CultureInfo.CreateSpecificCulture("pt-BR"));
                PrecoTabela = Convert.ToDecimal(row["peit_preco_real"]).ToString("N2", CultureInfo.CreateSpecificCulture("pt-BR"));
                Ipi = Convert.ToDecimal(row["peit_ipi_pct"]).ToString("N2", CultureInfo.CreateSpecificCulture("pt-BR"));
                IpiReais = Convert.ToDecimal(row["peit_ipi2"]).ToString("N2", CultureInfo.CreateSpecificCulture("pt-BR"));
                St = Convert.ToDecimal(row["peit_preco_st"]).ToString("N2", CultureInfo.CreateSpecificCulture("pt-BR"));
                StReais = Convert.ToDecimal(row["peit_st_reais"]).ToString("N2", CultureInfo.CreateSpecificCulture("pt-BR"));

                // Peso, DescontoAplicado and Desconto keep the raw ToString() of the column,
                // without pt-BR formatting.
                Peso = row["peit_peso"].ToString();
                DescontoAplicado = row["peit_desconto"].ToString();
                Desconto = row["peit_valor_desconto"].ToString();
                // Parses back the price strings assigned just above, multiplies them by peit_qtde
                // and formats the product with two decimals in pt-BR.
                Total = (Convert.ToDecimal(PrecoValor) * Convert.ToDecimal(row["peit_qtde"])).ToString("N2", CultureInfo.CreateSpecificCulture("pt-BR"));
                TotalImposto = (Convert.ToDecimal(PrecoImposto) * Convert.ToDecimal(row["peit_qtde"])).ToString("N2", CultureInfo.CreateSpecificCulture("pt-BR"));
            }
        }


        /// <summary>
        /// Retorna o valor total do pedido (Preco * Quantidade) - Somatório de todos os itens do pedido
        /// </summary>
        /// <returns></returns>
        public async Task<decimal> ObtemValorPedido()
        {
            try
            {
                using (Data dados = new Data())
                {

                    // printf rounds to the largest cont_casas_decimais among the accounts of the
                    // order's products, or 2 if none. The '.' is then replaced by ','. Example:
                    // 1234.5 with 2 decimals gives 1234.50 and then 1234,50. With no items, or a
                    // null acrescimo or desconto, the whole expression is null and becomes 0.
                    dados.Sql = @"SELECT
                                REPLACE(printf('%.'||(CASE WHEN MAX(industria.indu_casas_decimais) is null THEN 2 ELSE MAX(industria.indu_casas_decimais) END)||'f',(CASE WHEN SUM(pedi_total_produtos_sem_imposto + pedi_acrescimo - pedi_desconto) is null THEN 0 ELSE pedi_total_produtos_sem_imposto + pedi_acrescimo - pedi_desconto END)),'.',',') as pedi_valor
                                FROM pedido
                                    LEFT JOIN(
                                        SELECT
                                        peit_pedi_id,
                                        sum(peit_qtde* peit_preco) as pedi_total_produtos_sem_imposto
                                        FROM pedido_item
                                        WHERE excluido = 0
                                        GROUP BY peit_pedi_id
                                    ) AS 'pedido_item' ON(peit_pedi_id = pedi_id)
                                    LEFT JOIN(
                                        SELECT MAX(cont_casas_decimais) as indu_casas_decimais, pedido_item.peit_pedi_id as peit_pedi_id_2
                                        FROM conta
                                        LEFT JOIN produto ON (prod_cont_id=cont_id)
                                        LEFT JOIN pedido_item ON (peit_prod_id=prod_id)
                                        GROUP BY peit_pedi_id_2
                                    ) AS 'industria' ON (peit_pedi_id_2 = pedi_id)
                                WHERE pedi_id=@pedi_id";
                    dados.AddParameter("@pedi_id", Pedi_id);



                    // GetDecimal receives the comma-decimal text produced by the REPLACE, not a
                    // numeric column.
                    return await dados.GetDecimal();
                }
            }
            catch (Exception)
            {
                return 0;
            }

        }


        /// <summary>
        /// Retorna o valor total do pedido (Preco * Quantidade) - Somatório de todos os itens do pedido
        /// </summary>
        /// <returns></returns>
        public async Task<decimal> ObtemValorPedidoComImposto()
        {
            try
            {

                using (Data Dados = new Data())
                {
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
                    Dados.AddParameter("@pedi_id", Pedi_id);
                    // The decimal count is read first because every line total below is rounded
                    // with it. Math.Round accepts only 0..28 decimals and throws outside that
                    // range.
                    var CasasDecimais= await Dados.GetInteger();


                    // Reuses the same Data instance, replacing Sql and adding @pedi_id again
                    // before the second query.
                    Dados.Sql = @"SELECT peit_preco,peit_st,peit_ipi,peit_qtde FROM pedido_item WHERE peit_pedi_id=@pedi_id AND excluido=0";
                    Dados.AddParameter("@pedi_id", Pedi_id);
                    var Item = await Dados.GetDataTable();

                    decimal TotalGeral = 0;

                    // An order with no non-deleted items leaves TotalGeral at 0.
                    foreach (var itenz in Item.AsEnumerable())
                    {
                        // Each line is rounded before summing. Math.Round on decimal rounds to
                        // even by default, so 3 × 10.335 = 31.005 becomes 31.00. The total can
                        // therefore differ from rounding the unrounded sum.
                        TotalGeral += Math.Round(PedidoUtil.CalcularPrecoUnitarioComImpostos(itenz) * Convert.ToDecimal(itenz["peit_qtde"]),CasasDecimais);
                    }

                    return TotalGeral;


                }
            }
            catch (Exception)
            {
                return 0;
            }

        }
    }
}
