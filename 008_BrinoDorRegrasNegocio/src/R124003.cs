/*
 * Returns the free storage allowance from Azure.GetEspacoGratuito for the session token as an int,
 * falling back to 100, the same fixed value R124000 reports, whenever the call or the conversion
 * throws.
 */
using System;
using System.Threading.Tasks;
using OblaTra.BusinessRules;
using BrinoDor.RegrasNegocio.Api;

namespace BrinoDor.RegrasNegocio
{
    public class R124003 : IBusinessRule<int>
    {
        public int Get(BusinessRuleUserSession userSession, IData data)
        {
            int retorno = Task.Run(async () =>
                {
                    try { 
                        return Convert.ToInt32(Azure.GetEspacoGratuito(userSession.Token));
                    }
                    catch
                    {
                        return 100;
                    }
                }).ConfigureAwait(true).GetAwaiter().GetResult();
            return retorno;
        }
    }
}
