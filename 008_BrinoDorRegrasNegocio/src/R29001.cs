/*
 * Returns the id of a supplier account identified by a fixed fantasy-name literal, creating the
 * account first if no non-deleted row with that name exists. The loop queries, inserts when
 * nothing is found, then queries again, so a returned id always comes from a SELECT. An insert
 * failure is logged and ends the loop with a BusinessRuleException.
 */
using System;
using System.Threading.Tasks;
using OblaTra.BusinessRules;
using OblaTra.Client;

namespace BrinoDor.RegrasNegocio
{
    public class R29001 : IBusinessRule<int?>
    {
        public int? Get(BusinessRuleUserSession userSession, IData data)
        {
            return Task.Run(async () =>
            {
                while (true)
                {
                    data.Sql = "SELECT cont_id FROM conta WHERE cont_nome_fantasia='Indústria Padrão (Vitrine)' AND excluido=0";
                    var idRet = await data.GetIntegerAsync();
                    // Both null and 0 count as not found.
                    if (idRet == null || idRet == 0)
                    {
                        data.Sql = @"INSERT INTO conta (ys_cola_id, cont_nome_fantasia, cont_razao_social, cont_tipo)
                                VALUES
                                (@ys_cola_id, @cont_nome_fantasia, @cont_razao_social, 'FORNECEDOR')";
                        // The new account is stamped with the session user's id and typed
                        // FORNECEDOR. The next SELECT matches it only if its excluido column reads
                        // 0.
                        data.AddParameter("@ys_cola_id", userSession.UserId);
                        data.AddParameter("@cont_nome_fantasia", "Indústria Padrão (Vitrine)");
                        data.AddParameter("@cont_razao_social", "Indústria Padrão (Vitrine)");
                        try
                        {
                            await data.ExecuteQueryAsync();
                        }
                        catch (Exception ex)
                        {
                            Log.Write(ex);
                            throw new BusinessRuleException() { UserMessage = "Falha ao criar uma nova Indústria. Crie manualmente." };
                        }
                    }
                    else
                    {
                        return idRet;
                    }
                }
            }).ConfigureAwait(true).GetAwaiter().GetResult();

        }
    }
}
