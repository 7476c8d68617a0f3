/*
 * Returns the pxfo_cont_id of every preposto_x_fornecedor row linked to the session user; the list
 * is empty when none match, keeps duplicates and follows database order, since no ORDER BY is
 * given.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using OblaTra.BusinessRules;

namespace BrinoDor.RegrasNegocio
{
    public class R65001 : IBusinessRule<List<int>>
    {
        public List<int> Get(BusinessRuleUserSession userSession, IData data)
        {
            data.Sql = @"SELECT pxfo_cont_id FROM preposto_x_fornecedor WHERE pxfo_cola_id = @pxfo_cola_id";
            data.AddParameter("@pxfo_cola_id", userSession.UserId);

            return Task.Run(async () =>
            {
                DataTable tabela = await data.GetDataTableAsync();

                List<int> ListaIds = new List<int>();

                foreach (DataRow linha in tabela.Rows)
                {
                    // Convert.ToInt32 throws on a NULL pxfo_cont_id.
                    ListaIds.Add(Convert.ToInt32(linha["pxfo_cont_id"]));
                }

                return ListaIds;
            }).ConfigureAwait(true).GetAwaiter().GetResult();
        }
    }
}
