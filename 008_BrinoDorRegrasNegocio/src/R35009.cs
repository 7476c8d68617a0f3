/*
 * Returns true when any customer in the session's schema has clie_atualizar_parcelas_pedido set;
 * otherwise it throws a BusinessRuleException carrying only code R35009, so it never returns
 * false.
 */
using OblaTra.BusinessRules;
using System.Threading.Tasks;

namespace BrinoDor.RegrasNegocio
{
    public class R35009 : IBusinessRule<bool>
    {
        public bool Get(BusinessRuleUserSession userSession, IData data)
        {
            data.Sql = @"SELECT COUNT(*) FROM public.cliente WHERE clie_schema=@clie_schema AND clie_atualizar_parcelas_pedido IS TRUE";
            data.AddParameter("@clie_schema", userSession.Schema);

            return Task.Run(async () =>
            {
                int? i = await data.GetIntegerAsync();
                if (i > 0)
                    return true;

                throw new BusinessRuleException()
                {
                    Code = "R35009"
                };

            }).ConfigureAwait(true).GetAwaiter().GetResult();
        }
    }
}
