/*
 * Returns the fantasy name of the supplier account behind an order's items. One row gives that
 * row's first column as text, more than one gives the literal "Vários", and none gives an empty
 * string.
 */
using System;
using System.Threading.Tasks;
using OblaTra.BusinessRules;
using OblaTra.Client;

namespace BrinoDor.RegrasNegocio
{
    public class R35007 : IBusinessRule<int, string>
    {
        public string Get(BusinessRuleUserSession userSession, IData data, int parameter)
        {
            return Task.Run(async () =>
            {
                data.Sql = @"SELECT f.cont_nome_fantasia
 FROM pedido_item
 LEFT JOIN produto ON (prod_id = peit_prod_id)
 LEFT JOIN conta AS f ON (f.cont_id = prod_cont_id)
 WHERE peit_pedi_id = @peit_pedi_id ";

                data.AddParameter("@peit_pedi_id", parameter);

                var tabela = await data.GetDataTableAsync();

                // Rows are not deduplicated, so two items from the same supplier already yield
                // "Vários". A LEFT JOIN miss gives DBNull, which ToString turns into an empty
                // string.
                if (tabela.Rows.Count == 1)
                    return tabela.Rows[0][0].ToString();
                else if (tabela.Rows.Count > 1)
                    return "Vários";
                else
                    return "";

            }).ConfigureAwait(true).GetAwaiter().GetResult();
        }
    }
}
