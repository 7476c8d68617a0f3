/*
 * Loads price figures for one order from the local SQLite database into the string properties of a
 * Preco instance. PopularMetaAnualVendedor runs one query that joins pedido_item with pedido,
 * produto, conta, tabela_preco and the first photo of each product. It then copies four computed
 * columns from the first row. When no row is found it returns false and leaves the properties
 * unchanged.
 */
using Xamarin.Forms;
using System;
using System.Threading.Tasks;
using DraroVio.Dados.SQLite;
using DraroVio;

namespace IxlaVo.Classes
{
    public class Preco
    {
        public string precoReal { get; set; }
        public string DescontoEncadeado { get; set; }
        public string ValorDesconto { get; set; }
        public string ValorFrete { get; set; }
        public string Valor { get; set; }
        public string ValorImposto { get; set; }

        public async Task<bool> PopularMetaAnualVendedor(int Pedi_id)
        {
           
            using (Data data = new Data())
            {
                // The inner query turns peit_ipi into an amount (peit_preco * peit_ipi / 100,
                // otherwise peit_ipi_reais, otherwise 0) and defaults peit_st to 0; the outer
                // query builds totals from these. Example: peit_preco 100, peit_ipi 10 and peit_st
                // 5 give peit_ipi2 10 and peit_preco_bruto1 = 110 + 110 * 5 / 100 = 115.5.
                data.Sql =
               $@"
SELECT *, peit_ipi2 AS peit_preco_ipi, (peit_preco * peit_st2 / 100) AS peit_preco_st,
((peit_preco * peit_st2 / 100) + peit_preco) AS peit_st_reais, 
 (prod_preco - peit_preco) AS peit_valor_desconto, 
((peit_ipi2 + peit_preco) * peit_st2 / 100) AS peit_preco_st1, 
 ((peit_ipi2 + peit_preco) + (peit_preco * peit_st2 / 100) ) AS peit_preco_bruto,
((peit_ipi2 + peit_preco) + ((peit_ipi2 + peit_preco) * peit_st2 / 100) ) AS peit_preco_bruto1 

 FROM(
 SELECT 
 prod_preco, peit_preco, peit_qtde, peit_desconto, 
 tapr_nome, cont_id, cont_nome_fantasia, cont_inscricao_estadual, prfo_url, pedi_id as pedi_id_1, pedi_status,
 pedi_frete, pedi_data_cadastro,pedi_frete_valor, f.cont_nome_fantasia as forn_nome, 
 (CASE WHEN peit_ipi IS NULL THEN(CASE WHEN peit_ipi_reais IS NULL THEN 0 ELSE peit_ipi_reais END)
 ELSE peit_preco * (peit_ipi / 100) END) AS peit_ipi2,
 
 (CASE WHEN peit_ipi IS NULL THEN 0 ELSE peit_ipi END) AS peit_ipi_pct, 
 (CASE WHEN peit_st IS NULL THEN '0' ELSE peit_st END) AS peit_st2
 
 FROM pedido_item 
 LEFT JOIN pedido ON(pedi_id= peit_pedi_id) 
 INNER JOIN produto ON(peit_prod_id= prod_id) 
 INNER JOIN conta AS f ON(f.cont_id= prod_cont_id) 
 LEFT JOIN tabela_preco ON(prod_tapr_id= tapr_id) 
 LEFT JOIN(SELECT prfo_prod_id,
 min(prfo_url) prfo_url FROM produto_foto WHERE excluido = 0 GROUP BY prfo_prod_id) AS ft ON(prfo_prod_id = peit_prod_id) 
 WHERE pedi_id = @pedi_id 
 AND pedido_item.excluido = 0
 ORDER BY pedi_id) AS A ";

                data.AddParameter("@pedi_id", Pedi_id);
                // Only the first row is read, so for an order with several items the figures come
                // from a single item.
                var dt = await data.GetFirstRow();

                    if (dt != null)
                    {

                        ValorDesconto = dt["peit_valor_desconto"].ToString();
                        ValorFrete = dt["pedi_frete_valor"].ToString();
                        Valor = dt["peit_preco"].ToString();

                        ValorImposto = dt["peit_preco_bruto1"].ToString();

                        return true;
                }
                else
                {
                    return false;
                    }
            };
        }

    }
}
