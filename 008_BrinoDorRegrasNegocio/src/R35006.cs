/*
 * Reads the discount limit and price-change permission the session user has for one supplier
 * account, keyed by user id and the account id passed in. A found row becomes an R35006Retorno. No
 * row throws BusinessRuleException R35006, so a user without an entry gets an exception rather
 * than default limits.
 */
using System;
using System.Threading.Tasks;
using OblaTra.BusinessRules;
using OblaTra.Client;

namespace BrinoDor.RegrasNegocio
{
    /// <summary>
    /// Both properties are nullable, but Get sets both whenever it returns.
    /// </summary>
    public class R35006Retorno
    {
        public decimal? LimiteDesconto { get; set; }
        public bool? PodeAlterarPreco { get; set; }
    }

    public class R35006 : IBusinessRule<int, R35006Retorno>
    {
        public R35006Retorno Get(BusinessRuleUserSession userSession, IData data, int parameter)
        {
            data.Sql = "SELECT pxfo_desconto, pxfo_alterar_preco FROM preposto_x_fornecedor WHERE pxfo_cola_id=@pxfo_cola_id AND pxfo_cont_id=@pxfo_cont_id";
            data.AddParameter("@pxfo_cola_id", userSession.UserId);
            data.AddParameter("@pxfo_cont_id", parameter);

            // Created outside the task and filled inside it; the task returns this same instance.
            R35006Retorno retorno = new R35006Retorno();

            return Task.Run(async () =>
              {
                  var Linha = await data.GetDataRowAsync();
                  if (Linha != null)
                  {
                      // A DBNull column is read as 0 and false, so a stored null reads as
                      // no discount and no price change.
                      retorno.LimiteDesconto = Linha["pxfo_desconto"] is DBNull ? 0m : Convert.ToDecimal(Linha["pxfo_desconto"]);
                      retorno.PodeAlterarPreco = Linha["pxfo_alterar_preco"] is DBNull ? false : Convert.ToBoolean(Linha["pxfo_alterar_preco"]);
                      return retorno;
                  }
                  else throw new BusinessRuleException() { Code = "R35006", UserMessage = "O colaborador não tem limite definido para indústria." };
              }).ConfigureAwait(true).GetAwaiter().GetResult();
        }
    }
}
