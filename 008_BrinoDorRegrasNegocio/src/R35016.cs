/*
 * Lists up to five of the newest payment conditions used by orders that share the given order's
 * pedi_cont_id. Budget ('Orçamento') and deleted orders are left out. It first reads serv_svd for
 * the session customer's services. Because the WHERE clause filters on a cliente_x_servico column,
 * only services that joined with serv_plano=1 qualify. When that flag is true, orders from any
 * supplier are listed. Otherwise the {0} slot adds a filter to the same pedi_forn_id as the given
 * order. Each row becomes an R35016Retorno holding the condition, the creation date and the order
 * id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using OblaTra.BusinessRules;

namespace BrinoDor.RegrasNegocio
{
    public class R35016 : IBusinessRule<int, List<R35016Retorno>>
    {
        public List<R35016Retorno> Get(BusinessRuleUserSession userSession, IData data, int parameter)
        {
            data.Sql = @"SELECT serv_svd 
                            FROM public.servico
                            LEFT JOIN public.cliente_x_servico ON (cxse_serv_id = serv_id AND serv_plano=1)
                            WHERE cxse_clie_id = @cxse_clie_id";

            data.AddParameter("@cxse_clie_id", userSession.CustomerId);

            return Task.Run(async () =>
            {
                bool? svd = await data.GetBoolAsync();

                // The {0} placeholder is filled by string.Format below; the SQL has no other
                // braces, so Format cannot fail on it.
                data.Sql = @"SELECT pedi_condicao, pedi_data_cadastro, pedi_id 
                            FROM pedido
                            WHERE pedi_cont_id IN (
	                            SELECT pedi_cont_id FROM pedido WHERE pedi_id = @pedi_id)
                            {0}
                            AND pedi_tipo <> 'Orçamento' AND excluido = 0 AND (pedi_condicao IS NOT NULL OR pedi_condicao <> '')
                            ORDER BY pedi_data_cadastro DESC
                            LIMIT 5";

                // Convert.ToBoolean of a null bool? is false, so when no service row exists the
                // supplier filter is applied.
                if (Convert.ToBoolean(svd))
                {
                    data.Sql = string.Format(data.Sql, "");                    
                }
                else
                {
                    data.Sql = string.Format(data.Sql, " AND pedi_forn_id IN (SELECT pedi_forn_id FROM pedido WHERE pedi_id = @pedi_id) ");
                }

                // @pedi_id is used by both subqueries, the supplier one included.
                data.AddParameter("@pedi_id", parameter);

                DataTable TabelaDados = await data.GetDataTableAsync();

                List<R35016Retorno> lista = new List<R35016Retorno>();

                foreach (DataRow linha in TabelaDados.Rows)
                {
                    // Convert.ToDateTime throws on DBNull, so each returned row needs a non-null
                    // pedi_data_cadastro.
                    lista.Add(new R35016Retorno()
                    {
                        Nome = linha["pedi_condicao"].ToString(),
                        Data = Convert.ToDateTime(linha["pedi_data_cadastro"]),
                        IdPedido = Convert.ToInt32(linha["pedi_id"])
                    });
                }

                return lista;
            }).ConfigureAwait(true).GetAwaiter().GetResult();
        }
    }
}
