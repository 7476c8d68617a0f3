/*
 * Returns true when any public.cliente row for the session schema has clie_bloquear_ao_enviar set.
 * Otherwise it throws BusinessRuleException R35004, so a negative outcome reaches the caller only
 * as that exception.
 */
using System;
using System.Threading.Tasks;
using OblaTra.BusinessRules;
using OblaTra.Client;

namespace BrinoDor.RegrasNegocio
{
    public class R35004 : IBusinessRule<bool>
    {
        public bool Get(BusinessRuleUserSession userSession, IData data)
        {
            return Task.Run(async () =>
            {
                data.Sql = "SELECT COUNT(*) FROM public.cliente WHERE clie_schema=@clie_schema AND clie_bloquear_ao_enviar IS TRUE";
                data.AddParameter("@clie_schema", userSession.Schema);
                var Retorno = await data.GetIntegerAsync();
                // Zero rows or a null count both take the throw branch.
                if (Retorno > 0)
                    return true;
                else
                    throw new BusinessRuleException() { Code = "R35004", UserMessage = "O cliente está configurado para nao bloquear o pedido após enviar por email." };
            }).ConfigureAwait(true).GetAwaiter().GetResult();
        }
    }
}
