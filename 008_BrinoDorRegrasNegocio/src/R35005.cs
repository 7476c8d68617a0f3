/*
 * Counts public.cliente rows for the session schema with clie_data_faturamento_pedido set. It
 * returns true when the count is positive and otherwise throws BusinessRuleException R35005. The
 * SQL and parameter are set before Task.Run, so only the query call runs on the worker.
 */
using System;
using System.Threading.Tasks;
using OblaTra.BusinessRules;
using OblaTra.Client;

namespace BrinoDor.RegrasNegocio
{
    public class R35005 : IBusinessRule<bool>
    {
        public bool Get(BusinessRuleUserSession userSession, IData data)
        {
            data.Sql = "SELECT COUNT(*) FROM public.cliente WHERE clie_schema=@clie_schema AND clie_data_faturamento_pedido IS TRUE";
            data.AddParameter("@clie_schema", userSession.Schema);
            return Task.Run(async () =>
            {
                var Retorno = await data.GetIntegerAsync();
                // The explicit null test gives the same result the lifted comparison would give
                // alone.
                if (Retorno != null && Retorno > 0)
                    return true;
                else 
                    throw new BusinessRuleException() { Code = "R35005", UserMessage = "A conta do cliente esta configurada para não copiar a data de emissão do pedido para a data de fatura." };
            }).ConfigureAwait(true).GetAwaiter().GetResult();
        }
    }
}
