/*
 * Returns true when the session customer may issue orders without stock, per
 * clie_emitir_sem_estoque, and otherwise throws BusinessRuleException R35013 with no user message.
 * The WHERE on serv_svd keeps only customers linked to a service with serv_svd true. A customer
 * without one yields no row, a null result, and the exception.
 */
using System;
using System.Threading.Tasks;
using OblaTra.BusinessRules;

namespace BrinoDor.RegrasNegocio
{
    class R35013 : IBusinessRule<bool>
    {
        public bool Get(BusinessRuleUserSession userSession, IData data)
        {
            data.Sql = @"SELECT clie_emitir_sem_estoque FROM public.cliente
                        LEFT JOIN public.cliente_x_servico ON (cxse_clie_id=clie_id)
                        LEFT JOIN public.servico ON (serv_id=cxse_serv_id)
                        WHERE clie_id=@clie_id AND serv_svd IS TRUE";
            data.AddParameter("@clie_id", userSession.CustomerId);

            return Task.Run(async () =>
            {
                var Retorno = await data.GetBoolAsync();
                bool EmitirSemEstoque = (Retorno == null ? false : Convert.ToBoolean(Retorno));
                if (EmitirSemEstoque)
                    return true;
                else throw new BusinessRuleException() { Code = "R35013" };
            }).ConfigureAwait(true).GetAwaiter().GetResult();
        }
    }
}
