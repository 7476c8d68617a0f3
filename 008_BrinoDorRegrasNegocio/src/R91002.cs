/*
 * Adds a stock entry for a product from an R91002Parametro. When no positive purchase price is
 * supplied, it looks up a price from the stock record or the product. It then inserts a
 * produto_estoque row holding the author, product, date, quantity, price, product code and note.
 * Defaults fill in a missing date, note or price.
 */
using System;
using System.Threading.Tasks;
using OblaTra.BusinessRules;

namespace BrinoDor.RegrasNegocio
{
    public class R91002 : IBusinessRule<R91002Parametro, bool>
    {
        public bool Get(BusinessRuleUserSession userSession, IData data, R91002Parametro parameter)
        {
            // GetValueOrDefault turns a null PrecoCompra into 0, so the lookup below runs for both
            // missing and non-positive prices.
            decimal? preco = parameter.PrecoCompra.GetValueOrDefault();
            
            return Task.Run(async () =>
            {
                if ( preco == null || preco <= 0) // se o preco da compra não foi informado, tenta buscar do estoque do produto
                {
                    // Only a positive price is returned, taken from the last purchase price or
                    // else prod_preco; with no row, preco becomes null and 0 is stored below.
                    data.Sql = @"SELECT (CASE WHEN esto_preco_ultima_compra IS NULL THEN prod_preco ELSE esto_preco_ultima_compra END) AS prod_preco
                    FROM produto
                    INNER JOIN conta ON (cont_id=prod_cont_id)
                    INNER JOIN estoque_codigo ON (esto_prod_codigo=prod_codigo AND esto_cont_id=prod_cont_id)
                    WHERE prod_id=@prod_id AND (CASE WHEN esto_preco_ultima_compra IS NULL THEN prod_preco > 0 ELSE esto_preco_ultima_compra > 0 END)";

                    data.AddParameter("@prod_id", parameter.IDProduto);
                    preco = await data.GetDecimalAsync();
                }

                data.Sql = @"INSERT INTO produto_estoque(ys_cola_id, pres_prod_id, pres_data, pres_qtde_novo, pres_preco_compra, pres_prod_codigo, pres_obs) 
                        VALUES (@ys_cola_id, @pres_prod_id, @pres_data, @pres_qtde_novo, @pres_preco_compra, (SELECT prod_codigo FROM produto WHERE prod_id=@prod_id), @pres_obs)";

                data.AddParameter("@ys_cola_id", userSession.UserId == -1 ? 2 : userSession.UserId);
                data.AddParameter("@pres_prod_id", parameter.IDProduto);
                // A null DataCompra defaults to year 1, as does default(DateTime), and either is
                // replaced by the current time.
                data.AddParameter("@pres_data", parameter.DataCompra.GetValueOrDefault().Year == 1 ? DateTime.Now : parameter.DataCompra);
                data.AddParameter("@pres_qtde_novo", parameter.QtdeCompra);
                data.AddParameter("@pres_preco_compra", preco.HasValue ? preco.Value : 0);
                // A separate parameter feeds the subquery that copies prod_codigo into the new
                // row.
                data.AddParameter("@prod_id", parameter.IDProduto);
                data.AddParameter("@pres_obs", 
                    string.IsNullOrEmpty(parameter.Observacao) ? "Estoque adicionado pela Regra de Negócio" : parameter.Observacao);

                bool ret = await data.ExecuteQueryAsync();
                return ret;
            }).ConfigureAwait(true).GetAwaiter().GetResult();
        }
    }

    /// <summary>
    /// Input for R91002: the product id, and optionally the quantity, purchase date, unit price and
    /// a note; QtdeCompra is stored as given, even when null.
    /// </summary>
    public class R91002Parametro
    {
        public int IDProduto { get; set; }
        public decimal? QtdeCompra { get; set; }
        public DateTime? DataCompra { get; set; }
        public decimal? PrecoCompra { get; set; }
        public string Observacao { get; set; }
    }
}
