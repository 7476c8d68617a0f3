/*
 * Returns true when any customer in the session's schema has clie_emitir_mesma_tabela set;
 * otherwise it throws a BusinessRuleException (R35008) whose message says products from different
 * price tables cannot share one order.
 */
using OblaTra.BusinessRules;
using System.Threading.Tasks;

namespace BrinoDor.RegrasNegocio
{
    public class R35008 : IBusinessRule<bool>
    {
        public bool Get(BusinessRuleUserSession userSession, IData data)
        {
            data.Sql = @"SELECT COUNT(*) FROM public.cliente WHERE clie_schema=@clie_schema AND clie_emitir_mesma_tabela IS TRUE";
            data.AddParameter("@clie_schema", userSession.Schema);
            
            return Task.Run(async () =>
            {
                int? i = await data.GetIntegerAsync();
                // One flagged row in the schema is enough; a null or zero count falls through to
                // the throw.
                if (i > 0)
                    return true;

                throw new BusinessRuleException()
                {
                    Code = "R35008",
                    UserMessage = "Você não pode adicionar produtos de diferentes tabelas de preços em um mesmo pedido."
                };

            }).ConfigureAwait(true).GetAwaiter().GetResult();

        }
    }
}
