/*
 * Builds the customer's storage report: used space from attachment sizes, a fixed free allowance
 * and extension list, a total quota taken from plan and drive-service quotas, and free space as
 * total minus used. All queries run one after another on the same IData, each replacing data.Sql
 * before its parameters are added, inside a Task.Run that Get blocks on. objetoRetorno is filled
 * step by step inside that task and is what the task returns.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using OblaTra.BusinessRules;
using OblaTra.Client;

namespace BrinoDor.RegrasNegocio
{
    public class R124000Retorno
    {
        public string ExtensoesValidas { get; set; }
        public int EspacoGratuitoMb { get; set; }

        public decimal? EspacoUtilizadoMb { get; set; }
        public decimal? EspacoTotalMb { get; set; }
        public decimal? EspacoLivreMb { get; set; }
    }

    public class R124000 : IBusinessRule<R124000Retorno>
    {
        public R124000Retorno Get(BusinessRuleUserSession userSession, IData data)
        {
            int[] IdServicosSvDrive = { 108,109,110 };
            R124000Retorno objetoRetorno = new R124000Retorno();
            R124000Retorno retorno = Task.Run(async () =>
            {
                // Sums anex_tamanho divided by 1024 over non-deleted attachments newer than the
                // @ys_datahora cutoff. Attachments without a product photo always count, and photo
                // attachments count only while their product is not deleted, which is why both
                // joins are LEFT.
                data.Sql = @"SELECT SUM(anex_tamanho) / 1024 AS tamanho_total 
                                FROM anexo 
                                LEFT JOIN produto_foto ON(anex_prfo_id=prfo_id)
                                LEFT JOIN produto AS pf ON(prfo_prod_id=pf.prod_id)
                                WHERE anexo.excluido=0 
                                AND anexo.ys_datahora > @ys_datahora
                                AND (CASE WHEN anex_prfo_id IS NULL THEN TRUE ELSE pf.excluido=0 END)";
                data.AddParameter("@ys_datahora", new DateTime(2018, 10, 23));
                objetoRetorno.EspacoUtilizadoMb = await data.GetDecimalAsync();
                // Same list R124004 returns when its lookup fails.
                objetoRetorno.ExtensoesValidas = "cdr,csv,doc,docx,emb,html,jpeg,jpg,gif,ods,ots,ott,pdf,png,ppt,pptx,rar,rtf,txt,xls,xlsx,xml,zip";
                objetoRetorno.EspacoGratuitoMb = 100;

                // The first branch yields the plan's quota (c=1) and the second a
                // customer-specific quota for the same module (c=2); ORDER BY c DESC LIMIT 1 keeps
                // the customer override whenever one exists. The second branch's cxco_qtde comes
                // out under the name sxco_qtde_max because UNION takes column names from its first
                // branch.
                data.Sql = @"SELECT sxco_qtde_max,sxco_qtde_sql,sxco_mensal FROM 
                                ( 
                                SELECT 1 AS c,sxco_qtde_max,sxco_qtde_sql,sxco_mensal FROM public.servico_x_cota 
                                INNER JOIN public.cliente_x_servico ON (cxse_serv_id=sxco_serv_id) 
                                INNER JOIN public.servico ON (serv_id=cxse_serv_id) 
                                WHERE sxco_modu_id=124 AND cxse_clie_id=@clie_id
                                AND serv_plano=1 
                                UNION 
                                SELECT 2 AS c,cxco_qtde,sxco_qtde_sql,sxco_mensal FROM public.cliente_x_cota 
                                INNER JOIN public.cliente_x_servico ON (cxse_clie_id=cxco_clie_id) 
                                INNER JOIN public.servico ON (serv_id=cxse_serv_id) 
                                INNER JOIN public.servico_x_cota ON (sxco_modu_id=cxco_modu_id AND sxco_serv_id=cxse_serv_id) 
                                WHERE cxco_modu_id=124 AND cxse_clie_id=@clie_id AND serv_plano=1 
                                ) AS t ORDER BY c DESC LIMIT 1";
                data.AddParameter("@clie_id", userSession.CustomerId);
                DataTable dtServicoCota = await data.GetDataTableAsync();
                // Stays 0 when neither branch returns a row; because of LIMIT 1, Max sees at most
                // one row.
                int servicoCotaQtde = 0;
                if (dtServicoCota.Rows.Count > 0)
                    servicoCotaQtde = dtServicoCota.AsEnumerable().Max(l => Convert.ToInt32(l["sxco_qtde_max"]));

                // The id array is joined into the SQL text as a comma list inside IN (...), and
                // only the first returned row is used below.
                data.Sql = @"SELECT sxco_qtde_max FROM public.cliente_x_servico 
                    INNER JOIN public.servico_x_cota ON sxco_serv_id = cxse_serv_id
                     WHERE cxse_clie_id=@cxco_clie_id AND cxse_serv_id IN (" + string.Join(",", IdServicosSvDrive) + ")";
                data.AddParameter("@cxco_clie_id", userSession.CustomerId);
                var DvClienteServico = await data.GetDataViewAsync();

                data.Sql = @"SELECT cxco_qtde FROM public.cliente_x_cota
                            WHERE cxco_clie_id=@cxco_clie_id
                            AND cxco_modu_id=@cxco_modu_id";
                data.AddParameter("@cxco_clie_id", userSession.CustomerId);
                data.AddParameter("@cxco_modu_id", 124);

                int? QtdeCota = await data.GetIntegerAsync();
                // A stored count of 0 is treated as 1 so the drive quota is not zeroed; a null
                // count stays null and makes the product below null.
                if (QtdeCota == 0) QtdeCota = 1;

                if (DvClienteServico != null && DvClienteServico.Count > 0)
                {
                    int QtdeServicoClienteUsuario = Convert.ToInt32(DvClienteServico[0]["sxco_qtde_max"]);
                    // Example: sxco_qtde_max 500 and cxco_qtde 3 give 1500, which beats a plan
                    // quota of 1000.
                    int? clienteCotaQtde = QtdeServicoClienteUsuario * QtdeCota;
                    // The larger of the plan quota and the drive quota wins; a null drive quota
                    // makes this false, so the else branch falls back to the plan quota.
                    if (servicoCotaQtde > clienteCotaQtde)
                        objetoRetorno.EspacoTotalMb = Convert.ToDecimal(servicoCotaQtde);
                    else
                        objetoRetorno.EspacoTotalMb = clienteCotaQtde == null ? Convert.ToDecimal(servicoCotaQtde) : Convert.ToDecimal(clienteCotaQtde);
                }
                else
                {
                    // No drive service on the customer leaves the plan quota, or 0, as the total.
                    objetoRetorno.EspacoTotalMb = Convert.ToDecimal(servicoCotaQtde);
                }
                // Both branches above set EspacoTotalMb, so free space is null only when the
                // used-space sum was null; e.g. 1500 total and 320.5 used give 1179.5.
                objetoRetorno.EspacoLivreMb = (
                     objetoRetorno.EspacoTotalMb == null
                     || objetoRetorno.EspacoUtilizadoMb == null
                     ) ? (decimal?)null : objetoRetorno.EspacoTotalMb - objetoRetorno.EspacoUtilizadoMb;


                return objetoRetorno;
            }).ConfigureAwait(true).GetAwaiter().GetResult();
            return retorno;
        }
    }
}
