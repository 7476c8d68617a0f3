/*
 * Looks up the collaborator set as portal contact of the session's customer, through the subquery
 * on cliente.clie_cola_id_portal, and maps that row into R100001Retorno. Get blocks on Task.Run
 * until the read finishes, so callers get a plain value, and GetResult rethrows the rule's own
 * exception unwrapped.
 */
using System;
using System.Threading.Tasks;
using OblaTra.BusinessRules;

namespace BrinoDor.RegrasNegocio
{
    public class R100001 : IBusinessRule<R100001Retorno>
    {
        public R100001Retorno Get(BusinessRuleUserSession userSession, IData data)
        {
            data.Sql = @"SELECT cola_id, cola_nome, cola_telefone, cola_email FROM colaborador WHERE cola_id IN (
SELECT clie_cola_id_portal FROM public.cliente WHERE clie_id=@clie_id)";
            data.AddParameter("@clie_id", userSession.CustomerId);
            R100001Retorno dados = Task.Run(async () =>
            {
                var linha = await data.GetDataRowAsync();
                if (linha != null)
                {
                    R100001Retorno retorno = new R100001Retorno();
                    retorno.ID = Convert.ToInt32(linha["cola_id"]);
                    retorno.Nome = linha["cola_nome"].ToString();
                    retorno.Telefone = linha["cola_telefone"].ToString();
                    retorno.Email = linha["cola_email"].ToString();
                    return retorno;
                }
                // No matching row ends in a BusinessRuleException with code R100001, not a null
                // result; this covers both an unknown customer and one without a portal
                // collaborator.
                throw new BusinessRuleException()
                {
                    Code = "R100001",
                    UserMessage = "Essa conta não tem usuário principal definido."
                };
            }).ConfigureAwait(true).GetAwaiter().GetResult();
            return dados;
        }
    }
    public class R100001Retorno
    {
        public int ID { get; set; }
        public string Nome { get; set; }
        public string Telefone { get; set; }
        public string Email { get; set; }
    }
}
