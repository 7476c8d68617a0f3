/*
 * Returns the valid file extensions from Azure.GetExtensoesValidasSVDrive for the session token.
 * Any exception is logged and replaced by a fixed comma-separated list, the same one R124000 puts
 * in ExtensoesValidas, so a failed lookup still yields a list.
 */
using System;
using System.Threading.Tasks;
using OblaTra.BusinessRules;
using OblaTra.Client;
using BrinoDor.RegrasNegocio.Api;

namespace BrinoDor.RegrasNegocio
{
    public class R124004 : IBusinessRule<string>
    {
        public string Get(BusinessRuleUserSession userSession, IData data)
        {
            string retorno = Task.Run(async () =>
            {
                try
                {
                    return Azure.GetExtensoesValidasSVDrive(userSession.Token);
                }
                catch (Exception e) {
                    Log.Write(e);
                    return "cdr,csv,doc,docx,emb,html,jpeg,jpg,gif,ods,ots,ott,pdf,png,ppt,pptx,rar,rtf,txt,xls,xlsx,xml,zip";
                    }
            }).ConfigureAwait(true).GetAwaiter().GetResult();
            return retorno;
        }
    }
}
