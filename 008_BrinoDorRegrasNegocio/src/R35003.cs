/*
 * Reads the session customer's clie_msg_produto_adicionado flag. When the flag is off or null it
 * returns false. When the flag is on it throws BusinessRuleException R35003 saying the product is
 * already on the order, so the rule never returns true.
 */
using System;
using System.Threading.Tasks;
using OblaTra.BusinessRules;
using OblaTra.Client;

namespace BrinoDor.RegrasNegocio
{
    public class R35003 : IBusinessRule<bool>
    {
        public bool Get(BusinessRuleUserSession userSession, IData data)
        {
            return Task.Run(async () =>
            {
                data.Sql = "SELECT clie_msg_produto_adicionado FROM public.cliente WHERE clie_id=@clie_id";
                data.AddParameter("@clie_id", userSession.CustomerId);
                var Retorno = await data.GetBoolAsync();

                // Null, such as no row for the customer id, is treated as off.
                bool MensagemProdutoAdicionado = (Retorno == null ? false : Convert.ToBoolean(Retorno));

                if (!MensagemProdutoAdicionado)
                    return false;
                else 
                    throw new BusinessRuleException() { Code = "R35003", UserMessage = "O produto escolhido já foi adicionado ao pedido. Você pode adicionar mais alterando a quantidade." };
            }).ConfigureAwait(true).GetAwaiter().GetResult();
        }
    }
}
