/*
 * Returns true when the customer given as the parameter has clie_bloquear_ao_sincronizar set;
 * otherwise it throws a BusinessRuleException with code R35001 and an HTML-formatted user message,
 * so it never returns false.
 */
using OblaTra.BusinessRules;
using System.Threading.Tasks;

namespace BrinoDor.RegrasNegocio
{
    public class R35001 : IBusinessRule<int, bool>
    {
        public bool Get(BusinessRuleUserSession userSession, IData data, int parameter)
        {
            data.Sql = @"SELECT COUNT(*) FROM public.cliente WHERE clie_bloquear_ao_sincronizar=TRUE AND clie_id=@clie_id";
            data.AddParameter("@clie_id", parameter);
            return Task.Run(async () =>
            {
                int? i = await data.GetIntegerAsync();
                // A null count compares as false, so it also reaches the throw.
                if (i > 0)
                    return true;

                throw new BusinessRuleException()
                {
                    Code = "R35001",
                    UserMessage = "<b>Os pedidos não serão bloqueados ao sincronizar com o sistema Web.</b>"
                };

            }).ConfigureAwait(true).GetAwaiter().GetResult();

        }
    }
}
