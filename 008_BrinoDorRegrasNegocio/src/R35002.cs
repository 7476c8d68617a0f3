/*
 * Returns true when at least one public.cliente row for the session schema has
 * clie_mostrar_ultimo_preco true. Otherwise it throws BusinessRuleException R35002, so this rule
 * never returns false.
 */
using System;
using System.Threading.Tasks;
using OblaTra.BusinessRules;
using OblaTra.Client;

namespace BrinoDor.RegrasNegocio
{
    public class R35002 : IBusinessRule<bool>
    {
        public bool Get(BusinessRuleUserSession userSession, IData data)
        {
            return Task.Run(async () =>
            {
                data.Sql = "SELECT COUNT(*) FROM public.cliente WHERE clie_schema=@clie_schema AND clie_mostrar_ultimo_preco IS TRUE";
                data.AddParameter("@clie_schema", userSession.Schema);
                var Retorno = await data.GetIntegerAsync();
                // A null count fails this lifted comparison and lands in the throw.
                if (Retorno > 0)
                    return true;
                else 
                    throw new BusinessRuleException() { Code = "R35002", UserMessage = "A conta do cliente está configurada para não mostrar o último preço do produto no pedido." };
            }).ConfigureAwait(true).GetAwaiter().GetResult();
        }
    }
}
