/*
 * Returns the total size of non-deleted attachments recorded after a fixed cutoff date, divided by
 * 1024, as a double; any failure surfaces as a BusinessRuleException with code R124001.
 */
using OblaTra.BusinessRules;
using System.Threading.Tasks;
using System;

namespace BrinoDor.RegrasNegocio
{
    public class R124001 : IBusinessRule<double>
    {
        public double Get(BusinessRuleUserSession userSession, IData data)
        {
            // The LEFT JOINs keep attachments with no product photo, and the CASE always counts
            // those; an attachment tied to a photo counts only while its product's excluido is 0.
            data.Sql = @"SELECT SUM(anex_tamanho) / 1024 AS tamanho_total 
                                FROM anexo 
                                LEFT JOIN produto_foto ON(anex_prfo_id=prfo_id)
                                LEFT JOIN produto AS pf ON(prfo_prod_id=pf.prod_id)
                                WHERE anexo.excluido=0 
                                AND anexo.ys_datahora > @ys_datahora
                                AND (CASE WHEN anex_prfo_id IS NULL THEN TRUE ELSE pf.excluido=0 END)
                                ";

            data.AddParameter("@ys_datahora", new DateTime(2018, 10, 23));
            return Task.Run(async () =>
            {
                try
                {
                    double retorno = Convert.ToDouble(await data.GetDecimalAsync());
                    
                    return retorno;
                }
                catch
                {
                    // The original exception is dropped here; callers see only the rule code.
                    throw new BusinessRuleException()
                    {
                        Code = "R124001"
                    };
                }
            }).ConfigureAwait(true).GetAwaiter().GetResult();
        }
    }
}
