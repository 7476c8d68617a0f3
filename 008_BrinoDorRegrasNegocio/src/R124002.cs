/*
 * Computes the storage quota for the session's customer. The database part sums two things: each
 * quota of services 108, 109 and 110 multiplied by the contracted quantity, and the customer's own
 * quotas for module 124. The free space reported by the drive API is then added to that sum.
 */
using System;
using OblaTra.BusinessRules;
using System.Threading.Tasks;

namespace BrinoDor.RegrasNegocio
{
    public class R124002 : IBusinessRule<int>
    {
        public int Get(BusinessRuleUserSession userSession, IData data)
        {
            int[] serv_ids = new int[] { 108, 109, 110 };
            // UNION ALL keeps duplicate rows, so equal quota values are each summed.
            data.Sql = @"SELECT SUM(qtde)
                        FROM (
                            SELECT sxco_qtde_max * cxse_qtde AS qtde
                            FROM public.servico_x_cota
                            LEFT JOIN (SELECT cxse_serv_id, cxse_qtde, cxse_clie_id FROM public.cliente_x_servico WHERE cxse_serv_id IN (108, 109, 110) AND cxse_clie_id = @clie_id)
                                AS select1 ON (cxse_serv_id = sxco_serv_id)
                            WHERE select1.cxse_clie_id = @clie_id
                            UNION ALL
                            SELECT cxco_qtde AS qtde
                            FROM public.cliente_x_cota
                            WHERE cxco_modu_id = 124 AND cxco_clie_id = @clie_id
                        ) AS t1";

            int retorno = Task.Run(async () =>
            {
                data.AddParameter("@clie_id", userSession.CustomerId);
                // SUM over no rows gives SQL NULL, and Convert.ToInt32 turns the null int? into 0
                // below.
                int? Qtde = await data.GetIntegerAsync();
                // A blocking HTTP call; its wrapped Exception passes out through GetResult
                // unchanged.
                int EspacoGratuito = Api.Azure.GetEspacoGratuito(userSession.Token);
                // Example: one service row 50 × 2 = 100 plus a customer quota of 20 gives 120, and
                // a free space of 10 makes the result 130.
                return (int)(Convert.ToInt32(EspacoGratuito) + Convert.ToInt32(Qtde));
            }).ConfigureAwait(true).GetAwaiter().GetResult();

            return retorno;
        }
    }
}
