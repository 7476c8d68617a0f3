/*
 * Zeroes the stock of the given product by inserting a produto_estoque entry whose quantity is the
 * current stock negated. The rows are grouped by product code joined to account id, and MAX picks
 * a single value from each group. The price is the last purchase price, or prod_preco when that is
 * NULL. The outer filter estoque <> 0 means nothing is inserted when stock is already zero. The
 * rule returns ExecuteQueryAsync's result as-is.
 */
using System;
using OblaTra.BusinessRules;
using System.Threading.Tasks;

namespace BrinoDor.RegrasNegocio
{
    public class R91001 : IBusinessRule<int, bool>
    {
        public bool Get(BusinessRuleUserSession userSession, IData data, int parameter)
        {
            // Example: stock 7 gives an inserted quantity of −7, which brings the balance back to
            // zero.
            data.Sql = @"INSERT INTO produto_estoque(pres_obs, ys_cola_id, pres_prod_id,pres_data,pres_qtde_novo,pres_preco_compra,pres_prod_codigo)
                       SELECT 'Estoque zerado pela Regra de Negócio', @ys_cola_id, prod_id,  now(), estoque, preco_ultima_compra, prod_codigo FROM(
                        SELECT (prod_codigo || prod_cont_id) AS codigo_unico, 
                        MAX(prod_id) AS prod_id, 
                        MAX(esto_estoque)*-1 AS estoque, 
                        (CASE WHEN  MAX(esto_preco_ultima_compra) IS NULL THEN MAX(prod_preco) ELSE MAX(esto_preco_ultima_compra) END) AS preco_ultima_compra, 
                        MAX(prod_codigo) AS prod_codigo
                    FROM produto
                    INNER JOIN estoque_codigo ON (esto_prod_codigo=prod_codigo AND esto_cont_id=prod_cont_id)
                    WHERE prod_id=@prod_id AND produto.excluido=0
                    GROUP BY codigo_unico
                    ORDER BY MAX(produto.prod_descricao)) as p WHERE p.estoque <> 0";
            
                // A session UserId of −1 is recorded as collaborator 2.
                data.AddParameter("@ys_cola_id", userSession.UserId == -1 ? 2 : userSession.UserId);
            data.AddParameter("@prod_id", parameter);

            return Task.Run(async () =>
            {
                bool ret = await data.ExecuteQueryAsync();


                return ret;
            }).ConfigureAwait(true).GetAwaiter().GetResult();
        }
    }
}
