/*
 * Reads the session customer's clie_st_com_ipi flag and returns it as a bool; a null result, such
 * as a missing customer row, reads as false. Unlike the neighbouring option rules, both outcomes
 * are plain returns and nothing is thrown.
 */
using System;
using System.Threading.Tasks;
using OblaTra.BusinessRules;
using OblaTra.Client;

namespace BrinoDor.RegrasNegocio
{
    public class R35011 : IBusinessRule<bool>
    {
        public bool Get(BusinessRuleUserSession userSession, IData data)
        {
            data.Sql = "SELECT clie_st_com_ipi FROM public.cliente WHERE clie_id=@clie_id";
            data.AddParameter("@clie_id", userSession.CustomerId);

            return Task.Run(async () =>
            {
                var Resultado = await data.GetBoolAsync();
                bool STSobreIPI = (Resultado == null ? false : Convert.ToBoolean(Resultado));

                if (STSobreIPI)
                    return true;
                else
                    return false;
            }).ConfigureAwait(true).GetAwaiter().GetResult();
        }
    }
}
