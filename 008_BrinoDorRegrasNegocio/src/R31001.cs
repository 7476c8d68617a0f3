/*
 * Checks whether a product code is already used by a non-deleted product of the same industry
 * account and price table. The {0} placeholder is replaced before the query runs. It returns false
 * when the code is free. When the code is taken it throws BusinessRuleException R31001 naming the
 * existing product, so callers get the duplicate warning as that exception.
 */
using System;
using System.Threading.Tasks;
using OblaTra.BusinessRules;
using OblaTra.Client;

namespace BrinoDor.RegrasNegocio
{
    public class R31001Parametro
    {
        public string Codigo { get; set; }
        public int IDIndustria { get; set; }
        public int? IDTabelaPreco { get; set; }
    }

    public class R31001 : IBusinessRule<R31001Parametro, bool>
    {
        public bool Get(BusinessRuleUserSession userSession, IData data, R31001Parametro parameter)
        {
            data.Sql = @"SELECT prod_descricao 
                        FROM produto 
                        WHERE prod_codigo=@prod_codigo AND prod_cont_id=@prod_cont_id {0} AND excluido=0";

            data.AddParameter("@prod_codigo", parameter.Codigo);
            data.AddParameter("@prod_cont_id", parameter.IDIndustria);

            // A null IDTabelaPreco means IS NULL, not any table. A code used under some price
            // table therefore does not clash with a product that has none.
            if(!parameter.IDTabelaPreco.HasValue)
                data.Sql = data.Sql.Replace("{0}", "AND prod_tapr_id IS NULL");
            else
            {
                data.Sql = data.Sql.Replace("{0}", "AND prod_tapr_id = @prod_tapr_id");
                data.AddParameter("@prod_tapr_id", parameter.IDTabelaPreco);
            }

            return Task.Run(async () =>
            {
                var NomeProduto = await data.GetStringAsync();
                // A null or empty description counts as no match, so a product stored with an
                // empty description is not reported.
                if (string.IsNullOrEmpty(NomeProduto))
                    return false;
                else 
                    throw new BusinessRuleException()
                    { 
                        Code = "R31001",
                        UserMessage = "Existe um produto com nome '" + NomeProduto + "' cadastrado com o código '" + parameter.Codigo + "', nessa mesma indústria e tabela de preço. Deseja cadastrar assim mesmo?"
                    };
            }).ConfigureAwait(true).GetAwaiter().GetResult();
        }
    }
}
