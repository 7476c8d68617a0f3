/*
 * Reads clie_emitir_mesma_tabela for the session's customer id and returns true only when it is
 * true; otherwise it throws a BusinessRuleException with code R35012.
 */
using OblaTra.BusinessRules;
using System.Threading.Tasks;
using System;

namespace BrinoDor.RegrasNegocio
{
    public class R35012 : IBusinessRule<bool>
    {
        public bool Get(BusinessRuleUserSession userSession, IData data)
        {
            data.Sql = @"SELECT clie_emitir_mesma_tabela FROM public.cliente WHERE clie_id=@clie_id";
            data.AddParameter("@clie_id", userSession.CustomerId);

            return Task.Run(async () =>
            {
                bool? Resultado = await data.GetBoolAsync();
                // No row or a SQL NULL leaves Resultado null, which counts as false.
                bool MesmaTabela = (Resultado != null && Convert.ToBoolean(Resultado));

                if (MesmaTabela)  return true;

                throw new BusinessRuleException()
                {
                    Code = "R35012"
                };
            }).ConfigureAwait(true).GetAwaiter().GetResult();
        }
    }
}
