/*
 * Checks the session customer's clie_mostra_alerta_estoque flag. It returns false when the flag is
 * off, or when the customer has no linked service with serv_svd true, since the WHERE on serv_svd
 * then leaves no row. When the alert is on it throws BusinessRuleException R35014 with the
 * out-of-stock message, so the rule never returns true.
 */
using System;
using System.Threading.Tasks;
using OblaTra.BusinessRules;

namespace BrinoDor.RegrasNegocio
{
    class R35014 : IBusinessRule<bool>
    {
        public bool Get(BusinessRuleUserSession userSession, IData data)
        {
            data.Sql = @"SELECT clie_mostra_alerta_estoque FROM public.cliente
                        LEFT JOIN public.cliente_x_servico ON (cxse_clie_id=clie_id)
                        LEFT JOIN public.servico ON (serv_id=cxse_serv_id)
                        WHERE clie_id=@clie_id AND serv_svd IS TRUE";
            data.AddParameter("@clie_id", userSession.CustomerId);

            return Task.Run(async () =>
            {
                var Retorno = await data.GetBoolAsync();
                bool MostrarAlertaSemEstoque = (Retorno == null ? false : Convert.ToBoolean(Retorno));
                if (!MostrarAlertaSemEstoque)
                    return false;
                else 
                    throw new BusinessRuleException() { Code = "R35014", UserMessage = "O produto escolhido não tem estoque disponível." };
            }).ConfigureAwait(true).GetAwaiter().GetResult();
        }
    }
}
