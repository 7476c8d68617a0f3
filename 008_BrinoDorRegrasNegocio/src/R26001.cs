/*
 * Looks up a product price for one customer. It reads the account's flag on reusing the last sale
 * price, then looks for an earlier order line of that product for that customer. If there is no
 * such line, it falls back to the product's table and promotion prices. All three queries run in
 * turn on the same IData, each setting Sql and its parameters just before its Get call. The async
 * work runs inside Task.Run and is blocked on, so the rule returns synchronously.
 */
using System;
using System.Threading.Tasks;
using OblaTra.BusinessRules;
using OblaTra.Client;

namespace BrinoDor.RegrasNegocio
{
    public class R26001 : IBusinessRule<R26001Parametro, R26001Retorno>
    {
        /// <summary>
        /// UsarUltimoPreco is only reported and does not change which price is filled: PrecoProduto
        /// holds the earlier order price whenever one exists.
        /// </summary>
        public R26001Retorno Get(BusinessRuleUserSession userSession, IData data, R26001Parametro parameter)
        {
            data.Sql = "SELECT cont_usar_ultimo_preco_venda FROM conta WHERE cont_id = @cont_id";
            data.AddParameter("@cont_id", parameter.IDCliente);
            return Task.Run(async () =>
           {
               // A null result, such as no account row for the id, becomes false.
               var retorno = await data.GetBoolAsync();
               var objetoRetorno = new R26001Retorno();
               objetoRetorno.UsarUltimoPreco = (retorno == null ? false : Convert.ToBoolean(retorno));

               // {0} is a placeholder filled below. Ordering by pedi_id descending puts the line
               // from the newest order first.
               data.Sql = @"SELECT max(pedi_id) AS pedi_id, peit_qtde, peit_preco, prod_preco, prod_promocao, pedi_data_cadastro
                                FROM pedido_item
                                LEFT JOIN pedido ON pedi_id = peit_pedi_id
                                LEFT JOIN produto ON prod_id = peit_prod_id
                                WHERE peit_prod_id = @peit_prod_id AND pedi_cont_id = @pedi_cont_id {0}
                                GROUP BY peit_qtde, peit_preco, prod_preco, prod_promocao, pedi_data_cadastro
                                ORDER BY pedi_id DESC";

               data.AddParameter("@peit_prod_id", parameter.IDProduto);
               data.AddParameter("@pedi_cont_id", parameter.IDCliente);

               // With an order id, that order is left out, so the order being edited never counts
               // as the previous purchase.
               if (parameter.IDPedido != null)
               {
                   data.Sql = data.Sql.Replace("{0}", "AND pedi_id <> @pedi_id ");
                   data.AddParameter("@pedi_id", parameter.IDPedido);
               }
               else
               {
                   // Without an order id, the placeholder becomes a space and the WHERE clause
                   // ends at the customer filter.
                   data.Sql = data.Sql.Replace("{0}", " ");
               }

               try
               {
                   // A row means the customer bought this product before: PrecoProduto takes that
                   // order's unit price and UltimoPrecoUtilizado is true. Each nullable column
                   // maps DBNull to null.
                   var linhaDados = await data.GetDataRowAsync();
                   if (linhaDados != null)
                   {
                       objetoRetorno.PrecoProduto = (linhaDados["peit_preco"] != DBNull.Value ? Convert.ToDecimal(linhaDados["peit_preco"]) : (decimal?)null);
                       objetoRetorno.PrecoTabela = (linhaDados["prod_preco"] != DBNull.Value ? Convert.ToDecimal(linhaDados["prod_preco"]) : (decimal?)null);
                       objetoRetorno.UltimoPrecoUtilizado = true;
                       objetoRetorno.PrecoPromocao = (linhaDados["prod_promocao"] != DBNull.Value ? Convert.ToDecimal(linhaDados["prod_promocao"]) : (decimal?)null);
                       objetoRetorno.NumeroUltimoPedido = (linhaDados["pedi_id"] != DBNull.Value ? Convert.ToInt32(linhaDados["pedi_id"]) : (int?)null);
                       objetoRetorno.QtdeUltimaCompra = (linhaDados["peit_qtde"] != DBNull.Value ? Convert.ToDecimal(linhaDados["peit_qtde"]) : (decimal?)null);
                       objetoRetorno.DataUltimaCompra = (linhaDados["pedi_data_cadastro"] != DBNull.Value ? Convert.ToDateTime(linhaDados["pedi_data_cadastro"]) : (DateTime?)null);
                   }
                   else
                   {
                       // No earlier purchase: the table price fills both PrecoProduto and
                       // PrecoTabela, and the last-purchase fields are cleared.
                       data.Sql = "SELECT prod_preco, prod_promocao FROM produto WHERE prod_id = @prod_id";
                       data.AddParameter("@prod_id", parameter.IDProduto);

                       linhaDados = await data.GetDataRowAsync();
                       if (linhaDados != null)
                       {
                           objetoRetorno.PrecoProduto = objetoRetorno.PrecoTabela = (linhaDados["prod_preco"] != DBNull.Value ? Convert.ToDecimal(linhaDados["prod_preco"]) : (decimal?)null);
                           objetoRetorno.UltimoPrecoUtilizado = false;
                           objetoRetorno.PrecoPromocao = (linhaDados["prod_promocao"] != DBNull.Value ? Convert.ToDecimal(linhaDados["prod_promocao"]) : (decimal?)null);
                           objetoRetorno.NumeroUltimoPedido = null;
                           objetoRetorno.QtdeUltimaCompra = null;
                           objetoRetorno.DataUltimaCompra = null;
                       }
                       else
                       {
                           // This throw is inside the try, so the catch below logs it and replaces
                           // it with a new R26001 exception built from its Message.
                           throw new BusinessRuleException { Code = "R26001", UserMessage = "O produto informado não foi encontrado." };
                       }
                   }
               }
               catch (Exception ex)
               {
                   // Any failure in the lookups, whether database or conversion, is logged and
                   // rethrown with code R26001 and the original message.
                   Log.Write(ex);
                   throw new BusinessRuleException { Code = "R26001", UserMessage = ex.Message };
               }
               return objetoRetorno;
           }).ConfigureAwait(true).GetAwaiter().GetResult();
        }
    }

    public class R26001Parametro
    {
        public int IDCliente { get; set; }
        public int IDProduto { get; set; }
        public int? IDPedido { get; set; }
    }

    /// <summary>
    /// PrecoProduto is the suggested price and UltimoPrecoUtilizado tells whether it came from an
    /// earlier order. The last-purchase fields are null when there is none.
    /// </summary>
    public class R26001Retorno
    {
        public decimal? PrecoProduto { get; set; }
        public decimal? PrecoPromocao { get; set; }
        public bool UltimoPrecoUtilizado { get; set; }
        public DateTime? DataUltimaCompra { get; set; }
        public decimal? QtdeUltimaCompra { get; set; }
        public int? NumeroUltimoPedido { get; set; }
        public bool UsarUltimoPreco { get; set; }
        public decimal? PrecoTabela { get; set; }
    }
}
